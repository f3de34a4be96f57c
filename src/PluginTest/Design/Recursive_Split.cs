/*
 * Turns a closed planar curve into nested cells. First the curve's segments are sorted longest
 * first. A straight splitter is then dropped from a point at the given fraction along each segment
 * to the nearest point of the next segment in that order. The unsorted segments are turned into
 * closed regions, and each round cuts every region with the splitters that run through it. Except
 * on the last round, it then builds new splitters from each new region's edges in the same way.
 * The splitter list is replaced each round, while every splitter is also gathered for the Splits
 * output.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;

namespace PluginTest.Design
{
    public class Recursive_Split : GH_Component
    {
        public Recursive_Split()
          : base("Recursive Split", "Recursive Split", "Splits planar boundaries recursively using subdivided curves", "OPlan", "Design")
        { }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddCurveParameter("Curve", "C", "Base curve boundary", GH_ParamAccess.item);
            // Fraction defaults to 0.5 and Iterations to 1 when nothing is connected to them.
            pManager.AddNumberParameter("Fraction", "F", "Subdivision domain fraction (0.0 to 1.0)", GH_ParamAccess.item, 0.5);
            pManager.AddIntegerParameter("Iterations", "N", "Number of recursive iterations", GH_ParamAccess.item, 1);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddCurveParameter("Sorted", "Sort", "Sorted input segments", GH_ParamAccess.list);
            pManager.AddCurveParameter("Splits", "S", "All splitting curves", GH_ParamAccess.list);
            pManager.AddCurveParameter("Boundaries", "B", "Joined closed curves", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            Curve inputCurve = null;
            double fraction = 0.5;
            int iterations = 1;

            if (!DA.GetData(0, ref inputCurve)) return;
            if (!DA.GetData(1, ref fraction)) return;
            if (!DA.GetData(2, ref iterations)) return;

            // A fraction outside 0 to 1 stops the solve with an error, while iterations are only
            // clamped with a warning: -3 becomes 0 and 15 becomes 10.
            if (fraction < 0.0 || fraction > 1.0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Fraction must be between 0.0 and 1.0");
                return;
            }
            if (iterations < 0 || iterations > 10)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Iterations limited to 0-10 for performance");
                iterations = Math.Min(Math.Max(iterations, 0), 10);
            }

            // The active document's absolute tolerance governs every join, region build and
            // intersection below.
            double tol = Rhino.RhinoDoc.ActiveDoc.ModelAbsoluteTolerance;
            // A curve with a single segment, such as a circle or one line, stops here, since a
            // splitter needs a segment paired with a next one.
            Curve[] segments = inputCurve.DuplicateSegments();
            if (segments == null || segments.Length < 2)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Curve must have at least 2 segments");
                return;
            }

            List<Curve> baseCurves = new List<Curve>(segments);
            // Only the splitters and the Sorted output use this longest-first order; the regions
            // are built from the unsorted segments.
            List<Curve> sortedCurves = SortCurvesByLength(baseCurves);
            
            // With n segments this gives at most n - 1 splitters, one per neighbouring pair in
            // length order.
            List<Curve> currentSplitters = SubdivideCurves(sortedCurves, fraction);
            // The Splits output starts with the first round's splitters, so it has content even
            // when iterations is 0.
            List<Curve> allSplitsList = new List<Curve>(currentSplitters);

            // With iterations 0 the loop below is skipped and these starting regions become the
            // Boundaries output.
            List<Curve> currentRegions = GetRegionsFromCurves(baseCurves, tol);
            if (currentRegions == null || currentRegions.Count == 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Could not create regions from input curve");
                return;
            }

            for (int i = 0; i < iterations; i++)
            {
                List<Curve> nextRegions = new List<Curve>();
                foreach (Curve region in currentRegions)
                {
                    // SplitRegion hands back the region itself whenever nothing cuts it, so the
                    // else branch only guards a null or empty result.
                    List<Curve> split = SplitRegion(region, currentSplitters, tol);
                    if (split != null && split.Count > 0)
                    {
                        nextRegions.AddRange(split);
                    }
                    else
                    {
                        nextRegions.Add(region);
                    }
                }
                currentRegions = nextRegions;

                // Splitters are rebuilt only between rounds, because ones made after the last
                // round would never cut anything.
                if (i < iterations - 1 && currentRegions.Count > 0)
                {
                    currentSplitters = new List<Curve>();
                    foreach (Curve region in currentRegions)
                    {
                        // A region bounded by one smooth curve has fewer than two edges and adds
                        // no splitters.
                        List<Curve> edges = GetEdgesFromRegion(region);
                        if (edges != null && edges.Count >= 2)
                        {
                            // The splitters from all regions go into one shared list, and
                            // SplitRegion picks out, for each region, only those that pass through
                            // it.
                            List<Curve> edgeSegments = SortCurvesByLength(edges);
                            currentSplitters.AddRange(SubdivideCurves(edgeSegments, fraction));
                        }
                    }
                    allSplitsList.AddRange(currentSplitters);
                }
            }

            // This is only a warning; all regions are still output.
            if (currentRegions.Count > 1000)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, $"Generated {currentRegions.Count} regions - consider reducing iterations");
            }

            // Sorted holds the input curve's segments, not the edges of later regions.
            DA.SetDataList(0, sortedCurves);
            DA.SetDataList(1, allSplitsList);
            DA.SetDataList(2, currentRegions);
        }

        /// <summary>
        /// Builds the starting regions from loose curves with CreateBooleanRegions on world XY,
        /// joining each region's pieces and keeping the first joined curve. If that yields nothing,
        /// it joins the naked edges of planar Breps instead. An exception, or neither route giving
        /// a curve, returns null, which the caller reports as an error.
        /// </summary>
        private List<Curve> GetRegionsFromCurves(List<Curve> curves, double tol)
        {
            try
            {
                var regions = Curve.CreateBooleanRegions(curves, Plane.WorldXY, true, tol);
                if (regions != null && regions.RegionCount > 0)
                {
                    var resultList = new List<Curve>();
                    for (int i = 0; i < regions.RegionCount; i++)
                    {
                        var regionCurves = regions.RegionCurves(i);
                        if (regionCurves != null && regionCurves.Length > 0)
                        {
                            var joined = Curve.JoinCurves(regionCurves, tol);
                            // Only the first joined curve per region is kept, so a region whose
                            // pieces join into several loops loses the rest.
                            if (joined != null && joined.Length > 0) resultList.Add(joined[0]);
                        }
                    }
                    if (resultList.Count > 0) return resultList;
                }

                var breps = Brep.CreatePlanarBreps(curves, tol);
                if (breps != null && breps.Length > 0)
                {
                    var resultList = new List<Curve>();
                    foreach (var b in breps)
                    {
                        var joined = Curve.JoinCurves(b.DuplicateEdgeCurves(true), tol);
                        if (joined != null && joined.Length > 0) resultList.Add(joined[0]);
                    }
                    return resultList;
                }
            }
            catch { }
            return null;
        }

        /// <summary>
        /// Cuts one region with the current splitters that lie inside it. On any failure it returns
        /// the region itself, so the caller always gets at least one curve.
        /// </summary>
        private List<Curve> SplitRegion(Curve region, List<Curve> splitters, double tol)
        {
            // With no splitters the region passes through unchanged.
            if (splitters == null || splitters.Count == 0) return new List<Curve> { region };

            try
            {
                // The region goes first so that the faces found are bounded by it.
                List<Curve> allCurves = new List<Curve> { region };

                Plane plane;
                // When the region is not planar within tolerance, world XY is used both for the
                // region build and for the inside tests.
                if (!region.TryGetPlane(out plane, tol)) plane = Plane.WorldXY;
                // Only splitters that run through the region are passed, so splitters made from
                // other regions cannot add their faces here.
                allCurves.AddRange(splitters.Where(s => RunsInside(s, region, plane, tol)));

                // Each bounded face of the region cut by the kept splitters becomes one curve; one
                // splitter crossing a rectangle, for example, gives two.
                var regions = Curve.CreateBooleanRegions(allCurves, plane, true, tol);
                if (regions != null && regions.RegionCount > 0)
                {
                    var resultList = new List<Curve>();
                    for (int i = 0; i < regions.RegionCount; i++)
                    {
                        var regionCurves = regions.RegionCurves(i);
                        if (regionCurves != null && regionCurves.Length > 0)
                        {
                            var joined = Curve.JoinCurves(regionCurves, tol);
                            if (joined != null && joined.Length > 0) resultList.Add(joined[0]);
                        }
                    }
                    if (resultList.Count > 0) return resultList;
                }
            }
            catch { }

            return new List<Curve> { region };
        }

        /// <summary>
        /// True when the splitter, cut at its crossings and overlaps with the region, has a piece
        /// whose middle lies inside it, even if the splitter then runs on along the boundary.
        /// </summary>
        private bool RunsInside(Curve splitter, Curve region, Plane plane, double tol)
        {
            // The parameters where the splitter meets the region are added to the splitter's own
            // ends and sorted. Each overlap adds both of its ends, and a point crossing gives one
            // value twice.
            var cuts = Intersection.CurveCurve(splitter, region, tol, tol).SelectMany(e => new[] { e.OverlapA.T0, e.OverlapA.T1 })
                .Concat(new[] { splitter.Domain.T0, splitter.Domain.T1 }).OrderBy(t => t).ToList();
            // A line whose ends touch the boundary gives cuts t0, t0, t1, t1. The pieces t0–t0 and
            // t1–t1 have midpoints on the boundary, not inside, but the middle piece's midpoint is
            // inside, so the line counts; a splitter lying only outside or along the edge does
            // not.
            return cuts.Zip(cuts.Skip(1), (a, b) => splitter.PointAt((a + b) / 2)).Any(p => region.Contains(p, plane, tol) == PointContainment.Inside);
        }

        private List<Curve> GetEdgesFromRegion(Curve region)
        {
            // Returns null when segments cannot be duplicated; the caller then adds no splitters
            // for that region.
            Curve[] segments = region.DuplicateSegments();
            return segments != null ? new List<Curve>(segments) : null;
        }

        private List<Curve> SortCurvesByLength(List<Curve> curves)
        {
            // Sorts longest first, and curves of equal length keep their order because the sort is
            // stable.
            return curves.OrderByDescending(c => c.GetLength()).ToList();
        }

        private List<Curve> SubdivideCurves(List<Curve> curves, double fraction)
        {
            List<Curve> subdividedCurves = new List<Curve>(curves.Count);
            // Fewer than two curves leaves nothing to pair, so the result is empty.
            if (curves.Count < 2) return subdividedCurves;

            // Curve i pairs only with curve i + 1; the last curve has no partner, and the list
            // does not wrap around.
            for (int i = 0; i < curves.Count - 1; i++)
            {
                double curveLength = curves[i].GetLength();
                // Curves under the fixed length 0.001, which is not the document tolerance, give
                // no splitter.
                if (curveLength < 0.001) continue;

                // With fraction 0.5, a 10-long curve gives the point 5 along it; fraction 0 gives
                // its start and 1 its end.
                Point3d startPoint = curves[i].PointAtLength(curveLength * fraction);
                double closestT;
                if (!curves[i + 1].ClosestPoint(startPoint, out closestT)) continue;

                Point3d closestPoint = curves[i + 1].PointAt(closestT);
                // No splitter is made when the point already touches the next curve, for example
                // at a shared end when fraction is 0 or 1.
                if (startPoint.DistanceTo(closestPoint) > 0.001)
                {
                    subdividedCurves.Add(new Line(startPoint, closestPoint).ToNurbsCurve());
                }
            }
            return subdividedCurves;
        }

        public override GH_Exposure Exposure => GH_Exposure.secondary;

        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                // The embedded image is loaded on every get and scaled to a new 25×25 bitmap with
                // bicubic sampling.
                using (System.IO.MemoryStream stream = new System.IO.MemoryStream(MiveRix.Properties.Resources.D_Custom_Recursive_Split))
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
        public override Guid ComponentGuid => new Guid("2EBA441D-8C26-4318-998F-E80BF61C1B17");
    }
}
