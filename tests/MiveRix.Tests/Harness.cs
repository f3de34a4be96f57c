using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Grasshopper.GUI;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Xunit;

// The components share the host's static state (the active Rhino document, the display event).
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MiveRix.Tests
{
    /// <summary>Does the host's part in a test: places components in a document, sets and wires
    /// their inputs, solves, clicks their controls and reads their outputs.</summary>
    internal static class Harness
    {
        public static T Add<T>(this GH_Document doc) where T : GH_Component, new()
        {
            var component = new T();
            doc.AddObject(component, false);
            return component;
        }

        public static IGH_Param In(this GH_Component c, string nick) => c.Params.Input.Single(p => p.NickName == nick);
        public static IGH_Param Out(this GH_Component c, string nick) => c.Params.Output.Single(p => p.NickName == nick);

        /// <summary>Sets an input's persistent data to one item or a list in branch {0}.</summary>
        public static void Set(this GH_Component c, string nick, params object[] values) => c.In(nick).SetPersistentData(values);

        /// <summary>Sets an input's persistent data to a tree of (path, items) branches.</summary>
        public static void SetTree(this GH_Component c, string nick, params (GH_Path path, object[] items)[] branches)
        {
            var tree = new GH_Structure<IGH_Goo>();
            foreach (var (path, items) in branches) tree.AppendRange(items.Select(GH_Convert.ToGoo), path);
            c.In(nick).SetPersistentData(tree);
        }

        public static void Wire(this GH_Component to, string inNick, GH_Component from, string outNick) =>
            to.In(inNick).AddSource(from.Out(outNick));

        /// <summary>A left press and release at an offset from the bottom centre of the bounds.</summary>
        public static void Click(this GH_Component c, float dx = 0, float dy = -14)
        {
            var attributes = c.Attributes;
            attributes.PerformLayout();
            var b = attributes.Bounds;
            var e = new GH_CanvasMouseEvent(MouseButtons.Left, new PointF(b.X + b.Width / 2 + dx, b.Bottom + dy));
            attributes.RespondToMouseDown(null, e);
            attributes.RespondToMouseUp(null, e);
        }

        /// <summary>All the output's items, as plain values, branch after branch.</summary>
        public static List<object> Items(this GH_Component c, string nick) =>
            c.Out(nick).VolatileData.Paths.SelectMany(p => c.Out(nick).VolatileData.get_Branch(p).Cast<IGH_Goo>())
                .Select(g => g?.ScriptVariable()).ToList();

        public static List<T> Items<T>(this GH_Component c, string nick) => c.Items(nick).Cast<T>().ToList();

        public static IList<string> Errors(this GH_Component c) => c.RuntimeMessages(GH_RuntimeMessageLevel.Error);
        public static IList<string> Warnings(this GH_Component c) => c.RuntimeMessages(GH_RuntimeMessageLevel.Warning);
    }
}
