// Stand-in for RhinoCommon (the host's SDK, not served by any registry): surfaces and breps.
// Three kinds of brep are made here: a planar region (outer loop and holes), a prism (a profile
// extruded along a vector, capped when the profile is closed) and a ruled strip between two curves.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Rhino.Geometry
{
    public abstract class Surface : GeometryBase
    {
        /// <summary>The parameter range in direction 0 (u) or 1 (v).</summary>
        public abstract Interval Domain(int direction);
        public abstract Point3d PointAt(double u, double v);
        public abstract Brep ToBrep();
    }

    /// <summary>A profile curve swept along a straight vector.</summary>
    public class Extrusion : Surface
    {
        internal Curve Profile;
        internal Vector3d Path;
        internal bool Capped;

        internal Extrusion(Curve profile, Vector3d path, bool capped) { Profile = profile; Path = path; Capped = capped; }

        /// <summary>Extrudes a planar curve along its plane's normal (pointing up where it can); capped only when the curve is closed.</summary>
        public static Extrusion Create(Curve planarCurve, double height, bool cap)
        {
            if (planarCurve == null || !planarCurve.IsValid || height == 0 || !planarCurve.TryGetPlane(out var plane, 1e-6)) return null;
            return new Extrusion(planarCurve.DuplicateCurve(), plane.ZAxis * height, cap && planarCurve.IsClosed);
        }

        public override Interval Domain(int direction) => direction == 0 ? Profile.Domain : new Interval(0, Path.Length);
        public override Point3d PointAt(double u, double v) => Profile.PointAt(u) + Path * (v / Path.Length);

        public override Brep ToBrep() => Brep.Prism(Profile, Path, Capped);

        public override bool Transform(Transform xform)
        {
            Path = xform * Path;
            return Profile.Transform(xform);
        }

        public override BoundingBox GetBoundingBox(bool accurate)
        {
            var box = Profile.GetBoundingBox(accurate);
            box.Union(new BoundingBox(box.Min + Path, box.Max + Path));
            return box;
        }

        public override GeometryBase Duplicate() => new Extrusion(Profile.DuplicateCurve(), Path, Capped);
    }

    /// <summary>Here only the ruled surface between two curves, matched by normalized length.</summary>
    public class NurbsSurface : Surface
    {
        internal Curve A, B;

        NurbsSurface(Curve a, Curve b) { A = a; B = b; }

        public static NurbsSurface CreateRuledSurface(Curve curveA, Curve curveB)
        {
            if (curveA == null || curveB == null || !curveA.IsValid || !curveB.IsValid) return null;
            return new NurbsSurface(curveA.DuplicateCurve(), curveB.DuplicateCurve());
        }

        public override Interval Domain(int direction) => new Interval(0, 1);
        public override Point3d PointAt(double u, double v)
        {
            var a = A.PointAtNormalizedLength(u);
            return a + (B.PointAtNormalizedLength(u) - a) * v;
        }

        public override Brep ToBrep()
        {
            var brep = new Brep();
            var edges = new List<Curve> { A.DuplicateCurve(), new LineCurve(A.PointAtEnd, B.PointAtEnd), B.DuplicateCurve(), new LineCurve(B.PointAtStart, A.PointAtStart) };
            // Between two closed curves the strip closes on itself: one seam, used twice.
            bool closed = A.IsClosed && B.IsClosed;
            if (closed) edges.RemoveAt(3);
            brep.AddFace(new BrepFace(brep, (NurbsSurface)Duplicate()), edges, e => !closed || e != edges[1]);
            return brep;
        }

        public override bool Transform(Transform xform) => A.Transform(xform) && B.Transform(xform);
        public override BoundingBox GetBoundingBox(bool accurate)
        {
            var box = A.GetBoundingBox(accurate);
            box.Union(B.GetBoundingBox(accurate));
            return box;
        }
        public override GeometryBase Duplicate() => new NurbsSurface(A.DuplicateCurve(), B.DuplicateCurve());
    }

    public class Brep : GeometryBase
    {
        readonly List<BrepFace> _faces = new List<BrepFace>();
        readonly List<BrepEdge> _edges = new List<BrepEdge>();
        /// <summary>For a capped prism: its profile and extrusion vector (used for inside tests).</summary>
        internal Curve SolidProfile;
        internal Vector3d SolidPath;

        public BrepFaceList Faces => new BrepFaceList(_faces);
        public BrepEdgeList Edges => new BrepEdgeList(_edges);
        public override bool IsValid => _faces.Count > 0;

        /// <summary>Adds a face and its edges (naked: used by this face only).</summary>
        internal void AddFace(BrepFace face, IEnumerable<Curve> edges, Func<Curve, bool> naked = null)
        {
            face.Index = _faces.Count;
            _faces.Add(face);
            foreach (var e in edges) _edges.Add(new BrepEdge(e, naked == null || naked(e)));
        }

        /// <summary>Planar regions from closed planar curves: a curve inside an odd number of others is a hole of the innermost one.</summary>
        public static Brep[] CreatePlanarBreps(IEnumerable<Curve> inputLoops, double tolerance)
        {
            var loops = new List<(Curve c, Plane p)>();
            foreach (var c in inputLoops)
                if (c != null && c.IsClosed && c.TryGetPlane(out var p, tolerance)) loops.Add((c, p));
            if (loops.Count == 0) return null;

            bool Inside(int i, int j) // loop i lies inside loop j
            {
                var (ci, pi) = loops[i];
                var (cj, pj) = loops[j];
                if (i == j || Math.Abs(pi.ZAxis * pj.ZAxis) < 1 - 1e-6 || Math.Abs(pj.DistanceTo(ci.PointAtStart)) > tolerance) return false;
                return Regions.Area(ci, pj) < Regions.Area(cj, pj) && cj.Contains(ci.PointAtStart, pj, tolerance) == PointContainment.Inside;
            }
            var parents = Enumerable.Range(0, loops.Count).Select(i => Enumerable.Range(0, loops.Count).Where(j => Inside(i, j)).ToList()).ToList();
            var result = new List<Brep>();
            for (int i = 0; i < loops.Count; i++)
            {
                if (parents[i].Count % 2 == 1) continue;
                var holes = Enumerable.Range(0, loops.Count)
                    .Where(h => parents[h].Count == parents[i].Count + 1 && parents[h].Contains(i)).Select(h => loops[h].c);
                result.Add(Planar(loops[i].p, new[] { loops[i].c }.Concat(holes)));
            }
            return result.ToArray();
        }

        /// <summary>One planar face bounded by the given loops (the first is the outer one).</summary>
        internal static Brep Planar(Plane plane, IEnumerable<Curve> loops)
        {
            var brep = new Brep();
            var list = loops.Select(l => l.DuplicateCurve()).ToList();
            brep.AddFace(new BrepFace(brep, plane, list), list.SelectMany(l => l.DuplicateSegments()));
            return brep;
        }

        internal static Brep Prism(Curve profile, Vector3d path, bool capped)
        {
            var brep = new Brep();
            var top = profile.DuplicateCurve();
            top.Translate(path);
            var side = new Extrusion(profile, path, false);
            var rails = new List<Curve>();
            var nakedRails = new HashSet<Curve>();
            for (int i = 0; i < profile.Pts.Length; i++)
                if (profile.Nodes[i] && !(profile.IsClosed && i == profile.Pts.Length - 1))
                {
                    rails.Add(new LineCurve(profile.Pts[i], profile.Pts[i] + path));
                    if (!profile.IsClosed && (i == 0 || i == profile.Pts.Length - 1)) nakedRails.Add(rails[rails.Count - 1]);
                }
            // The caps share the bottom and top edges; the side spans share the inner rails.
            brep.AddFace(new BrepFace(brep, side), profile.DuplicateSegments().Concat(top.DuplicateSegments()).Concat(rails),
                e => rails.Contains(e) ? nakedRails.Contains(e) : !capped);
            if (capped && profile.TryGetPlane(out var plane, 1e-6))
            {
                brep._faces.Add(new BrepFace(brep, plane, new List<Curve> { profile.DuplicateCurve() }) { Index = 1 });
                var topPlane = plane;
                topPlane.Origin += path;
                brep._faces.Add(new BrepFace(brep, topPlane, new List<Curve> { top }) { Index = 2 });
                brep.SolidProfile = profile.DuplicateCurve();
                brep.SolidPath = path;
            }
            return brep;
        }

        /// <summary>Every edge, or only the naked ones, as a curve.</summary>
        public Curve[] DuplicateEdgeCurves(bool nakedOnly) => _edges.Where(e => !nakedOnly || e.Naked).Select(e => e.DuplicateCurve()).ToArray();

        /// <summary>The edges; with density -1 no interior isocurves are added.</summary>
        public Curve[] GetWireframe(int density) => DuplicateEdgeCurves(false);

        /// <summary>For a capped prism: whether the point lies within it (strictly, or also on its boundary within tolerance).</summary>
        public bool IsPointInside(Point3d point, double tolerance, bool strictlyIn)
        {
            if (SolidProfile == null || !SolidProfile.TryGetPlane(out var plane, 1e-6)) return false;
            var dir = SolidPath;
            double h = dir.Length;
            dir.Unitize();
            double z = (point - plane.Origin) * dir;
            var foot = point - dir * z;
            bool inHeight = strictlyIn ? z > tolerance && z < h - tolerance : z >= -tolerance && z <= h + tolerance;
            if (!inHeight) return false;
            var c = SolidProfile.Contains(foot, plane, tolerance);
            return c == PointContainment.Inside || (!strictlyIn && c == PointContainment.Coincident);
        }

        public override bool Transform(Transform xform)
        {
            foreach (var f in _faces) f.TransformFace(xform);
            foreach (var e in _edges) e.Curve.Transform(xform);
            if (SolidProfile != null)
            {
                SolidProfile.Transform(xform);
                SolidPath = xform * SolidPath;
            }
            return true;
        }

        public override BoundingBox GetBoundingBox(bool accurate)
        {
            var box = BoundingBox.Empty;
            foreach (var e in _edges) box.Union(e.Curve.GetBoundingBox(accurate));
            return box;
        }

        public override GeometryBase Duplicate()
        {
            var copy = new Brep();
            foreach (var f in _faces) copy._faces.Add(f.CopyTo(copy));
            foreach (var e in _edges) copy._edges.Add(new BrepEdge(e.Curve.DuplicateCurve(), e.Naked));
            copy.SolidProfile = SolidProfile?.DuplicateCurve();
            copy.SolidPath = SolidPath;
            return copy;
        }

        public Brep DuplicateBrep() => (Brep)Duplicate();
    }

    /// <summary>A face: either a planar region bounded by loops, or a piece of an underlying surface.</summary>
    public class BrepFace : Surface
    {
        readonly Brep _brep;
        internal Plane Plane;
        /// <summary>Outer loop first, then holes; null for a non-planar face.</summary>
        internal List<Curve> Loops;
        internal Surface Underlying;

        internal BrepFace(Brep brep, Plane plane, List<Curve> loops) { _brep = brep; Plane = plane; Loops = loops; }
        internal BrepFace(Brep brep, Surface underlying) { _brep = brep; Underlying = underlying; }

        internal int Index;

        internal BrepFace CopyTo(Brep brep) => Loops != null
            ? new BrepFace(brep, Plane, Loops.Select(l => l.DuplicateCurve()).ToList()) { Index = Index }
            : new BrepFace(brep, (Surface)Underlying.Duplicate()) { Index = Index };

        internal void TransformFace(Transform xform)
        {
            if (Loops == null) { Underlying.Transform(xform); return; }
            Plane.Transform(xform);
            foreach (var l in Loops) l.Transform(xform);
        }

        /// <summary>For a planar face, the plane coordinates of its outer loop's box.</summary>
        public override Interval Domain(int direction)
        {
            if (Loops == null) return Underlying.Domain(direction);
            var pl = Plane;
            var values = Loops[0].Pts.Select(p => direction == 0 ? (p - pl.Origin) * pl.XAxis : (p - pl.Origin) * pl.YAxis).ToList();
            return new Interval(values.Min(), values.Max());
        }

        public override Point3d PointAt(double u, double v) => Loops == null ? Underlying.PointAt(u, v) : Plane.PointAt(u, v);

        public override Brep ToBrep() => Loops != null ? Brep.Planar(Plane, Loops) : Underlying.ToBrep();
        public override bool Transform(Transform xform) { TransformFace(xform); return true; }
        public override BoundingBox GetBoundingBox(bool accurate) => Loops != null ? Loops[0].GetBoundingBox(accurate) : Underlying.GetBoundingBox(accurate);
        public override GeometryBase Duplicate() => CopyTo(_brep);

        /// <summary>The face as triangles (planar regions) or quads (swept and ruled faces).</summary>
        internal Mesh Tessellate()
        {
            if (Loops != null) return Regions.Triangulate(Plane, Loops);
            var mesh = new Mesh();
            if (Underlying is Extrusion ex)
            {
                var pts = ex.Profile.Pts;
                foreach (var p in pts) { mesh.Vertices.Add(p); mesh.Vertices.Add(p + ex.Path); }
                for (int i = 0; i + 1 < pts.Length; i++) mesh.Faces.AddFace(2 * i, 2 * i + 2, 2 * i + 3, 2 * i + 1);
            }
            else if (Underlying is NurbsSurface rs)
            {
                // Sample both rails at all their vertices' normalized lengths.
                var ts = rs.A.S.Select(s => s / rs.A.GetLength()).Concat(rs.B.S.Select(s => s / rs.B.GetLength())).Distinct().OrderBy(t => t).ToList();
                foreach (var t in ts) { mesh.Vertices.Add(rs.PointAt(t, 0)); mesh.Vertices.Add(rs.PointAt(t, 1)); }
                for (int i = 0; i + 1 < ts.Count; i++) mesh.Faces.AddFace(2 * i, 2 * i + 2, 2 * i + 3, 2 * i + 1);
            }
            return mesh;
        }
    }

    public class BrepEdge
    {
        internal readonly Curve Curve;
        internal readonly bool Naked;

        internal BrepEdge(Curve curve, bool naked) { Curve = curve; Naked = naked; }

        public Curve DuplicateCurve() => Curve.DuplicateCurve();
    }

    /// <summary>A read-only, indexed list: the shape of the brep's faces, its edges and intersection results.</summary>
    public abstract class ReadOnlyItemList<T> : IEnumerable<T>
    {
        readonly List<T> _list;
        internal ReadOnlyItemList(List<T> list) { _list = list; }
        public int Count => _list.Count;
        public T this[int index] => _list[index];
        public IEnumerator<T> GetEnumerator() => _list.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class BrepFaceList : ReadOnlyItemList<BrepFace>
    {
        internal BrepFaceList(List<BrepFace> list) : base(list) { }
    }

    public class BrepEdgeList : ReadOnlyItemList<BrepEdge>
    {
        internal BrepEdgeList(List<BrepEdge> list) : base(list) { }
    }
}
