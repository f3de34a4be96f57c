/*
 * Cuts the corners off a closed outline where offset curves meet. Every crossing or overlap
 * between two offset curves gets a circle, whose radius is the larger of their two widths times
 * the ratio. Each circle becomes a capped cylinder one unit high, and the union curve is split
 * wherever it meets any cylinder. A piece whose midpoint lies inside a cylinder is replaced by the
 * straight line between its ends. These lines and the outside pieces are joined, and only closed
 * results are output.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Grasshopper.Kernel;
using Rhino;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;

namespace PluginTest.Design
{
    public class Road_Chamfer : GH_Component
    {
        public Road_Chamfer()
          : base("Road Chamfer Tool", "Chamfer Tool", "Chamfer curve based on relevant offset width", "OPlan", "Design")
        { }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddCurveParameter("Union Curve", "U", "Union curve to split", GH_ParamAccess.item);
            pManager.AddCurveParameter("Offset Curves", "O", "Offset curves for intersection", GH_ParamAccess.list);
            pManager.AddNumberParameter("Widths", "Wd", "Widths for each offset curve", GH_ParamAccess.list);
            pManager.AddNumberParameter("Ratio", "R", "Chamfer circle radius ratio", GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddCurveParameter("Chamfer Boundaries", "C", "Chamfer boundaries", GH_ParamAccess.list);
            pManager.AddCurveParameter("Join Curves", "J", "Connecting curves", GH_ParamAccess.list);
            pManager.AddCurveParameter("Chamfered Curves", "R", "Chamfered closed curves", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            Curve unionCurve = null;
            List<Curve> offsetCurves = new List<Curve>();
            List<double> widths = new List<double>();
            double ratio = 1.0;

            // Every input must supply data, otherwise the solve stops with no output.
            if (!DA.GetData(0, ref unionCurve)) return;
            if (!DA.GetDataList(1, offsetCurves)) return;
            if (!DA.GetDataList(2, widths)) return;
            if (!DA.GetData(3, ref ratio)) return;

            double tol = RhinoDoc.ActiveDoc.ModelAbsoluteTolerance;

            List<Point3d> intersectionPoints = new List<Point3d>();
            List<Circle> circles = new List<Circle>();
            List<Brep> breps = new List<Brep>();

            // Each unordered pair is tested once (j > i). widths[i] belongs to offsetCurves[i], so
            // Widths needs at least as many values as there are offset curves.
            for (int i = 0; i < offsetCurves.Count; i++)
            {
                for (int j = i + 1; j < offsetCurves.Count; j++)
                {
                    var result = Intersection.CurveCurve(offsetCurves[i], offsetCurves[j], tol, tol);

                    if (result != null)
                    {
                        foreach (var evt in result)
                        {
                            if (evt.IsOverlap)
                            {
                                intersectionPoints.Add(evt.PointA);
                                intersectionPoints.Add(evt.PointA2);
                            }
                            else if (evt.IsPoint)
                            {
                                intersectionPoints.Add(evt.PointA);
                            }

                            // For example, widths 6 and 8 with ratio 0.5 give radius 4, used for
                            // every event of that pair, including overlaps.
                            double radius = Math.Max(widths[i], widths[j]) * ratio;
                            // For a point event PointA2 is the crossing itself, and for an overlap
                            // it is the overlap's end on the first curve. The circle lies parallel
                            // to world XY there.
                            Circle circle = new Circle(evt.PointA2, radius);
                            circles.Add(circle);
                        }
                    }
                }
            }

            foreach (var circle in circles)
            {
                // A capped extrusion of height 1 up from the circle's plane gives a closed solid
                // that IsPointInside can test.
                var ext = Extrusion.Create(circle.ToNurbsCurve(), 1.0, true);
                if (ext != null)
                {
                    Brep brep = ext.ToBrep();
                    if (brep != null) breps.Add(brep);
                }
            }

            List<Curve> unionCurvesInside = new List<Curve>();
            List<Curve> unionCurvesOutside = new List<Curve>();
            List<Curve> directLines = new List<Curve>();
            List<double> splitParams = new List<double>();

            foreach (var b in breps)
            {
                double[] intersectionParams;
                // Parameters from all cylinders are pooled; if the union curve meets none of them,
                // nothing is split.
                if (Intersection.CurveBrep(unionCurve, b, tol, tol, out intersectionParams) && intersectionParams.Length > 0)
                {
                    splitParams.AddRange(intersectionParams);
                }
            }

            Curve[] splitCurves = new Curve[0];
            if (splitParams.Count > 0)
            {
                splitCurves = unionCurve.Split(splitParams);
            }

            foreach (var c in splitCurves)
            {
                // The piece is tested at its length midpoint, raised 0.5 so that a point at the
                // circles' height sits halfway up the cylinders instead of on their bottom caps.
                Point3d testPt = c.PointAtNormalizedLength(0.5);
                Point3d testPtOffset = testPt + new Vector3d(0, 0, 0.5);
                // The strict test makes a point lying on a cylinder's surface count as outside.
                bool isInside = breps.Any(b => b.IsPointInside(testPtOffset, tol, true));

                if (isInside)
                {
                    unionCurvesInside.Add(c);
                }
                else
                {
                    unionCurvesOutside.Add(c);
                }
            }

            foreach (var c in unionCurvesInside)
            {
                // The straight line keeps the piece's exact ends, so it can join with the
                // neighbouring outside pieces.
                Point3d start = c.PointAtStart;
                Point3d end = c.PointAtEnd;
                Line line = new Line(start, end);
                directLines.Add(line.ToNurbsCurve());
            }

            List<Curve> allCurvesForJoin = new List<Curve>();
            allCurvesForJoin.AddRange(directLines);
            allCurvesForJoin.AddRange(unionCurvesOutside);

            List<Curve> joinedCurves = new List<Curve>();
            // Joining needs at least two curves; a single piece is never joined or output here.
            if (allCurvesForJoin.Count > 1)
            {
                Curve[] joined = Curve.JoinCurves(allCurvesForJoin, tol);
                if (joined != null)
                {
                    foreach (Curve crv in joined)
                    {
                        // Open chains, such as those left when the pieces do not close up, are
                        // dropped.
                        if (crv != null && crv.IsClosed)
                            joinedCurves.Add(crv);
                    }
                }
            }

            // With no piece cut, the closed union curve passes through unchanged.
            if (splitCurves.Length == 0 && unionCurve.IsClosed) joinedCurves.Add(unionCurve);

            // The output is the circles themselves, not the cylinders built from them.
            DA.SetDataList(0, circles);
            DA.SetDataList(1, directLines);
            DA.SetDataList(2, joinedCurves);
        }

        public override GH_Exposure Exposure => GH_Exposure.primary;

        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                // The embedded image is loaded on every get and scaled to a new 25×25 bitmap.
                using (System.IO.MemoryStream stream = new System.IO.MemoryStream(MiveRix.Properties.Resources.D_Road_Chamfer))
                using (Bitmap original = new Bitmap(stream))
                {
                    Bitmap resized = new Bitmap(25, 25);
                    using (Graphics g = Graphics.FromImage(resized))
                    {
                        g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                        g.DrawImage(original, 0, 0, 25, 25);
                    }
                    return resized;
                }
            }
        }

        /// <summary>
        /// Grasshopper matches saved components by this id, so it must stay fixed.
        /// </summary>
        public override Guid ComponentGuid => new Guid("A66A8CFA-6C16-4A2C-B68E-C82967D03371");
    }
}
