/*
 * Draws a horizontal bar chart as a screen-space overlay in the active Rhino viewport.
 * SolveInstance reads labels, values and colors into fields, then fills parallel lists of bar
 * widths and share-of-total ratios. The static DrawForeground handler is hooked while the
 * component sits in a document and reads those same fields on every redraw. The fields are the
 * only link between solving and drawing, so all five lists are rebuilt together in each solve. No
 * output pins are registered; the overlay is the whole result.
 */
using Grasshopper.Kernel;
using Rhino.Display;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Drawing.Drawing2D;
using System.Linq;

namespace PluginTest.Design
{
    public class Custom_Foreground_Bar : GH_Component
    {
        private const int txt_size = 20;
        private const string font_family = "Arial";
        private const int def_border = 1;
        private const int rect_height = 36;
        /// <summary>
        /// Top-left corner of the first bar in screen pixels; SolveInstance sets its Z to 0.
        /// </summary>
        private Point3d _anchor;
        /// <summary>
        /// Rows are 40 pixels apart while bars are 36 tall, which leaves a 4 pixel gap between
        /// bars.
        /// </summary>
        private const int vertical_spc = 40;
        private readonly System.Drawing.Color _txtColor = System.Drawing.Color.Black;
        private List<string> _txtItems = new List<string>();
        private List<double> _values = new List<double>();
        /// <summary>
        /// Bar widths in pixels, index-aligned with _txtItems and _values. The list stays empty
        /// when a solve stops on mismatched inputs, and that keeps the draw loop from drawing
        /// anything.
        /// </summary>
        private List<double> _resLength = new List<double>();
        private List<System.Drawing.Color> _rectColor = new List<System.Drawing.Color>();
        private List<double> _resRatio = new List<double>();

        public Custom_Foreground_Bar()
            : base("Custom Foreground Bar", "Foreground Bar", 
                  "Create custom foreground bar preview", "OPlan", "Design")
        {
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // The default (50, 50) is read as pixel coordinates, because drawing uses 2D screen
            // rectangles.
            pManager.AddPointParameter("Position", "Pos", "Start location for drawing bars", GH_ParamAccess.item, new Point3d(50, 50, 0));
            pManager.AddTextParameter("Labels", "Labels", "List of labels to display", GH_ParamAccess.list);
            pManager.AddNumberParameter("Values", "Val", "List of values", GH_ParamAccess.list);
            pManager.AddColourParameter("Color", "C", "Rectangle fill color", GH_ParamAccess.list);
            pManager.AddIntegerParameter("Max Width", "Wd", "Maximum rectangle width in pixels", GH_ParamAccess.item, 300);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // Clearing first means a solve that returns early leaves empty lists, so the
            // foreground handler has nothing to draw.
            _txtItems.Clear();
            _values.Clear();
            _rectColor.Clear();
            _resLength.Clear();
            _resRatio.Clear();

            Point3d anchor = new Point3d();
            int maxWidth = 300;

            if (!DA.GetData(0, ref anchor)) return;
            if (!DA.GetDataList(1, _txtItems)) return;
            if (!DA.GetDataList(2, _values)) return;
            if (!DA.GetDataList(3, _rectColor)) return;
            if (!DA.GetData(4, ref maxWidth)) return;

            _anchor = new Point3d(anchor.X, anchor.Y, 0);

            // A mismatch stops here after the inputs are filled but before _resLength is, so the
            // length guard in OnDrawForeground suppresses drawing.
            if (_txtItems.Count != _values.Count || _txtItems.Count != _rectColor.Count)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Text items and list lengths must have equal length");
                return;
            }

            // Widths are scaled between the smallest and largest value, not from zero. For values
            // 2, 5 and 8 with width 300, the range is 6 and the bars are 0, 150 and 300 pixels, so
            // the smallest value always gets a zero-width bar.
            double minVal = _values.Min();
            double maxVal = _values.Max();
            double range = maxVal - minVal;
            // When every value is equal, the tiny range avoids division by zero and every
            // numerator is 0, so all bars get zero width.
            if (range == 0) range = 1e-6;

            foreach (var val in _values)
            {
                double scaledLength = (val - minVal) / range * maxWidth;
                _resLength.Add(scaledLength);
            }

            // Values summing to zero give every item a zero share.
            double total = _values.Sum();
            foreach (var val in _values)
            {
                // For values 2, 5 and 8 the total is 15, which gives ratios of about 0.133, 0.333
                // and 0.533.
                _resRatio.Add(total == 0 ? 0 : val / total);
            }
        }

        public override void AddedToDocument(GH_Document document)
        {
            base.AddedToDocument(document);
            // DrawForeground is a static event raised for every viewport redraw, so the handler is
            // attached only while the component belongs to a document.
            DisplayPipeline.DrawForeground += OnDrawForeground;
        }

        public override void RemovedFromDocument(GH_Document document)
        {
            DisplayPipeline.DrawForeground -= OnDrawForeground;
            base.RemovedFromDocument(document);
        }

        private void OnDrawForeground(object sender, DrawEventArgs e)
        {
            if (!ShouldDraw(e)) return;

            for (int i = 0; i < _txtItems.Count; i++)
            {
                if (i < _resLength.Count)
                {
                    DrawItem(e.Display, i);
                }
            }
        }

        /// <summary>
        /// Drawing is limited to the active viewport of the active view. The component must be
        /// visible and unlocked, its document must be the one on the Grasshopper canvas, and there
        /// must be labels matching the value count.
        /// </summary>
        private bool ShouldDraw(DrawEventArgs e)
        {
            return !Hidden &&
                   !Locked &&
                   OnPingDocument() == Grasshopper.Instances.ActiveCanvas.Document &&
                   e.Viewport.Id == Rhino.RhinoDoc.ActiveDoc.Views.ActiveView.ActiveViewportID &&
                   _txtItems.Count > 0 &&
                   _txtItems.Count == _values.Count;
        }

        private void DrawItem(DisplayPipeline display, int index)
        {
            // The color and ratio lists can differ in length from the labels, so each parallel
            // list is checked before indexing.
            if (index >= _rectColor.Count || index >= _resLength.Count || index >= _resRatio.Count)
                return;

            // With the anchor at Y 50, row index 2 starts at 50 + 2 × 40 = 130.
            int anchorY = (int)_anchor.Y + index * vertical_spc;
            int anchorX = (int)_anchor.X;
            // The cast truncates, so a scaled width of 149.9 draws a 149-pixel bar.
            int length = (int)_resLength[index];

            var rect = new System.Drawing.Rectangle(anchorX, anchorY, length, rect_height);

            // Draw rectangle
            display.Draw2dRectangle(rect, _txtColor, def_border, _rectColor[index]);

            // Draw label
            var labelPt = new Point2d(anchorX + 3, anchorY + 10);
            // The label starts 3 pixels inside the bar. For a short bar, it overlaps the value and
            // percent text, which begin 10 pixels past the bar's right end.
            display.Draw2dText(_txtItems[index], _txtColor, labelPt, false, txt_size, font_family);

            // Draw value
            var valPt = new Point2d(rect.Right + 10, anchorY + 2);
            string valStr = _values[index].ToString("0.##");
            display.Draw2dText(valStr, _txtColor, valPt, false, 14, font_family);

            // Draw percent
            var perPt = new Point2d(rect.Right + 10, anchorY + 18);
            // The % format multiplies by 100, so a ratio of 0.1333 prints as 13.33%.
            string perStr = _resRatio[index].ToString("0.##%");
            display.Draw2dText(perStr, _txtColor, perPt, false, 14, font_family);

            // Draw total on last item
            if (index == _values.Count - 1)
            {
                double total = _values.Sum();
                // The total sits one text height below the last row. Three rows anchored at Y 50
                // put it at 50 + 3 × 40 + 20 = 190.
                int totalY = (int)_anchor.Y + _values.Count * vertical_spc + txt_size;
                var totalPt = new Point2d(_anchor.X, totalY);
                display.Draw2dText("Total : " + total.ToString("0.##"), _txtColor, totalPt, false, txt_size, font_family);
            }
        }

        public override GH_Exposure Exposure => GH_Exposure.tertiary;

        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                // Decodes the embedded image and resamples it to 25 × 25. The stream and decoded
                // copy are disposed; the returned bitmap is not.
                using (var stream = new System.IO.MemoryStream(MiveRix.Properties.Resources.D_Custom_Foreground_Bar))
                using (var loaded = new System.Drawing.Bitmap(stream))
                {
                    var result = new System.Drawing.Bitmap(25, 25);
                    using (var graphics = System.Drawing.Graphics.FromImage(result))
                    {
                        graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
                        graphics.DrawImage(loaded, 0, 0, 25, 25);
                    }

                    return result;
                }
            }
        }

        /// <summary>
        /// Grasshopper matches saved components to this class by this value, so changing it breaks
        /// existing definitions.
        /// </summary>
        public override Guid ComponentGuid => new Guid("AB707C19-A4FC-4AF8-99F8-15F1EF2E668F");
    }
}
