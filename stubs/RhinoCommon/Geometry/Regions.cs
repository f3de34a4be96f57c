// Stand-in for RhinoCommon (the host's SDK, not served by any registry): planar region work on
// curves, handed to NetTopologySuite in the coordinates of a plane (world XY for Plane.WorldXY).
using System;
using System.Collections.Generic;
using System.Linq;
using NetTopologySuite.Algorithm;
using NetTopologySuite.Geometries;
using NetTopologySuite.Operation.Buffer;
using NetTopologySuite.Operation.OverlayNG;
using NetTopologySuite.Operation.Polygonize;
using NetTopologySuite.Triangulate.Polygon;
using NtsGeometry = NetTopologySuite.Geometries.Geometry;

namespace Rhino.Geometry
{
    public enum PointContainment { Unset, Inside, Outside, Coincident }

    public enum RegionContainment { Disjoint, MutualIntersection, AInsideB, BInsideA }

    public enum CurveOffsetCornerStyle { Sharp, Round }

    /// <summary>The faces that a set of curves cuts a plane into.</summary>
    public class CurveBooleanRegions
    {
        readonly List<Curve[]> _regions;

        internal CurveBooleanRegions(List<Curve[]> regions) { _regions = regions; }

        public int RegionCount => _regions.Count;

        /// <summary>The closed boundary loops of region i: the outer one first, then its holes.</summary>
        public Curve[] RegionCurves(int regionIndex) => _regions[regionIndex].Select(c => c.DuplicateCurve()).ToArray();
    }

    public abstract partial class Curve
    {
        /// <summary>Inside, Outside, or Coincident (within tolerance of the curve), seen in the plane.</summary>
        public PointContainment Contains(Point3d testPoint, Plane plane, double tolerance)
        {
            if (!IsClosed) return PointContainment.Unset;
            var ring = Regions.Coords(this, plane);
            var c = Regions.Coord(testPoint, plane);
            double d = double.MaxValue;
            for (int i = 0; i + 1 < ring.Length; i++)
                d = Math.Min(d, DistanceComputer.PointToSegment(c, ring[i], ring[i + 1]));
            if (d <= tolerance) return PointContainment.Coincident;
            return PointLocation.LocateInRing(c, ring) == Location.Exterior ? PointContainment.Outside : PointContainment.Inside;
        }

        public static RegionContainment PlanarClosedCurveRelationship(Curve curveA, Curve curveB, Plane testPlane, double tolerance)
        {
            var a = Regions.Polygon(curveA, testPlane);
            var b = Regions.Polygon(curveB, testPlane);
            if (a.Boundary.Distance(b.Boundary) <= tolerance) return RegionContainment.MutualIntersection;
            if (b.Contains(a)) return RegionContainment.AInsideB;
            if (a.Contains(b)) return RegionContainment.BInsideA;
            return RegionContainment.Disjoint;
        }

        /// <summary>The outlines of the union of closed planar curves (outer loops, then holes).</summary>
        public static Curve[] CreateBooleanUnion(IEnumerable<Curve> curves, double tolerance)
        {
            var list = curves.Where(c => c != null && c.IsClosed).ToList();
            if (list.Count == 0 || !list[0].TryGetPlane(out var plane, tolerance)) return null;
            var union = OverlayNGRobust.Union(list.Select(c => (NtsGeometry)Regions.Polygon(c, plane)).ToList());
            return Regions.Outlines(union, plane, Regions.Smooth(list, plane));
        }

        /// <summary>The outlines of the region of curveA outside curveB.</summary>
        public static Curve[] CreateBooleanDifference(Curve curveA, Curve curveB, double tolerance)
        {
            if (curveA == null || curveB == null || !curveA.IsClosed || !curveB.IsClosed || !curveA.TryGetPlane(out var plane, tolerance)) return null;
            var diff = OverlayNGRobust.Overlay(Regions.Polygon(curveA, plane), Regions.Polygon(curveB, plane), NetTopologySuite.Operation.Overlay.SpatialFunction.Difference);
            return Regions.Outlines(diff, plane, Regions.Smooth(new[] { curveA, curveB }, plane));
        }

        /// <summary>
        /// Nodes the curves (ends within tolerance snap together) and polygonizes them: each bounded
        /// face is a region (combineRegions is not used: no faces are merged). Loose ends bound
        /// nothing and add nothing.
        /// </summary>
        public static CurveBooleanRegions CreateBooleanRegions(IEnumerable<Curve> curves, Plane plane, bool combineRegions, double tolerance)
        {
            var list = curves.Where(c => c != null && c.Pts.Length > 1).ToList();
            if (list.Count == 0) return null;
            // Keep the plane's direction, but at the height of the curves.
            plane.Origin += plane.ZAxis * plane.DistanceTo(list[0].PointAtStart);
            var lines = list.Select(c => (NtsGeometry)Regions.Factory.CreateLineString(Regions.Coords(c, plane))).ToList();
            var noded = OverlayNG.Overlay(Regions.Factory.BuildGeometry(lines), Regions.Factory.CreateLineString(), NetTopologySuite.Operation.Overlay.SpatialFunction.Union,
                new NetTopologySuite.Noding.Snap.SnappingNoder(tolerance));
            var polygonizer = new Polygonizer();
            polygonizer.Add(noded);
            var smooth = Regions.Smooth(list, plane);
            var regions = new List<Curve[]>();
            foreach (var g in polygonizer.GetPolygons())
            {
                var polygon = (Polygon)g;
                if (polygon.Area <= tolerance * tolerance) continue;
                var loops = new[] { polygon.Shell }.Concat(polygon.Holes).Select(r => Regions.FromCoords(r.Coordinates, plane, smooth)).ToArray();
                regions.Add(loops);
            }
            return new CurveBooleanRegions(regions);
        }

        /// <summary>
        /// Offsets the curve in the plane; a positive distance goes to the right of the curve's
        /// direction (the outside of a counter-clockwise loop); convex corners are rounded or sharp.
        /// </summary>
        public Curve[] Offset(Plane plane, double distance, double tolerance, CurveOffsetCornerStyle cornerStyle)
        {
            if (!IsValid) return null;
            if (distance == 0) return new[] { DuplicateCurve() };
            plane.Origin += plane.ZAxis * plane.DistanceTo(PointAtStart);
            var join = cornerStyle == CurveOffsetCornerStyle.Round ? JoinStyle.Round : JoinStyle.Mitre;
            if (IsClosed)
            {
                var polygon = Regions.Polygon(this, plane);
                bool ccw = Orientation.IsCCW(polygon.Shell.CoordinateSequence);
                var buffer = polygon.Buffer(ccw ? distance : -distance, new BufferParameters(16, EndCapStyle.Round, join, 5));
                var result = new List<Curve>();
                for (int i = 0; i < buffer.NumGeometries; i++)
                {
                    var shell = ((Polygon)buffer.GetGeometryN(i)).Shell.Coordinates;
                    if (Orientation.IsCCW(shell) != ccw) Array.Reverse(shell);
                    result.Add(Regions.FromCoords(shell, plane));
                }
                return result.Count > 0 ? result.ToArray() : null;
            }
            var line = Regions.Factory.CreateLineString(Regions.Coords(this, plane));
            var offset = OffsetCurve.GetCurve(line, -distance, 16, join, 5);
            var curves = new List<Curve>();
            for (int i = 0; i < offset.NumGeometries; i++)
            {
                var coords = offset.GetGeometryN(i).Coordinates;
                if (coords.Length > 1) curves.Add(Regions.FromCoords(coords, plane));
            }
            return curves.Count > 0 ? curves.ToArray() : null;
        }
    }

    /// <summary>Conversions between curves and NetTopologySuite geometry in a plane's coordinates.</summary>
    internal static class Regions
    {
        internal static readonly GeometryFactory Factory = new GeometryFactory();

        internal static Coordinate Coord(Point3d p, Plane plane) => new Coordinate((p - plane.Origin) * plane.XAxis, (p - plane.Origin) * plane.YAxis);

        internal static Coordinate[] Coords(Curve c, Plane plane)
        {
            var coords = c.Pts.Select(p => Coord(p, plane)).ToArray();
            if (c.IsClosed) coords[coords.Length - 1] = coords[0].Copy();
            return coords;
        }

        internal static Polygon Polygon(Curve c, Plane plane)
        {
            var shell = Factory.CreateLinearRing(Coords(c, plane));
            return Factory.CreatePolygon(shell);
        }

        /// <summary>The inner vertices of arcs (not segment ends) of the curves, with their neighbours, in plane coordinates.</summary>
        internal static Dictionary<Coordinate, (Coordinate, Coordinate)> Smooth(IEnumerable<Curve> curves, Plane plane)
        {
            var smooth = new Dictionary<Coordinate, (Coordinate, Coordinate)>();
            foreach (var c in curves)
                for (int i = 1; i + 1 < c.Pts.Length; i++)
                    if (!c.Nodes[i]) smooth[Coord(c.Pts[i], plane)] = (Coord(c.Pts[i - 1], plane), Coord(c.Pts[i + 1], plane));
            return smooth;
        }

        /// <summary>
        /// A curve through the coordinates; a vertex is a segment end unless it is an inner vertex of
        /// an input arc that kept both its neighbours.
        /// </summary>
        internal static Curve FromCoords(Coordinate[] coords, Plane plane, Dictionary<Coordinate, (Coordinate a, Coordinate b)> smooth = null)
        {
            bool Node(int i)
            {
                if (i == 0 || i == coords.Length - 1 || smooth == null || !smooth.TryGetValue(coords[i], out var n)) return true;
                var (p, q) = (coords[i - 1], coords[i + 1]);
                return !((p.Equals2D(n.a) && q.Equals2D(n.b)) || (p.Equals2D(n.b) && q.Equals2D(n.a)));
            }
            return new NurbsCurve(coords.Select(c => plane.PointAt(c.X, c.Y)).ToArray(), coords.Select((c, i) => Node(i)).ToArray());
        }

        /// <summary>The shells, then the holes, of every polygon in g.</summary>
        internal static Curve[] Outlines(NtsGeometry g, Plane plane, Dictionary<Coordinate, (Coordinate, Coordinate)> smooth)
        {
            var polygons = Enumerable.Range(0, g.NumGeometries).Select(g.GetGeometryN).OfType<Polygon>().Where(p => !p.IsEmpty).ToList();
            return polygons.Select(p => FromCoords(p.Shell.Coordinates, plane, smooth))
                .Concat(polygons.SelectMany(p => p.Holes.Select(h => FromCoords(h.Coordinates, plane, smooth)))).ToArray();
        }

        internal static double Area(Curve c, Plane plane) => Math.Abs(NetTopologySuite.Algorithm.Area.OfRingSigned(Coords(c, plane)));

        internal static (double, Point3d) AreaCentroid(Curve c, Plane plane)
        {
            var polygon = Polygon(c, plane);
            var centroid = polygon.Centroid.Coordinate;
            return (polygon.Area, plane.PointAt(centroid.X, centroid.Y));
        }

        /// <summary>
        /// Meshes the region of a planar face (outer loop, then holes): a convex quadrilateral
        /// without holes is one quad, any other region is triangulated.
        /// </summary>
        internal static Mesh Triangulate(Plane plane, List<Curve> loops)
        {
            var rings = loops.Select(l => Factory.CreateLinearRing(Coords(l, plane))).ToList();
            var polygon = Factory.CreatePolygon(rings[0], rings.Skip(1).ToArray());
            var mesh = new Mesh();
            var corners = rings[0].Coordinates;
            if (rings.Count == 1 && corners.Length == 5 && polygon.ConvexHull().Area >= polygon.Area * (1 - 1e-9))
            {
                for (int k = 0; k < 4; k++) mesh.Vertices.Add(plane.PointAt(corners[k].X, corners[k].Y));
                mesh.Faces.AddFace(0, 1, 2, 3);
                return mesh;
            }
            var triangles = ConstrainedDelaunayTriangulator.Triangulate(polygon);
            for (int i = 0; i < triangles.NumGeometries; i++)
            {
                var tc = triangles.GetGeometryN(i).Coordinates;
                int v = mesh.Vertices.Count;
                for (int k = 0; k < 3; k++) mesh.Vertices.Add(plane.PointAt(tc[k].X, tc[k].Y));
                mesh.Faces.AddFace(v, v + 1, v + 2);
            }
            return mesh;
        }
    }
}
