/*
 * Checks the viewport chart components and the canvas controls of components by running them in a
 * Grasshopper document and inspecting what they draw. Viewport renders a draw callback into a
 * 400x400 white bitmap, and Count tallies the pixels in a rectangle that pass a colour test, so
 * each assertion comes down to pixel colours at chosen spots. Bar and several tests replace
 * RhinoDoc.ActiveDoc, and Viewport replaces Instances.ActiveCanvas: this is shared static state,
 * set again before each drawing. For the controls, Layout compares the custom attributes' bounds
 * with plain ones at the same pivot, then Operate renders the canvas and feeds it mouse events,
 * checking the button's looks and the component's state.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Grasshopper;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Attributes;
using PluginTest.Analysis;
using PluginTest.Design;
using PluginTest.Utils;
using Rhino;
using Rhino.Display;
using Rhino.Geometry;
using Xunit;
using DualToggle = MiveRix.CustomUI.DualToggleUIAttributes;
using Toggle = CustomUI.ToggleUIAttributes;

namespace MiveRix.Tests
{
    /// <summary>The viewport charts, seen in the image the display draws, and the canvas controls.</summary>
    public class DisplayTests
    {
        // The button looks: at rest the primary colour; hovered 4% darker; pressed 32% whiter.
        private static readonly Color Rest = Color.FromArgb(55, 71, 79);
        /// <summary>
        /// The shares are truncated: 55, 71, 79 times 0.96 are 52.8, 68.16, 75.84, which become 52,
        /// 68, 75.
        /// </summary>
        private static readonly Color Hover = Color.FromArgb(52, 68, 75);
        /// <summary>
        /// Whiter means 32% of the way to 255, truncated: 55 + 200 x 0.32 = 119, 71 + 184 x 0.32 =
        /// 129.88 becomes 129, and 79 + 176 x 0.32 = 135.32 becomes 135.
        /// </summary>
        private static readonly Color Pressed = Color.FromArgb(119, 129, 135);

        /// <summary>A 400x400 white viewport image; with no viewport given, the active one.</summary>
        private static Bitmap Viewport(GH_Document doc, Action<DisplayPipeline> draw, RhinoViewport viewport = null)
        {
            // Every call puts a new canvas showing doc in the shared Instances.ActiveCanvas before
            // anything is drawn.
            Instances.ActiveCanvas = new GH_Canvas { Document = doc };
            var image = new Bitmap(400, 400);
            using (var g = Graphics.FromImage(image))
            {
                g.Clear(Color.White);
                // With no viewport given, the active view's viewport is used; the tests pass a new
                // RhinoViewport to get one that is not the active one.
                viewport ??= RhinoDoc.ActiveDoc.Views.ActiveView.ActiveViewport;
                // The viewport takes the image's size, so model points map onto this 400x400
                // bitmap; the pie test relies on model (x, y) landing at pixel (x, 400 - y).
                viewport.Size = image.Size;
                draw(new DisplayPipeline(g, viewport));
            }
            return image;
        }

        /// <summary>
        /// This visits every pixel of r, which must lie inside the bitmap, because GetPixel throws
        /// for points outside it.
        /// </summary>
        private static int Count(Bitmap b, Rectangle r, Func<Color, bool> match) =>
            Enumerable.Range(r.Left, r.Width).Sum(x => Enumerable.Range(r.Top, r.Height).Count(y => match(b.GetPixel(x, y))));

        /// <summary>
        /// A channel sum under 200 picks out text but none of the fills: red, lime and blue each
        /// sum to 255, and the rest colour sums to 55 + 71 + 79 = 205.
        /// </summary>
        private static bool Dark(Color c) => c.R + c.G + c.B < 200;
        /// <summary>
        /// ToArgb compares only the colour values; Color's own equality would also tell a named
        /// colour such as Color.Red apart from the same ARGB read back by GetPixel.
        /// </summary>
        private static bool Same(Color a, Color b) => a.ToArgb() == b.ToArgb();

        private static Custom_Foreground_Bar Bar(GH_Document doc, params object[] colours)
        {
            // Each chart gets a fresh Rhino document before it is added.
            RhinoDoc.ActiveDoc = new RhinoDoc();
            var bar = doc.Add<Custom_Foreground_Bar>();
            bar.Set("Pos", new Point3d(20, 20, 0));
            bar.Set("Labels", "A", "B", "C");
            bar.Set("Val", 10.0, 20.0, 30.0);
            // The colours are taken as params object[] so a test can give fewer colours than
            // labels, as the length-mismatch test does.
            bar.Set("C", colours);
            // Values 10, 20 and 30 run from the minimum to the maximum, so with width 300 the bars
            // are (v - 10) / 20 x 300 long: 0, 150 and 300 pixels.
            bar.Set("Wd", 300);
            // The solution must run before drawing, because the chart draws what the solution
            // computed.
            doc.NewSolution(false);
            return bar;
        }

        [Fact]
        public void ForegroundBar_DrawsBarsFromMinToMaxWidth_WithValuesAndTotal()
        {
            var doc = new GH_Document();
            Bar(doc, Color.Red, Color.Lime, Color.Blue);
            using var image = Viewport(doc, d => d.RaiseDrawForeground());

            // Rows 40 apart from y 20, 36 high; lengths 0, 150, 300 from x 20.
            Assert.Equal(0, Count(image, new Rectangle(0, 0, 400, 400), c => Same(c, Color.Red)));
            // B's row runs from y 60 to 96. Its last lime column is 20 + 150 - 1 = 169, and column
            // 174 is past its end. C's row runs from 100 to 136, and its bar ends at column 319.
            Assert.True(Same(Color.Lime, image.GetPixel(169, 64)));
            Assert.True(Same(Color.White, image.GetPixel(174, 64)));
            Assert.True(Same(Color.Blue, image.GetPixel(319, 104)));
            Assert.True(Same(Color.White, image.GetPixel(324, 104)));
            // The value and percentage beside B, the total one row under the last bar, nothing below.
            Assert.True(Count(image, new Rectangle(180, 60, 80, 36), Dark) > 0);
            Assert.True(Count(image, new Rectangle(20, 160, 120, 26), Dark) > 0);
            Assert.Equal(0, Count(image, new Rectangle(0, 190, 400, 210), Dark));
        }

        [Fact]
        public void ForegroundBar_DrawsOnlyInTheActiveViewport_WhileInTheDocument()
        {
            var doc = new GH_Document();
            var bar = Bar(doc, Color.Red, Color.Lime, Color.Blue);
            // The bar draws nothing in a viewport that is not the active one.
            using (var other = Viewport(doc, d => d.RaiseDrawForeground(), new RhinoViewport()))
                Assert.Equal(0, Count(other, new Rectangle(0, 0, 400, 400), Dark));

            // Once the bar is removed from the document it draws nothing, even in the active
            // viewport.
            doc.RemoveObject(bar, false);
            using var removed = Viewport(doc, d => d.RaiseDrawForeground());
            Assert.Equal(0, Count(removed, new Rectangle(0, 0, 400, 400), Dark));
        }

        [Fact]
        public void ViewportPie_FillsSlicesInModelSpace_WithLabelsOutsideTheRim()
        {
            RhinoDoc.ActiveDoc = new RhinoDoc();
            var doc = new GH_Document();
            var pie = doc.Add<Custom_Viewport_Pie>();
            pie.Set("Pos", new Point3d(200, 200, 0));
            pie.Set("Labels", "A", "B", "C");
            pie.Set("Val", 1.0, 1.0, 2.0);
            pie.Set("C", Color.Red, Color.Lime, Color.Blue);
            pie.Set("R", 100.0);
            doc.NewSolution(false);
            // The pie is drawn through the component's DrawViewportWires, not through the
            // foreground event the bar uses.
            using var image = Viewport(doc, d => pie.DrawViewportWires(new GH_PreviewArgs(d)));

            // Model (x, y) is pixel (x, 400 - y): A 0-90 degrees, B 90-180, C 180-360, counterclockwise.
            Assert.True(Same(Color.Red, image.GetPixel(235, 165)));
            Assert.True(Same(Color.Lime, image.GetPixel(165, 165)));
            Assert.True(Same(Color.Blue, image.GetPixel(200, 250)));
            Assert.True(Same(Color.Blue, image.GetPixel(235, 235)));
            Assert.True(Same(Color.White, image.GetPixel(305, 200)));
            // A's text starts at 110% of the radius along 45 degrees: model (277.8, 277.8).
            Assert.True(Count(image, new Rectangle(280, 100, 60, 22), Dark) > 0);
            // Nothing is drawn below and to the right of that start, from pixel y 125 to 165.
            Assert.Equal(0, Count(image, new Rectangle(300, 125, 80, 40), Dark));
        }

        [Fact]
        public void Charts_ListsOfDifferentLengths_AreAnErrorAndDrawNothing()
        {
            var doc = new GH_Document();
            // The bar gets two colours for three labels and three values; the pie below gets one
            // colour for two of each.
            var bar = Bar(doc, Color.Red, Color.Lime);
            var pie = doc.Add<Custom_Viewport_Pie>();
            pie.Set("Labels", "A", "B");
            pie.Set("Val", 1.0, 2.0);
            pie.Set("C", Color.Red);
            doc.NewSolution(false);
            using var image = Viewport(doc, d =>
            {
                d.RaiseDrawForeground();
                pie.DrawViewportWires(new GH_PreviewArgs(d));
            });

            Assert.Equal(new[] { "Text items and list lengths must have equal length" }, bar.Errors());
            Assert.Equal(new[] { "Input lists must be the same length." }, pie.Errors());
            // Not a single non-white pixel appears: neither chart draws after its error.
            Assert.Equal(0, Count(image, new Rectangle(0, 0, 400, 400), c => !Same(c, Color.White)));
        }

        [Fact]
        public void SpaceAllocation_PassesAreasThrough_AndItsToggleTriesTheWindow()
        {
            var doc = new GH_Document();
            var alloc = doc.Add<SpaceAllocationComponent>();
            doc.NewSolution(false);
            // With its default inputs the four allocations sum to 10 + 16 + 18 + 15 = 59, equal to
            // the total required, so the variance is 0.
            Assert.Equal(new object[] { 10.0, 16.0, 18.0, 15.0 }, alloc.Items("Alloc"));
            Assert.Equal(new object[] { 59.0, 59.0, 0.0 }, new[] { "TotalReq", "TotalUsed", "Var" }.SelectMany(alloc.Items));

            // With requirements 5 and 7 the allocations pass straight through, and the totals are
            // 12.
            alloc.Set("Req", 5.0, 7.0);
            doc.NewSolution(false);
            Assert.Equal(new object[] { 5.0, 7.0 }, alloc.Items("Alloc"));
            Assert.Equal(new object[] { 12.0, 12.0, 0.0 }, new[] { "TotalReq", "TotalUsed", "Var" }.SelectMany(alloc.Items));

            // On: the window would open, but no Eto platform exists here.
            alloc.Click();
            Assert.True(((Toggle)alloc.Attributes).IsOn);
            Assert.StartsWith("Error in Space Allocation: ", Assert.Single(alloc.Errors()));
            Assert.Empty(alloc.Items("Alloc"));

            // A second click turns the toggle off again, which clears the error and restores the
            // earlier outputs.
            alloc.Click();
            Assert.Empty(alloc.Errors());
            Assert.Equal(new object[] { 5.0, 7.0 }, alloc.Items("Alloc"));
        }

        /// <summary>
        /// The component's control at its rest look (divider line, button, white text), then hovered,
        /// left, pressed, released outside (no change) and clicked (a change).
        /// </summary>
        private static void Operate(GH_Component c, PointF at, Func<object> state)
        {
            var canvas = new GH_Canvas { Document = c.OnPingDocument() };
            var a = c.Attributes;
            // The swatch is sampled 7 pixels in from the component's left edge, at the control's
            // height, to read the button's colour.
            var swatch = new PointF(a.Bounds.X + 7, at.Y);
            Color Look()
            {
                using var image = new Bitmap(400, 400);
                using (var g = Graphics.FromImage(image)) canvas.Render(g);
                return image.GetPixel((int)swatch.X, (int)swatch.Y);
            }
            GH_CanvasMouseEvent Mouse(PointF p) => new GH_CanvasMouseEvent(MouseButtons.Left, p);
            // The outside point is 30 pixels below the component, clear of the control.
            var outside = Mouse(new PointF(at.X, a.Bounds.Bottom + 30));
            var before = state();

            using (var image = new Bitmap(400, 400))
            {
                using (var g = Graphics.FromImage(image)) canvas.Render(g);
                Assert.True(Same(Rest, image.GetPixel((int)swatch.X, (int)swatch.Y)));
                // The button area is inset 10 pixels on each side and 12 pixels high, centred on
                // at.Y; its white text has every channel above 220.
                var button = new Rectangle((int)a.Bounds.X + 10, (int)at.Y - 6, (int)a.Bounds.Width - 20, 12);
                Assert.True(Count(image, button, p => p.R > 220 && p.G > 220 && p.B > 220) > 0);
                var divider = new Rectangle((int)a.Bounds.X + 1, (int)a.Bounds.Y, 4, (int)a.Bounds.Height);
                Assert.True(Count(image, divider, p => Same(p, Color.DarkGray)) > 0);
            }

            // Moving onto the button shows the hand cursor and the hover colour. Moving off
            // returns Release and restores the default cursor.
            Assert.NotEqual(GH_ObjectResponse.Ignore, a.RespondToMouseMove(canvas, Mouse(at)));
            Assert.Equal(Cursors.Hand, canvas.Cursor);
            Assert.True(Same(Hover, Look()));
            Assert.Equal(GH_ObjectResponse.Release, a.RespondToMouseMove(canvas, outside));
            Assert.Equal(Cursors.Default, canvas.Cursor);

            Assert.NotEqual(GH_ObjectResponse.Ignore, a.RespondToMouseDown(canvas, Mouse(at)));
            Assert.True(Same(Pressed, Look()));
            // A press released outside the button restores the rest look and leaves the state
            // unchanged. Only a press and release both on the button change it.
            Assert.Equal(GH_ObjectResponse.Release, a.RespondToMouseUp(canvas, outside));
            Assert.True(Same(Rest, Look()));
            // The state is boxed, a bool or a tuple, so Assert.Equal compares it by value.
            Assert.Equal(before, state());

            a.RespondToMouseDown(canvas, Mouse(at));
            a.RespondToMouseUp(canvas, Mouse(at));
            Assert.NotEqual(before, state());
        }

        private static (RectangleF plain, RectangleF laid) Layout(GH_Component c)
        {
            // Plain attributes at the same pivot (60, 20) give the undecorated bounds, so any
            // difference comes from the custom layout alone.
            var plain = new GH_ComponentAttributes(c) { Pivot = new PointF(60, 20) };
            plain.PerformLayout();
            c.Attributes.Pivot = plain.Pivot;
            c.Attributes.PerformLayout();
            return (plain.Bounds, c.Attributes.Bounds);
        }

        [Fact]
        public void Toggle_GrowsTheComponentDownward_AndFlipsOnAClick()
        {
            var doc = new GH_Document();
            var c = doc.Add<SpaceAllocationComponent>();
            doc.NewSolution(false);
            var (plain, laid) = Layout(c);
            // Divider 10, toggle 20 and margins 8 under the component, as wide as it was.
            Assert.Equal(new RectangleF(plain.X, plain.Y, plain.Width, plain.Height + 38), laid);

            Operate(c, new PointF(laid.X + laid.Width / 2, laid.Bottom - 14), () => ((Toggle)c.Attributes).IsOn);
        }

        [Fact]
        public void DualToggle_WidensToItsTexts_AndFlipsEachToggle()
        {
            RhinoDoc.ActiveDoc = new RhinoDoc();
            var doc = new GH_Document();
            var c = doc.Add<Referece_by_Layer_Upd>();
            var (plain, laid) = Layout(c);
            // Widened about its middle to the widest text + 20; grown by 10 + 2 x 20 + 3 + 8.
            float width = GH_FontServer.StringWidth("Sublayers OFF", GH_FontServer.Standard) + 20;
            Assert.True(width > plain.Width);
            Assert.Equal(new RectangleF(plain.X - (width - plain.Width) / 2, plain.Y, width, plain.Height + 61), laid);
            // The input parameter's left edge follows the widened left side, and every output's
            // right edge follows the widened right side.
            Assert.Equal(laid.Left, c.Params.Input[0].Attributes.Bounds.Left);
            Assert.All(c.Params.Output, p => Assert.Equal(laid.Right, p.Attributes.Bounds.Right));

            var dual = (DualToggle)c.Attributes;
            Operate(c, new PointF(laid.X + laid.Width / 2, laid.Bottom - 37), () => (dual.IsToggle1On, dual.IsToggle2On));
            // Operate drives the first toggle, 37 pixels above the bottom, so after its final
            // click only toggle 1 is on.
            Assert.True(dual.IsToggle1On && !dual.IsToggle2On);
            c.Click(0, -14);
            Assert.True(dual.IsToggle1On && dual.IsToggle2On);
        }

        [Fact]
        public void Button_ClickRunsItsHandler()
        {
            RhinoDoc.ActiveDoc = new RhinoDoc();
            var doc = new GH_Document();
            var bake = doc.Add<Bake_With_Attributes>();
            bake.Set("Geo", new Circle(new Point3d(0, 0, 0), 5));
            bake.Set("K", "use");
            bake.Set("V", "park");
            doc.NewSolution(false);
            var (plain, laid) = Layout(bake);
            Assert.Equal(new RectangleF(plain.X, plain.Y, plain.Width, plain.Height + 38), laid);

            // Here the state is the Stat output: clicking bakes the circle with its key and value.
            Operate(bake, new PointF(laid.X + laid.Width / 2, laid.Bottom - 14), () => bake.Items("Stat").Single());
            Assert.Equal("Baked 1 object(s).", bake.Items("Stat").Single());
        }
    }
}
