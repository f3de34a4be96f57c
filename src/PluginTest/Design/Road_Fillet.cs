/*
 * Rounds the corners of a closed outline where offset curves meet. Each crossing or overlap of two
 * offset curves sets a circle, whose radius is the larger of the two widths times the ratio, and
 * the circle is extruded into a unit-high capped cylinder. The union curve is split where it meets
 * the cylinders, and each piece whose midpoint is inside one is replaced by a three-point arc. The
 * arc runs from the piece's start to its end, bulging halfway between its chord and a point on the
 * piece. Arcs and outside pieces are joined, and only closed loops are output.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Grasshopper;
using Grasshopper.Kernel;
using Rhino;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;

namespace PluginTest.Design
{
    public class Road_Fillet : GH_Component
    {
        public Road_Fillet()
          : base("Road Fillet Tool", "Fillet Tool", "Fillet curve based on relevant offset width", "OPlan", "Design")
        { }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddCurveParameter("Union Curve", "U", "Union curve to split", GH_ParamAccess.item);
            pManager.AddCurveParameter("Offset Curves", "O", "Offset curves for intersection", GH_ParamAccess.list);
            pManager.AddNumberParameter("Widths", "Wd", "Widths for each offset curve", GH_ParamAccess.list);
            pManager.AddNumberParameter("Ratio", "R", "Fillet circle radius ratio", GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddCurveParameter("Fillet Boundaries", "C", "Fillet boundaries", GH_ParamAccess.list);
            pManager.AddCurveParameter("Join Curves", "J", "Connecting curves", GH_ParamAccess.list);
            pManager.AddCurveParameter("Filleted Curves", "R", "Filleted closed curves", GH_ParamAccess.list);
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

            // Each unordered pair is tested once; widths[i] belongs to offsetCurves[i], so Widths
            // must have a value for every offset curve.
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

                            // For example, widths 6 and 8 with ratio 0.5 give radius 4 for every
                            // event of that pair.
                            double radius = Math.Max(widths[i], widths[j]) * ratio;
                            // PointA2 is the crossing for a point event and the overlap's end on
                            // the first curve for an overlap; the circle lies parallel to world
                            // XY.
                            Circle circle = new Circle(evt.PointA2, radius);
                            circles.Add(circle);
                        }
                    }
                }
            }

            foreach (var circle in circles)
            {
                // A height-1 capped extrusion up from the circle's plane gives a closed solid for
                // IsPointInside.
                var ext = Extrusion.Create(circle.ToNurbsCurve(), 1.0, true);
                if (ext != null)
                {
                    Brep brep = ext.ToBrep();
                    if (brep != null) breps.Add(brep);
                }
            }

            List<Curve> unionCurvesInside = new List<Curve>();
            List<Curve> unionCurvesOutside = new List<Curve>();
            List<double> splitParams = new List<double>();

            foreach (var b in breps)
            {
                double[] intersectionParams;
                // Parameters from all cylinders are pooled into one split; a curve meeting none of
                // them is not split.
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
                // The length midpoint is raised 0.5 so that a point at the circles' height sits
                // halfway up a cylinder, not on its bottom cap, and a strict test treats surface
                // points as outside.
                Point3d testPt = c.PointAtNormalizedLength(0.5);
                Point3d testPtOffset = testPt + new Vector3d(0, 0, 0.5);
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

            List<Curve> filletCurves = new List<Curve>();
            foreach (var c in unionCurvesInside)
            {
                Point3d start = c.PointAtStart;
                Point3d end = c.PointAtEnd;
                
                // The bulge point is taken at 60% of the piece's parameter domain, which matches
                // 60% of its length only when the parameter runs evenly.
                double t = c.Domain.ParameterAt(0.6);
                Point3d interPoint = c.PointAt(t);
                
                Line baseLine = new Line(start, end);
                // The projection is limited to the chord segment between the piece's ends.
                Point3d closest = baseLine.ClosestPoint(interPoint, true);
                
                // Halving the gap halves the bulge. For a corner piece from (0,5) through (0,0) to
                // (5,0) with even parameters, the point at 0.6 is (1,0), its chord projection is
                // (3,2) and the arc passes through (2,1).
                Point3d midPoint = new Point3d(
                    (interPoint.X + closest.X) / 2.0,
                    (interPoint.Y + closest.Y) / 2.0,
                    (interPoint.Z + closest.Z) / 2.0);

                try
                {
                    // Three points in a line, as when the piece is straight, give an invalid arc.
                    Arc arc = new Arc(start, midPoint, end);
                    if (arc.IsValid)
                    {
                        filletCurves.Add(new ArcCurve(arc));
                    }
                    else
                    {
                        // The fallback is a two-segment polyline with a kink at the midpoint,
                        // which still shares the piece's ends and so can join.
                        var pts = new List<Point3d> { start, midPoint, end };
                        filletCurves.Add(new Polyline(pts).ToNurbsCurve());
                    }
                }
                catch 
                {
                    // The same polyline is used if building the arc throws.
                    var pts = new List<Point3d> { start, midPoint, end };
                    filletCurves.Add(new Polyline(pts).ToNurbsCurve());
                }
            }

            List<Curve> allCurvesForJoin = new List<Curve>();
            allCurvesForJoin.AddRange(filletCurves);
            allCurvesForJoin.AddRange(unionCurvesOutside);

            List<Curve> joinedCurves = new List<Curve>();
            // Joining needs at least two curves, and open chains are dropped below.
            if (allCurvesForJoin.Count > 1)
            {
                Curve[] joined = Curve.JoinCurves(allCurvesForJoin, tol);
                if (joined != null)
                {
                    foreach (Curve crv in joined)
                    {
                        if (crv != null && crv.IsClosed)
                            joinedCurves.Add(crv);
                    }
                }
            }

            // With no piece cut, the closed union curve passes through unchanged.
            if (splitCurves.Length == 0 && unionCurve.IsClosed) joinedCurves.Add(unionCurve);

            DA.SetDataList(0, circles);
            // The Join Curves output holds the fillet arcs and their polyline fallbacks.
            DA.SetDataList(1, filletCurves);
            DA.SetDataList(2, joinedCurves);
        }

        public override GH_Exposure Exposure => GH_Exposure.primary;

        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                // The embedded image is loaded on every get and scaled to a new 25×25 bitmap.
                using (System.IO.MemoryStream stream = new System.IO.MemoryStream(MiveRix.Properties.Resources.D_Road_Fillet))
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
        public override Guid ComponentGuid => new Guid("91E04884-5C03-464A-BF68-CBA017D0D7C3");
    }
}
