/*
 * Draws a pie chart into the Grasshopper preview of Rhino viewports as world-space geometry and
 * text. SolveInstance stores labels, values and colors, then turns each value into its fraction of
 * the total. DrawViewportWires, called during preview drawing, sweeps wedges counter-clockwise
 * from the positive X axis around the stored center using those fractions. Center and radius are
 * updated even when list lengths disagree, but the fraction list then stays empty and no wedge is
 * drawn.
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
    public class Custom_Viewport_Pie : GH_Component
    {
        private List<string> _labels = new List<string>();
        private List<double> _values = new List<double>();
        private List<System.Drawing.Color> _colors = new List<System.Drawing.Color>();
        private List<double> _ratios = new List<double>();
        /// <summary>
        /// Pie center in model coordinates; the wedges lie in a plane parallel to world XY at its
        /// Z.
        /// </summary>
        private Point3d _center = new Point3d(200, 200, 0);
        private double _radius = 100;

        private readonly System.Drawing.Color _textColor = System.Drawing.Color.Black;
        /// <summary>
        /// Label height in model units, since labels are drawn as 3D text.
        /// </summary>
        private readonly int _textSize = 14;
        private readonly string _font = "Arial";

        public Custom_Viewport_Pie()
            : base("Custom Viewport Pie", "Viewport Pie",
                  "Create custom viewport pie preview", "OPlan", "Design")
        {
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddPointParameter("Position", "Pos", "Center of the pie chart", GH_ParamAccess.item, new Point3d(200, 200, 0));
            pManager.AddTextParameter("Labels", "Labels", "List of segment labels", GH_ParamAccess.list);
            pManager.AddNumberParameter("Values", "Val", "List of segment values", GH_ParamAccess.list);
            pManager.AddColourParameter("Colors", "C", "List of segment colors", GH_ParamAccess.list);
            pManager.AddNumberParameter("Radius", "R", "Radius of the pie chart", GH_ParamAccess.item, 100);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // Clearing first means any early return leaves _ratios empty, so the draw loop does
            // nothing.
            _labels.Clear();
            _values.Clear();
            _colors.Clear();
            _ratios.Clear();

            Point3d center = new Point3d();
            double radius = 100;

            if (!DA.GetData(0, ref center)) return;
            if (!DA.GetDataList(1, _labels)) return;
            if (!DA.GetDataList(2, _values)) return;
            if (!DA.GetDataList(3, _colors)) return;
            if (!DA.GetData(4, ref radius)) return;

            _center = center;
            _radius = radius;

            if (_labels.Count != _values.Count || _labels.Count != _colors.Count)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Input lists must be the same length.");
                return;
            }

            double total = _values.Sum();
            // A zero sum is swapped for a tiny divisor to avoid division by zero. All-zero values
            // then give zero ratios and no visible wedges.
            if (total == 0) total = 1e-6;
            foreach (var val in _values)
            {
                // Values 1, 1 and 2 give ratios of 0.25, 0.25 and 0.5, which sum to 1 and close
                // the full circle.
                _ratios.Add(val / total);
            }
        }

        public override void DrawViewportWires(IGH_PreviewArgs args)
        {
            if (!ShouldDraw())
                return;

            DrawPieChart(args.Display);
        }

        /// <summary>
        /// There is no viewport test here, so every viewport that shows Grasshopper preview draws
        /// the pie.
        /// </summary>
        private bool ShouldDraw()
        {
            return !Hidden &&
                   !Locked &&
                   OnPingDocument() == Grasshopper.Instances.ActiveCanvas.Document &&
                   _labels.Count > 0 &&
                   _labels.Count == _values.Count;
        }

        private void DrawPieChart(DisplayPipeline display)
        {
            double startAngle = 0;
            for (int i = 0; i < _ratios.Count; i++)
            {
                // Angles are in radians, so a ratio of 0.25 gives a wedge of about 1.571.
                double segAngle = _ratios[i] * Math.PI * 2;
                double endAngle = startAngle + segAngle;

                // Create polyline points
                var pts = new List<Point3d> { _center };
                // Arc resolution grows with wedge size, about 30 steps per radian with a minimum
                // of 6. A 1.571-radian wedge gets 47 steps, which means 48 arc points plus the
                // center at both ends.
                int steps = Math.Max(6, (int)(segAngle * 30));
                for (int step = 0; step <= steps; step++)
                {
                    double angle = startAngle + step * (segAngle / steps);
                    double x = _center.X + _radius * Math.Cos(angle);
                    double y = _center.Y + _radius * Math.Sin(angle);
                    pts.Add(new Point3d(x, y, _center.Z));
                }
                // Repeating the center closes the outline, so the polyline traces both straight
                // edges of the wedge.
                pts.Add(_center);

                // Draw filled polygon
                display.DrawPolygon(pts, _colors[i], filled: true);
                display.DrawPolyline(pts.ToArray(), System.Drawing.Color.Black, 1);

                // Draw label and percentage
                double midAngle = startAngle + segAngle / 2;
                double labelRadius = _radius * 1.1;
                double labelX = _center.X + labelRadius * Math.Cos(midAngle);
                double labelY = _center.Y + labelRadius * Math.Sin(midAngle);

                var plane = Plane.WorldXY;
                plane.Origin = new Point3d(labelX, labelY, _center.Z);
                // P0 multiplies by 100 and rounds to a whole percent, so 0.25 prints as 25
                // percent, with symbol and spacing set by the current culture.
                var text = $"{_labels[i]} {_ratios[i]:P0}";
                // Each Text3d is disposed at the end of its loop pass, after it has been drawn.
                using var text3d = new Rhino.Display.Text3d(text, plane, _textSize)
                {
                    FontFace = _font
                };

                display.Draw3dText(text3d, _textColor);

                // Each wedge starts where the previous one ended.
                startAngle = endAngle;
            }
        }

        public override GH_Exposure Exposure => GH_Exposure.tertiary;

        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                using (var stream = new System.IO.MemoryStream(MiveRix.Properties.Resources.D_Custom_Viewport_Pie))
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

        public override Guid ComponentGuid => new Guid("C2111233-8457-4E8D-AADC-A5D82A533AA6");
    }
}
