// Stand-in for Grasshopper (the host's SDK, not served by any registry): the component, its
// parameter managers and its part in a solution, one run of SolveInstance per iteration of its
// inputs (see GH_DataAccess).
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Grasshopper.Kernel.Attributes;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;
using Rhino.Display;
using Rhino.Geometry;

namespace Grasshopper.Kernel
{
    public class GH_ComponentParamServer
    {
        public List<IGH_Param> Input { get; } = new List<IGH_Param>();
        public List<IGH_Param> Output { get; } = new List<IGH_Param>();
    }

    public abstract class GH_Component : GH_DocumentObject
    {
        private readonly List<KeyValuePair<GH_RuntimeMessageLevel, string>> _messages =
            new List<KeyValuePair<GH_RuntimeMessageLevel, string>>();
        private bool _expired = true;
        private bool _solving;

        protected GH_Component(string name, string nickname, string description, string category, string subCategory)
            : base(name, nickname, description, category, subCategory)
        {
            RegisterInputParams(new GH_InputParamManager(this));
            RegisterOutputParams(new GH_OutputParamManager(this));
        }

        public abstract Guid ComponentGuid { get; }
        public GH_ComponentParamServer Params { get; } = new GH_ComponentParamServer();

        /// <summary>A hidden component draws no preview.</summary>
        public bool Hidden { get; set; }
        /// <summary>A locked (disabled) component does not solve; its outputs stay empty.</summary>
        public bool Locked { get; set; }

        public override void CreateAttributes() => m_attributes = new GH_ComponentAttributes(this);

        protected abstract void RegisterInputParams(GH_InputParamManager pManager);
        protected abstract void RegisterOutputParams(GH_OutputParamManager pManager);
        protected abstract void SolveInstance(IGH_DataAccess DA);

        // ---- runtime messages ----

        /// <summary>Adds a message (a message already there at that level is not repeated).</summary>
        public void AddRuntimeMessage(GH_RuntimeMessageLevel level, string text)
        {
            var message = new KeyValuePair<GH_RuntimeMessageLevel, string>(level, text);
            if (!_messages.Contains(message)) _messages.Add(message);
        }

        public IList<string> RuntimeMessages(GH_RuntimeMessageLevel level) =>
            _messages.Where(m => m.Key == level).Select(m => m.Value).ToList();

        /// <summary>The highest level among the messages (Blank when there are none).</summary>
        public GH_RuntimeMessageLevel RuntimeMessageLevel =>
            _messages.Count == 0 ? GH_RuntimeMessageLevel.Blank : _messages.Max(m => m.Key);

        public void ClearRuntimeMessages() => _messages.Clear();

        // ---- solution ----

        /// <summary>True until the component has solved since it (or anything upstream) last changed.</summary>
        public bool IsExpired => _expired;

        /// <summary>
        /// Expires this component and everything downstream of it (their outputs and messages are
        /// cleared). With recompute, the document solves again, running only expired objects; a
        /// component outside a document just stays expired.
        /// </summary>
        public virtual void ExpireSolution(bool recompute)
        {
            ExpireDownstream();
            if (recompute) OnPingDocument()?.NewSolution(false);
        }

        internal void ExpireDownstream()
        {
            if (_expired && !_solving) return;
            _expired = true;
            ClearRuntimeMessages();
            foreach (GH_Param output in Params.Output)
            {
                output.ClearData();
                foreach (GH_Param recipient in output.Recipients)
                    recipient.Owner?.ExpireDownstream();
            }
        }

        /// <summary>Solves the upstream components first, collects the inputs and runs SolveInstance once per iteration of them.</summary>
        internal void Solve()
        {
            if (!_expired || _solving) return;
            _solving = true;
            try
            {
                foreach (GH_Param input in Params.Input)
                    foreach (GH_Param source in input.Sources)
                        source.Owner?.Solve();

                foreach (GH_Param output in Params.Output) output.ClearData();
                foreach (GH_Param input in Params.Input) input.CollectData();
                if (Locked) return;

                var missing = Params.Input.Where(p => !p.Optional && p.VolatileData.IsEmpty).ToList();
                foreach (var p in missing)
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, $"Input parameter {p.NickName} failed to collect data");
                if (missing.Count > 0) return;

                foreach (var access in GH_DataAccess.Iterations(this))
                {
                    try
                    {
                        SolveInstance(access);
                    }
                    catch (Exception ex)
                    {
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Solution exception:" + ex.Message);
                    }
                }
            }
            finally
            {
                _expired = false;
                _solving = false;
            }
        }

        // ---- display ----

        /// <summary>Asks the canvas to draw the object again (with redraw, at once).</summary>
        public void OnDisplayExpired(bool redraw)
        {
            if (redraw) Instances.ActiveCanvas?.Invalidate();
        }

        /// <summary>Asks the Rhino viewports to draw the preview again (with redraw, at once).</summary>
        public void ExpirePreview(bool redraw)
        {
            if (redraw) Rhino.RhinoDoc.ActiveDoc?.Views.Redraw();
        }

        /// <summary>Draws the curves and brep edges in the outputs (dark red), unless hidden.</summary>
        public virtual void DrawViewportWires(IGH_PreviewArgs args)
        {
            if (Hidden || Locked) return;
            var colour = Color.FromArgb(150, 0, 0);
            foreach (GH_Param output in Params.Output)
                foreach (var goo in output.VolatileGoo)
                {
                    if (goo?.ScriptVariable() is Curve curve) DrawCurve(args.Display, curve, colour);
                    else if (goo?.ScriptVariable() is Brep brep)
                        foreach (var edge in brep.Edges) DrawCurve(args.Display, edge.DuplicateCurve(), colour);
                }
        }

        private static void DrawCurve(DisplayPipeline display, Curve curve, Color colour)
        {
            // Each segment is sampled from end to end, so the corners between segments are kept.
            const int steps = 16;
            var points = curve.DuplicateSegments().SelectMany(s => Enumerable.Range(0, steps + 1).Select(i => s.PointAtNormalizedLength((double)i / steps)));
            display.DrawPolyline(points, colour, 1);
        }

        // ---- parameter managers ----

        public abstract class GH_ParamManager
        {
            private readonly GH_Component _owner;
            private readonly List<IGH_Param> _list;

            internal GH_ParamManager(GH_Component owner, List<IGH_Param> list)
            {
                _owner = owner;
                _list = list;
            }

            public IGH_Param this[int index] => _list[index];

            protected int Add(GH_Param param, string name, string nickname, string description, GH_ParamAccess access, object defaultValue = null)
            {
                param.Name = name;
                param.NickName = nickname;
                param.Description = description;
                param.Access = access;
                param.Owner = _owner;
                if (defaultValue != null) param.SetPersistentData(defaultValue);
                _list.Add(param);
                return _list.Count - 1;
            }

            public int AddTextParameter(string name, string nickname, string description, GH_ParamAccess access) =>
                Add(new Param_String(), name, nickname, description, access);
            public int AddNumberParameter(string name, string nickname, string description, GH_ParamAccess access) =>
                Add(new Param_Number(), name, nickname, description, access);
            public int AddIntegerParameter(string name, string nickname, string description, GH_ParamAccess access) =>
                Add(new Param_Integer(), name, nickname, description, access);
            public int AddBooleanParameter(string name, string nickname, string description, GH_ParamAccess access) =>
                Add(new Param_Boolean(), name, nickname, description, access);
            public int AddPointParameter(string name, string nickname, string description, GH_ParamAccess access) =>
                Add(new Param_Point(), name, nickname, description, access);
            public int AddColourParameter(string name, string nickname, string description, GH_ParamAccess access) =>
                Add(new Param_Colour(), name, nickname, description, access);
            public int AddCurveParameter(string name, string nickname, string description, GH_ParamAccess access) =>
                Add(new Param_Curve(), name, nickname, description, access);
            public int AddBrepParameter(string name, string nickname, string description, GH_ParamAccess access) =>
                Add(new Param_Brep(), name, nickname, description, access);
            public int AddGeometryParameter(string name, string nickname, string description, GH_ParamAccess access) =>
                Add(new Param_Geometry(), name, nickname, description, access);
            public int AddGenericParameter(string name, string nickname, string description, GH_ParamAccess access) =>
                Add(new Param_GenericObject(), name, nickname, description, access);
        }

        /// <summary>Inputs may also be given a default value, which becomes their persistent data.</summary>
        public class GH_InputParamManager : GH_ParamManager
        {
            internal GH_InputParamManager(GH_Component owner) : base(owner, owner.Params.Input) { }

            public int AddTextParameter(string name, string nickname, string description, GH_ParamAccess access, string defaultValue) =>
                Add(new Param_String(), name, nickname, description, access, defaultValue);
            public int AddNumberParameter(string name, string nickname, string description, GH_ParamAccess access, double defaultValue) =>
                Add(new Param_Number(), name, nickname, description, access, defaultValue);
            public int AddIntegerParameter(string name, string nickname, string description, GH_ParamAccess access, int defaultValue) =>
                Add(new Param_Integer(), name, nickname, description, access, defaultValue);
            public int AddBooleanParameter(string name, string nickname, string description, GH_ParamAccess access, bool defaultValue) =>
                Add(new Param_Boolean(), name, nickname, description, access, defaultValue);
            public int AddPointParameter(string name, string nickname, string description, GH_ParamAccess access, Point3d defaultValue) =>
                Add(new Param_Point(), name, nickname, description, access, defaultValue);
        }

        public class GH_OutputParamManager : GH_ParamManager
        {
            internal GH_OutputParamManager(GH_Component owner) : base(owner, owner.Params.Output) { }
        }
    }

    public interface IGH_PreviewArgs
    {
        DisplayPipeline Display { get; }
    }

    /// <summary>What the host hands to DrawViewportWires: the pipeline of the viewport being drawn.</summary>
    public class GH_PreviewArgs : IGH_PreviewArgs
    {
        public GH_PreviewArgs(DisplayPipeline display) { Display = display; }
        public DisplayPipeline Display { get; }
    }
}
