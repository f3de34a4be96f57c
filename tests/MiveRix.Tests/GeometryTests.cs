/*
 * Exercises the geometry components end to end. Each test builds a fresh Rhino document and an
 * empty Grasshopper document, places components through the Harness extensions, sets or wires
 * their inputs, runs one solution and checks the outputs against hand-worked areas, lengths and
 * points. The small helpers turn flat x,y lists into planar polylines at z = 0, measure enclosed
 * areas and compare points within a tolerance. NewDoc must come first in each test, because it
 * replaces the static RhinoDoc.ActiveDoc whose model tolerance the components solve against, as
 * the shortest-path theory shows. Inputs are set before NewSolution and outputs are read after it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using MiveRix.Design;
using PluginTest.Analysis;
using PluginTest.Design;
using Rhino;
using Rhino.Geometry;
using Xunit;

namespace MiveRix.Tests
{
    public class GeometryTests
    {
        /// <summary>
        /// Reads the arguments as x,y pairs, so Poly(0, 0, 10, 0) is one segment from the origin to
        /// (10, 0); xy.Length / 2 truncates, so an odd last value is dropped.
        /// </summary>
        static PolylineCurve Poly(params double[] xy) =>
            new PolylineCurve(Enumerable.Range(0, xy.Length / 2).Select(i => new Point3d(xy[2 * i], xy[2 * i + 1], 0)));
        /// <summary>
        /// Repeats the first corner as the fifth point so the polyline closes; with x0 &lt; x1 and
        /// y0 &lt; y1 it runs counter-clockwise, and Rect(0, 0, 10, 10) encloses 100.
        /// </summary>
        static PolylineCurve Rect(double x0, double y0, double x1, double y1) => Poly(x0, y0, x1, y0, x1, y1, x0, y1, x0, y0);
        /// <summary>
        /// Used only on curves the tests expect to be closed and planar.
        /// </summary>
        static double Area(Curve c) => AreaMassProperties.Compute(c).Area;
        static Point3d P(double x, double y, double z = 0) => new Point3d(x, y, z);

        /// <summary>
        /// Compares by distance rather than exact equality, so points from intersections and
        /// centroids pass within 1e-6, and a failure prints both points.
        /// </summary>
        static void Near(Point3d expected, Point3d actual, double tol = 1e-6) =>
            Assert.True(expected.DistanceTo(actual) <= tol, $"expected {expected}, got {actual}");

        /// <summary>A fresh Rhino document at the given tolerance, and a Grasshopper document.</summary>
        static GH_Document NewDoc(double tolerance = 0.01)
        {
            // RhinoDoc.ActiveDoc is static and shared by every component, which is why Harness
            // turns off parallel test runs; the tolerance set here is the one the shortest-path
            // snapping follows below.
            RhinoDoc.ActiveDoc = new RhinoDoc { ModelAbsoluteTolerance = tolerance };
            return new GH_Document();
        }

        /// <summary>Two crossing roads, widths 6 and 8: strips 40x6 and 8x40, a plus of area 512.</summary>
        static Road_Offset CrossingRoads(GH_Document doc)
        {
            // The horizontal road from (-20, 0) to (20, 0) at width 6 gives a 40x6 strip of 240,
            // and the vertical one at width 8 an 8x40 strip of 320; they overlap in 8x6 = 48, so
            // the union is 240 + 320 - 48 = 512.
            var offset = doc.Add<Road_Offset>();
            offset.Set("Crv", Poly(-20, 0, 20, 0), Poly(0, -20, 0, 20));
            // Widths pair with curves by position in branch {0}: 6 for the horizontal curve, 8 for
            // the vertical one.
            offset.Set("Wd", 6.0, 8.0);
            return offset;
        }

        [Fact]
        public void Centroid_GivesAreaAndInnerPointOfEachClosedCurve()
        {
            var doc = NewDoc();
            var centroid = doc.Add<Centroid>();
            // The middle curve is an open segment, so only the two rectangles give results: 10x10
            // = 100 centred at (5, 5) and 20x4 = 80 centred at (30, 2).
            centroid.Set("C", Rect(0, 0, 10, 10), Poly(0, 20, 10, 20), Rect(20, 0, 40, 4));
            // NewSolution(false) solves only expired objects; newly added components are expired,
            // so each runs once here.
            doc.NewSolution(false);

            Assert.Equal(new[] { 100.0, 80.0 }, centroid.Items<double>("A"));
            var points = centroid.Items<Point3d>("Ct");
            // Two points, not three, shows the open curve is dropped from both outputs rather than
            // given a placeholder.
            Assert.Equal(2, points.Count);
            Near(P(5, 5), points[0]);
            Near(P(30, 2), points[1]);
        }

        [Fact]
        public void Centroid_PointLiesInside_WhereTheAreaCentroidFallsOutside()
        {
            // A U whose area centroid (6, 5.43) lies in its notch.
            var u = Poly(0, 0, 12, 0, 12, 12, 8, 12, 8, 4, 4, 4, 4, 12, 0, 12, 0, 0);
            var doc = NewDoc();
            var centroid = doc.Add<Centroid>();
            centroid.Set("C", u);
            doc.NewSolution(false);

            // The 12x12 square minus the 4x8 notch is 144 - 32 = 112; the area centroid's y is
            // (144 * 6 - 32 * 8) / 112 = 608 / 112, about 5.43, between the notch's y = 4 and y =
            // 12.
            Assert.Equal(112, centroid.Items<double>("A").Single(), 6);
            // Checks containment, not a coordinate, so any inner point passes; Contains tests in
            // the world XY plane with a 0.01 tolerance.
            Assert.Equal(PointContainment.Inside, u.Contains(centroid.Items<Point3d>("Ct").Single(), Plane.WorldXY, 0.01));
        }

        [Fact]
        public void ConvexHull_OfCrossingLines_IsTheirDiamond()
        {
            var doc = NewDoc();
            var hull = doc.Add<Convex_Hull>();
            // The inner line adds nothing; (-2.5,-2.5) lies on a hull edge and is dropped.
            hull.Set("C", Poly(-5, 0, 5, 0), Poly(0, -5, 0, 5), Poly(-2.5, -2.5, 1, 1));
            // A second hull whose only input is a null item, solved in the same document so its
            // error can be checked.
            var none = doc.Add<Convex_Hull>();
            none.Set("C", new object[] { null });
            doc.NewSolution(false);

            Assert.Equal(new[] { "No valid curves found." }, none.Errors());

            var points = hull.Items<Point3d>("Pts");
            // The vertices start at the leftmost tip and run counter-clockwise through the bottom,
            // right and top tips, with the first point repeated to close the loop.
            Assert.Equal(new[] { P(-5, 0), P(0, -5), P(5, 0), P(0, 5), P(-5, 0) }, points);
            var polyline = hull.Items<Curve>("Hull").Single();
            Assert.True(polyline.IsClosed);
            // Each diamond edge joins tips 5 apart in x and 5 in y, so it is sqrt(50) long, four
            // times over; the area is half the product of the two 10-long diagonals, 50.
            Assert.Equal(4 * Math.Sqrt(50), polyline.GetLength(), 6);
            Assert.Equal(50, hull.Items<double>("A").Single(), 6);
        }

        [Fact]
        public void ServiceCatchment_SumsTheNetworkWithinTheRadius()
        {
            var doc = NewDoc();
            var catchment = doc.Add<Service_Catchment>();
            // Radius 3 around (0, 0) covers -3..3 of both crossing lines, 6 + 6 = 12. Around (9,
            // 0) it covers x = 6..10 of the horizontal line, which ends at 10 inside the circle,
            // giving 4. The curve at y = 20 is out of reach of both points.
            catchment.Set("P", P(0, 0), P(9, 0));
            catchment.Set("C", Poly(-10, 0, 10, 0), Poly(0, -10, 0, 10), Poly(20, 20, 30, 20));
            catchment.Set("R", 3.0);
            doc.NewSolution(false);

            // Each piece stops within one 0.01 step inside the circle, and at the curve's end.
            var lengths = catchment.Items<double>("L");
            // Four piece ends fall on the circle, each up to 0.01 short, so the floor is 12 - 4 *
            // 0.01 = 11.96; the second point has one such end, giving 4 - 0.01 = 3.99.
            Assert.InRange(lengths[0], 11.96, 12.0 + 1e-9);
            Assert.InRange(lengths[1], 3.99, 4.0 + 1e-9);
            // Pieces come in one branch per input point, in point order.
            var pieces = catchment.Out("B").VolatileData;
            Assert.Equal(2, pieces.get_Branch(new GH_Path(0)).Count);
            // Items are wrapped in goo; ScriptVariable unwraps the curve of the second point's
            // only piece.
            var end = (Curve)((Grasshopper.Kernel.Types.IGH_Goo)pieces.get_Branch(new GH_Path(1))[0]).ScriptVariable();
            Near(P(10, 0), end.PointAtEnd);
            // The start lies where the circle crosses the line at x = 9 - 3 = 6, moved inward by
            // at most one 0.01 step.
            Assert.InRange(end.PointAtStart.X, 6.0, 6.0101);
        }

        /// <summary>
        /// The start (-1, -1) lies off every network curve; the tests below still expect each path
        /// to begin at (0, 0) and its length to leave out that gap, while the end (20, 10) is a
        /// network point.
        /// </summary>
        static Shortest_Path PathOver(GH_Document doc, params object[] curves)
        {
            var path = doc.Add<Shortest_Path>();
            path.Set("S", P(-1, -1));
            path.Set("E", P(20, 10));
            path.Set("C", curves);
            return path;
        }

        // The diagonal route needs (10,10.005) snapped to the node (10,10); its last edge is 10.00000125 long.
        [Theory]
        [InlineData(0.01, 10.00000125 + 14.142135623730951, 3)]
        [InlineData(0.001, 30, 4)]
        public void ShortestPath_SnapsEndsAtTheDocumentTolerance(double tolerance, double length, int vertices)
        {
            var doc = NewDoc(tolerance);
            // At 0.01 the 0.005 gap closes, so the diagonal (0,0) to (10,10), 14.142..., then on
            // to (20,10), 10.00000125, beats the 30 of the other routes with three vertices. At
            // 0.001 the gap stays open, the diagonal and the L both dead-end at (10, 10), and only
            // 10 + 10 + 10 along the x-axis and up remains, with four vertices.
            var path = PathOver(doc, Poly(0, 0, 10, 0), Poly(10, 0, 20, 0), Poly(20, 0, 20, 10), Poly(0, 0, 10, 10),
                Poly(10, 10.005, 20, 10), Poly(0, 0, 0, 10, 10, 10));
            doc.NewSolution(false);

            Assert.Equal(length, path.Items<double>("L").Single(), 6);
            var polyline = (PolylineCurve)path.Items<Curve>("C").Single();
            // The vertices are the route's nodes including both ends, so (0,0), (10,0), (20,0),
            // (20,10) make four.
            Assert.Equal(vertices, polyline.PointCount);
            Assert.Equal(P(0, 0), polyline.Point(0));
            Assert.Equal(P(20, 10), polyline.Point(vertices - 1));
        }

        // An item input runs once per item: two starts, the one end repeating.
        [Fact]
        public void ShortestPath_FromTwoStarts_GivesTwoPaths()
        {
            var doc = NewDoc();
            var path = PathOver(doc, Poly(0, 0, 10, 0), Poly(10, 0, 20, 0), Poly(20, 0, 20, 10));
            path.Set("S", P(0, 0), P(10, 0));
            doc.NewSolution(false);

            // From (0, 0) the route is 10 + 10 + 10 = 30; from (10, 0) it skips the first segment,
            // giving 20.
            Assert.Equal(new[] { 30.0, 20 }, path.Items<double>("L"));
            Assert.Equal(2, path.Items<Curve>("C").Count);
        }

        // The length runs along the curves: the bent edge adds its two legs, not its chord.
        [Fact]
        public void ShortestPath_LengthFollowsTheCurves()
        {
            var doc = NewDoc();
            var path = PathOver(doc, Poly(0, 0, 0, 10, 10, 10), Poly(10, 10, 20, 10));
            doc.NewSolution(false);

            // The L through (0,10) measures 10 + 10 = 20 rather than its sqrt(200), about 14.14,
            // chord, plus 10 on to (20,10): 30.
            Assert.Equal(30, path.Items<double>("L").Single(), 6);
        }

        [Fact]
        public void ShortestPath_SkipsNullCurves_AndReportsNoRouteOrNoCurves()
        {
            var doc = NewDoc();
            // A null curve ahead of a real one; the solve goes on with the remaining diagonal.
            var path = PathOver(doc, null, Poly(0, 0, 20, 10));
            // Two curves with no shared point: the start reaches only the first, the end only the
            // second.
            var apart = PathOver(doc, Poly(0, 0, 5, 0), Poly(20, 10, 30, 10));
            var none = PathOver(doc, new object[] { null });
            doc.NewSolution(false);

            Assert.Equal(new[] { "1 null item(s) in Network Curves were skipped." }, path.Warnings());
            // The one remaining curve, from (0,0) to (20,10), is sqrt(20^2 + 10^2) = sqrt(500)
            // long.
            Assert.Equal(Math.Sqrt(500), path.Items<double>("L").Single(), 6);
            Assert.Equal(new[] { "No path found between start and end points." }, apart.Warnings());
            // With no route, "C" has no items at all rather than a null item.
            Assert.Empty(apart.Items("C"));
            // When every curve is null the message is an error, unlike the warning above when some
            // curves remain.
            Assert.Equal(new[] { "No valid curves found in Network Curves." }, none.Errors());
        }

        [Fact]
        public void RoadOffset_MakesEachRoadsStripAndTheirUnion()
        {
            var doc = NewDoc();
            var offset = CrossingRoads(doc);
            doc.NewSolution(false);

            var strips = offset.Items<Curve>("O");
            // Each road gives its own closed strip, in curve order.
            Assert.All(strips, s => Assert.True(s.IsClosed));
            Assert.Equal(new[] { 240.0, 320.0 }, strips.Select(s => Math.Round(Area(s), 6)));
            // Strip [1] is the vertical road: width 8 puts its sides 4 either side of x = 0, and
            // its ends stop at the curve ends y = -20 and 20 with no extension.
            Near(P(-4, -20), strips[1].GetBoundingBox(true).Min);
            Near(P(4, 20), strips[1].GetBoundingBox(true).Max);
            var union = offset.Items<Curve>("U").Single();
            Assert.Equal(512, Area(union), 6);
            // The plus outline has three edges per arm, 4 * 3 = 12, so no edge is left split at a
            // crossing point.
            Assert.Equal(12, union.DuplicateSegments().Length);
            // Wd repeats the width used for each strip, which the chamfer and fillet components
            // take in below.
            Assert.Equal(new[] { 6.0, 8.0 }, offset.Items<double>("Wd"));
        }

        [Fact]
        public void RoadOffset_ReusesWidthsCyclically()
        {
            var doc = NewDoc();
            var offset = doc.Add<Road_Offset>();
            offset.Set("Crv", Poly(0, 0, 10, 0), Poly(0, 20, 10, 20), Poly(0, 40, 10, 40));
            // Two widths for three curves, so the third curve takes the first width again.
            offset.Set("Wd", 2.0, 4.0);
            doc.NewSolution(false);

            Assert.Equal(new[] { 2.0, 4.0, 2.0 }, offset.Items<double>("Wd"));
            // Each curve is 10 long, so each area is 10 times its width.
            Assert.Equal(new[] { 20.0, 40.0, 20.0 }, offset.Items<Curve>("O").Select(s => Math.Round(Area(s), 6)));
            // The strips lie 20 apart and never touch, so the union keeps three separate outlines.
            Assert.Equal(3, offset.Items("U").Count);
        }

        [Fact]
        public void RoadOffset_SkipsABranchWithoutWidths_AndACurveWithAFailedOffset()
        {
            var doc = NewDoc();
            var offset = doc.Add<Road_Offset>();
            // Branch {1} of Crv has no matching Wd branch.
            offset.SetTree("Crv", (new GH_Path(0), new object[] { Poly(0, 0, 10, 0) }), (new GH_Path(1), new object[] { Poly(0, 20, 10, 20) }));
            offset.SetTree("Wd", (new GH_Path(0), new object[] { 2.0 }));
            // A U-turn 4 across and 10 wide has no inner offset: it gives no strip and no width.
            var uTurn = doc.Add<Road_Offset>();
            // Widths pair by position: 10 goes to the open U and 2 to the straight road from (20,
            // 0) to (40, 0).
            uTurn.Set("Crv", Poly(0, 0, 4, 0, 4, 4, 0, 4), Poly(20, 0, 40, 0));
            uTurn.Set("Wd", 10.0, 2.0);
            doc.NewSolution(false);

            // Only branch {0} gives a strip, 10 x 2 = 20, and the skipped branch raises exactly
            // one warning.
            Assert.Equal(new[] { 20.0 }, offset.Items<Curve>("O").Select(s => Math.Round(Area(s), 6)));
            Assert.Single(offset.Warnings());
            // The straight road still gets its strip, 20 x 2 = 40, and Wd lists only the widths of
            // strips made, so 10 is absent.
            Assert.Equal(new[] { 40.0 }, uTurn.Items<Curve>("O").Select(s => Math.Round(Area(s), 6)));
            Assert.Equal(new[] { 2.0 }, uTurn.Items<double>("Wd"));
        }

        [Fact]
        public void RoadChamferAndFillet_FedByRoadOffset_GiveClosedOutlines()
        {
            var doc = NewDoc();
            var offset = CrossingRoads(doc);
            var chamfer = doc.Add<Road_Chamfer>();
            var fillet = doc.Add<Road_Fillet>();
            // Both components take the same three outputs of the road offset, plus R = 0.5.
            foreach (var c in new GH_Component[] { chamfer, fillet })
            {
                c.Wire("U", offset, "U");
                c.Wire("O", offset, "O");
                c.Wire("Wd", offset, "Wd");
                c.Set("R", 0.5);
            }
            doc.NewSolution(false);

            // The strips cross at (+-4, +-3); circles of radius max(6, 8) * 0.5 = 4 cut each
            // concave corner of the plus 4 along both of its legs.
            var circles = chamfer.Items<Curve>("C");
            Assert.Equal(4, circles.Count);
            Assert.All(circles, c => Assert.Equal(4, ((ArcCurve)c).Arc.Radius, 9));
            // Sorted by x then y, since the order of the corners in the output is not asserted.
            Assert.Equal(new[] { P(-4, -3), P(-4, 3), P(4, -3), P(4, 3) },
                circles.Select(c => ((ArcCurve)c).Arc.Plane.Origin).OrderBy(p => p.X).ThenBy(p => p.Y));
            var chords = chamfer.Items<Curve>("J");
            Assert.Equal(4, chords.Count);
            Assert.All(chords, c => Assert.Equal(4 * Math.Sqrt(2), c.GetLength(), 6));
            // For the corner at (4, 3) the cut runs 4 along the horizontal arm's edge to (8, 3)
            // and 4 up the vertical arm's edge to (4, 7), a chord of sqrt(16 + 16) = 4 * sqrt(2).
            Assert.Contains(chords, c => new[] { c.PointAtStart, c.PointAtEnd }.OrderBy(p => p.X).SequenceEqual(new[] { P(4, 7), P(8, 3) }));
            var chamfered = chamfer.Items<Curve>("R").Single();
            Assert.True(chamfered.IsClosed);
            // Each chord adds a right triangle with 4-long legs, area 8, so four corners give 512
            // + 32 = 544.
            Assert.Equal(512 + 4 * 8, Area(chamfered), 6);

            // The fillet arcs join the same points as the chords, bulging towards the corners.
            var arcs = fillet.Items<Curve>("J");
            Assert.All(arcs, a => Assert.IsType<ArcCurve>(a));
            // Endpoints are sorted within each curve and the strings sorted across curves, so the
            // arc and chord sets compare regardless of direction or order.
            Func<Curve, string> ends = c => string.Join(" ", new[] { c.PointAtStart, c.PointAtEnd }.OrderBy(p => p.X).ThenBy(p => p.Y));
            Assert.Equal(chords.Select(ends).OrderBy(s => s), arcs.Select(ends).OrderBy(s => s));
            // An arc between the same points is longer than its chord and no longer than the 8 of
            // the two legs it replaces.
            Assert.All(arcs, a => Assert.InRange(a.GetLength(), 4 * Math.Sqrt(2) + 0.1, 8));
            var filleted = fillet.Items<Curve>("R").Single();
            Assert.True(filleted.IsClosed);
            // The arcs fill less of each corner than the chord triangles do, so the area stays
            // below 544 but above the bare plus.
            Assert.InRange(Area(filleted), 512 + 4, 544 - 1);
        }

        [Fact]
        public void ExtractParcel_FedIntoCalculateParcel_GivesItsRatios()
        {
            var doc = NewDoc();
            var extract = doc.Add<Extract_Parcel>();
            // The plus is the largest closed road; the small square is another road; the open line is dropped.
            var plus = Poly(-20, -3, -20, 3, -4, 3, -4, 20, 4, 20, 4, 3, 20, 3, 20, -3, 4, -3, 4, -20, -4, -20, -4, -3, -20, -3);
            extract.Set("Rd", Rect(30, 30, 32, 32), Poly(0, 0, 5, 5), plus);
            // A 30x30 site centred on the origin, which the plus cuts into four corner pieces.
            extract.Set("S", Rect(-15, -15, 15, 15));
            var ratios = doc.Add<Calculate_Parcel>();
            ratios.Wire("P", extract, "P");
            // The building at (9.5, 9) has footprint 33 and 4 floors; the one at (-9.5, -9) has 66
            // and 2 floors.
            ratios.Set("ctBld", P(9.5, 9), P(-9.5, -9));
            ratios.Set("areaBld", 33.0, 66.0);
            ratios.Set("floorBld", 4.0, 2.0);
            var noRoad = doc.Add<Extract_Parcel>();
            // Only an open curve, so no closed road remains.
            noRoad.Set("Rd", Poly(0, 0, 5, 5));
            noRoad.Set("S", Rect(-15, -15, 15, 15));
            doc.NewSolution(false);

            Assert.Equal(new[] { "No closed planar road curves found in Roads." }, noRoad.Errors());

            // Four 11x12 corner parcels, labelled at their centres, then the other road.
            Assert.Equal(new[] { 132.0, 132, 132, 132, 4 }, extract.Items<double>("A").Select(a => Math.Round(a, 6)));
            var labels = extract.Items<Point3d>("Ct");
            // The centres are (4 + 15) / 2 = 9.5 and (3 + 15) / 2 = 9 from the axes; the four are
            // sorted because their order is not asserted.
            Assert.Equal(new[] { P(-9.5, -9), P(-9.5, 9), P(9.5, -9), P(9.5, 9) }, labels.Take(4).OrderBy(p => p.X).ThenBy(p => p.Y));
            // The square outside the site still comes fifth, labelled at its own centre.
            Assert.Equal(P(31, 31), labels[4]);
            Assert.Equal(5, extract.Items("P").Count);

            var bcr = ratios.Out("BCR").VolatileData;
            // Each parcel gets its own branch {0;i}, where i is its index in the input list.
            Assert.Equal(Enumerable.Range(0, 5).Select(i => new GH_Path(0, i).ToString()), bcr.Paths.Select(p => p.ToString()));
            // Maps each label to its item index, so a parcel's ratio is found whatever order the
            // corners came out in; this relies on the ratio outputs keeping the order of the
            // labels.
            var byLabel = labels.Select((p, i) => (p, i)).ToDictionary(x => x.p, x => x.i);
            double Ratio(string nick, Point3d label) => ratios.Items<double>(nick)[byLabel[label]];
            // BCR 33 / 132 = 0.25; FAR 33 * 4 / 132 = 1.0.
            Assert.Equal(0.25, Ratio("BCR", P(9.5, 9)));
            Assert.Equal(1.0, Ratio("FAR", P(9.5, 9)));
            // 66 / 132 = 0.5 and 66 * 2 / 132 = 1.0.
            Assert.Equal(0.5, Ratio("BCR", P(-9.5, -9)));
            Assert.Equal(1.0, Ratio("FAR", P(-9.5, -9)));
            // No building centroid lies in the lower right parcel, so its value is zero rather
            // than missing.
            Assert.Equal(0.0, Ratio("BCR", P(9.5, -9)));
        }

        [Fact]
        public void CalculateParcel_SumsBuildingsPerParcel()
        {
            var doc = NewDoc();
            var ratios = doc.Add<Calculate_Parcel>();
            ratios.SetTree("P", (new GH_Path(0), new object[] { Rect(0, 0, 10, 10), Rect(10, 0, 20, 10) }));
            // Two centroids fall in the left 10x10 parcel and one in the right.
            ratios.Set("ctBld", P(5, 5), P(2, 2), P(15, 5));
            ratios.Set("areaBld", 20.0, 10.0, 30.0);
            ratios.Set("floorBld", 3.0, 5.0, 2.0);
            doc.NewSolution(false);

            Assert.Equal(new[] { "{0;0}", "{0;1}" }, ratios.Out("Fp").VolatileData.Paths.Select(p => p.ToString()));
            // Left 20 + 10 = 30 and right 30, each over 100, give 0.3.
            Assert.Equal(new[] { 30.0, 30 }, ratios.Items<double>("Fp"));
            Assert.Equal(new[] { 0.3, 0.3 }, ratios.Items<double>("BCR"));
            // Left GFA 20 * 3 + 10 * 5 = 110, FAR 1.1; right 30 * 2 = 60, FAR 0.6; MaxF is the
            // highest floor count in each parcel, 5 and 2.
            Assert.Equal(new[] { 110.0, 60 }, ratios.Items<double>("GFA"));
            Assert.Equal(new[] { 1.1, 0.6 }, ratios.Items<double>("FAR"));
            Assert.Equal(new[] { 5.0, 2 }, ratios.Items<double>("MaxF"));
            Assert.Empty(ratios.Warnings());
        }

        [Fact]
        public void CalculateParcel_SkipsOpenCurves_CountsSharedEdges_ReportsUnplacedBuildings()
        {
            var doc = NewDoc();
            var ratios = doc.Add<Calculate_Parcel>();
            ratios.SetTree("P", (new GH_Path(0), new object[] { Rect(0, 0, 10, 10), Rect(10, 0, 20, 10) }),
                (new GH_Path(1), new object[] { Poly(0, 20, 10, 20, 10, 30) }));
            // (10, 5) lies on the edge the two parcels share; (50, 50) lies in neither.
            ratios.Set("ctBld", P(10, 5), P(50, 50));
            ratios.Set("areaBld", 10.0, 1.0);
            ratios.Set("floorBld", 2.0, 1.0);
            doc.NewSolution(false);

            // The open curve's branch {1} yields no paths at all.
            Assert.Equal(new[] { "{0;0}", "{0;1}" }, ratios.Out("GFA").VolatileData.Paths.Select(p => p.ToString()));
            // The edge building counts in both parcels: 10 * 2 = 20 each.
            Assert.Equal(new[] { 20.0, 20 }, ratios.Items<double>("GFA"));
            Assert.Equal(new[] {
                "1 parcel curve(s) were skipped because they are not closed/planar, or their area could not be computed.",
                "1 building centroid(s) did not fall inside any parcel and were excluded from all totals." }, ratios.Warnings());
        }

        /// <summary>
        /// Builds a Recursive_Split on one boundary, with fraction F and pass count N.
        /// </summary>
        static Recursive_Split Split(GH_Document doc, Curve boundary, double fraction, int passes)
        {
            var split = doc.Add<Recursive_Split>();
            split.Set("C", boundary);
            split.Set("F", fraction);
            split.Set("N", passes);
            return split;
        }

        [Fact]
        public void RecursiveSplit_OnePass_QuartersARectangle()
        {
            var doc = NewDoc();
            var split = Split(doc, Rect(0, 0, 20, 10), 0.5, 1);
            doc.NewSolution(false);

            // Sort lists the boundary's segments longest first: two 20 sides, then two 10 sides.
            Assert.Equal(new[] { 20.0, 20, 10, 10 }, split.Items<Curve>("Sort").Select(c => c.GetLength()));
            // Across the long sides at x = 10, along the top to a corner, across the short sides at y = 5.
            var splitters = split.Items<Curve>("S").Select(c => (c.PointAtStart, c.PointAtEnd)).ToList();
            // Start and end points are compared in order, so the direction of each splitter
            // matters.
            Assert.Equal(new[] { (P(10, 0), P(10, 10)), (P(10, 10), P(20, 10)), (P(20, 5), P(0, 5)) }, splitters);
            var regions = split.Items<Curve>("B");
            Assert.Equal(4, regions.Count);
            // 200 / 4 = 50 each.
            Assert.All(regions, r => Assert.Equal(50, Area(r), 6));
            // Rounding x before sorting keeps tiny float differences from reordering the columns.
            var centres = regions.Select(r => AreaMassProperties.Compute(r).Centroid).OrderBy(p => Math.Round(p.X, 6)).ThenBy(p => p.Y).ToList();
            foreach (var (expected, actual) in new[] { P(5, 2.5), P(5, 7.5), P(15, 2.5), P(15, 7.5) }.Zip(centres, (e, a) => (e, a))) Near(expected, actual);
        }

        [Fact]
        public void RecursiveSplit_LaterPasses_SplitEachRegionOnlyByItsOwnSplitters()
        {
            var doc = NewDoc();
            var split = Split(doc, Rect(0, 0, 20, 10), 0.5, 2);
            doc.NewSolution(false);

            var regions = split.Items<Curve>("B");
            // Each of the four quarters is quartered again: 16 regions of 200 / 16 = 12.5.
            Assert.Equal(16, regions.Count);
            Assert.All(regions, r => Assert.Equal(12.5, Area(r), 6));
            // Three splitters in the first pass, and three for each of the four quarters in the
            // second.
            Assert.Equal(3 + 4 * 3, split.Items("S").Count);
        }

        // The L's one splitter runs from (0,4) to the inner corner and on along the edge to (8,4).
        [Fact]
        public void RecursiveSplit_SplitsAnLShape_ByASplitterRunningOnAlongItsEdge()
        {
            var doc = NewDoc();
            var split = Split(doc, Poly(0, 0, 8, 0, 8, 4, 4, 4, 4, 8, 0, 8, 0, 0), 0.5, 1);
            doc.NewSolution(false);

            // 8x8 minus the 4x4 corner is 48; the splitter at y = 4 leaves the 4x4 upper arm, 16,
            // and the 8x4 base, 32.
            Assert.Equal(new[] { 16.0, 32 }, split.Items<Curve>("B").Select(r => Math.Round(Area(r), 6)).OrderBy(a => a));
        }

        [Theory]
        [InlineData(1.5, 1, "Fraction must be between 0.0 and 1.0", null)]
        [InlineData(0.5, 1, "Curve must have at least 2 segments", null)]
        [InlineData(0.5, -1, null, "Iterations limited to 0-10 for performance")]
        public void RecursiveSplit_RejectsBadFractionAndSingleSegment_ClampsPasses(double fraction, int passes, string error, string warning)
        {
            var doc = NewDoc();
            // A full circle is one segment, so it triggers the segment error; the other cases use
            // the 20x10 rectangle.
            Curve boundary = error == "Curve must have at least 2 segments" ? new ArcCurve(new Circle(P(0, 0), 5)) : (Curve)Rect(0, 0, 20, 10);
            var split = Split(doc, boundary, fraction, passes);
            doc.NewSolution(false);

            if (error != null)
            {
                // An error yields no regions at all.
                Assert.Equal(new[] { error }, split.Errors());
                Assert.Empty(split.Items("B"));
            }
            else
            {
                // Clamped to 0 passes: the boundary comes back whole.
                Assert.Equal(new[] { warning }, split.Warnings());
                // 20 x 10 = 200.
                Assert.Equal(200, Area(split.Items<Curve>("B").Single()), 6);
            }
        }

        /// <summary>
        /// Reduces each brep to its bottom z, top z and left x; z is rounded to 9 places to absorb
        /// float error from stacking floors.
        /// </summary>
        static List<(double z0, double z1, double x0)> Boxes(GH_Component c, string nick) =>
            c.Items<Brep>(nick).Select(b => b.GetBoundingBox(true)).Select(b => (Math.Round(b.Min.Z, 9), Math.Round(b.Max.Z, 9), b.Min.X)).ToList();

        [Fact]
        public void ExtrudeBuilding_StacksLandedFloors_ThenTowersAboveThem()
        {
            var doc = NewDoc();
            var build = doc.Add<Extrude_Building>();
            build.Set("C", Rect(0, 0, 10, 10), Rect(2, 2, 6, 6), Rect(20, 0, 24, 4));
            build.Set("T", "landed", "tower", "Tower");
            // Floors pair with curves by position; H = 3 is the one storey height for all.
            build.Set("F", 2, 3, 1);
            build.Set("H", 3.0);
            doc.NewSolution(false);

            // The 10x10 landed block has two storeys, 0 to 3 and 3 to 6, one brep each.
            Assert.Equal(new[] { (0.0, 3.0, 0.0), (3, 6, 0) }, Boxes(build, "Landed"));
            // The tower inside it starts on that roof at 6 and adds three storeys up to 15;
            // "Tower" with a capital still counts as a tower and, touching nothing, stands on the
            // ground at x = 20.
            Assert.Equal(new[] { (6.0, 9.0, 2.0), (9, 12, 2), (12, 15, 2), (0, 3, 20) }, Boxes(build, "Tower"));
            // All lists the landed breps first, then the towers.
            Assert.Equal(Boxes(build, "Landed").Concat(Boxes(build, "Tower")), Boxes(build, "All"));
        }

        [Fact]
        public void ExtrudeBuilding_TowerStandsOnTheTallestLandedItTouches_InAnyBranch()
        {
            var doc = NewDoc();
            var build = doc.Add<Extrude_Building>();
            build.SetTree("C", (new GH_Path(0), new object[] { Rect(0, 0, 10, 10), Rect(8, 2, 12, 6), Rect(20, 0, 24, 4) }),
                (new GH_Path(1), new object[] { Rect(10, 0, 20, 10), Rect(30, 0, 34, 4) }));
            // Type text is matched regardless of case, as the "LANDED" block's storeys in the
            // count below show.
            build.SetTree("T", (new GH_Path(0), new object[] { "LANDED", "tower", "tower" }), (new GH_Path(1), new object[] { "landed", "tower" }));
            // The third tower of branch 0 only touches landed B at a shared edge; the last has 0 floors.
            build.SetTree("F", (new GH_Path(0), new object[] { 2, 1, 1 }), (new GH_Path(1), new object[] { 4, 0 }));
            build.Set("H", 3.0);
            doc.NewSolution(false);

            // The first tower overlaps landed A (top 2 * 3 = 6) and landed B of branch {1} (top 4
            // * 3 = 12), so it stands on the taller at 12; the edge-touching tower also starts at
            // 12, and the 0-floor one makes no brep.
            Assert.Equal(new[] { (12.0, 15.0, 8.0), (12, 15, 20) }, Boxes(build, "Tower"));
            // 2 + 4 landed storeys.
            Assert.Equal(6, build.Items("Landed").Count);
        }

        [Fact]
        public void RoadSection_DrawsSectionPlanTicksAndLabelOutlines()
        {
            var doc = NewDoc();
            var section = doc.Add<Road_Section>();
            // No inputs are set, so every value comes from the defaults.
            doc.NewSolution(false);

            // Defaults: ped 1.5, curb 0.5, 2 x 3.5 headways, island 1, mirrored: 19 wide.
            var rects = section.Items<Curve>("Rects");
            // Nine parts across the section, and the same nine in plan.
            Assert.Equal(18, rects.Count);
            Assert.All(rects, r => Assert.True(r.IsClosed));
            // Section rectangles sit on y = 0 and the plan copies lower, so an exact comparison
            // with 0 splits the two sets.
            var sectionRects = rects.Where(r => r.GetBoundingBox(true).Min.Y == 0).Select(r => r.GetBoundingBox(true)).ToList();
            // Left edges add up the widths 1.5, 0.5, 3.5, 3.5, 1, 3.5, 3.5 and 0.5 in turn, and
            // the last part ends at 17.5 + 1.5 = 19.
            Assert.Equal(new[] { 0, 1.5, 2, 5.5, 9, 10, 13.5, 17, 17.5 }, sectionRects.Select(b => Math.Round(b.Min.X, 9)));
            Assert.Equal(19, sectionRects.Last().Max.X, 9);
            // The ped, curb and island parts are 0.2 tall, the four headways 0.14.
            Assert.Equal(new[] { 0.2, 0.2, 0.14, 0.14, 0.2, 0.14, 0.14, 0.2, 0.2 }, sectionRects.Select(b => Math.Round(b.Max.Y, 9)));
            var plan = rects.Select(r => r.GetBoundingBox(true)).Where(b => b.Min.Y != 0).ToList();
            // Every plan rectangle spans y from -8 to -2.
            Assert.All(plan, b => { Assert.Equal(-8, b.Min.Y, 9); Assert.Equal(-2, b.Max.Y, 9); });

            // 21 ticks and dimension lines; the rest are closed glyph outlines of the labels, centred
            // on their parts at y = -1 and y = -0.5; no symbols, as their art is blank.
            var geo = section.Items<GeometryBase>("Geo");
            // Lines are told apart by type: LineCurve for ticks and dimensions, anything else a
            // glyph outline.
            Assert.Equal(21, geo.OfType<LineCurve>().Count());
            var glyphs = geo.Where(g => !(g is LineCurve)).Cast<Curve>().ToList();
            Assert.NotEmpty(glyphs);
            Assert.All(glyphs, g => Assert.True(g.IsClosed));
            var box = new BoundingBox(glyphs.SelectMany(g => new[] { g.GetBoundingBox(true).Min, g.GetBoundingBox(true).Max }));
            // The bounds of all glyphs together, with ranges loose enough for font metrics.
            Assert.InRange(box.Min.Y, -1.2, -1.0);
            Assert.InRange(box.Max.Y, -0.5, -0.35);
            Assert.InRange(box.Min.X, 0, 0.75);
            Assert.InRange(box.Max.X, 18.25, 19);
        }
    }
}
