// Stand-in for RhinoCommon (the host's SDK, not served by any registry): geometry base and curves.
// A curve is held as a polyline of 3D points (arcs and circles sampled); its parameter t is the
// length from the start, so Domain = [0, length]. Nodes mark the vertices where one segment ends
// and the next begins (every vertex of a polyline, only the ends of an arc).
using System;
using System.Collections.Generic;
using System.Linq;

namespace Rhino.Geometry
{
    public abstract class GeometryBase
    {
        public abstract bool Transform(Transform xform);
        public bool Translate(Vector3d translationVector) => Transform(Geometry.Transform.Translation(translationVector));
        public abstract BoundingBox GetBoundingBox(bool accurate);
        public abstract GeometryBase Duplicate();
        public virtual bool IsValid => true;
    }

    public abstract partial class Curve : GeometryBase
    {
        internal Point3d[] Pts;
        internal bool[] Nodes;
        double[] _s;

        /// <param name="nodes">Segment ends per vertex; null means only the two ends.</param>
        internal Curve(IList<Point3d> points, bool[] nodes)
        {
            Pts = points.ToArray();
            Nodes = nodes ?? Enumerable.Range(0, Pts.Length).Select(i => i == 0 || i == Pts.Length - 1).ToArray();
        }

        internal static bool[] AllNodes(int n) => Enumerable.Repeat(true, n).ToArray();

        /// <summary>Cumulative length at each vertex.</summary>
        internal double[] S
        {
            get
            {
                if (_s != null) return _s;
                var s = new double[Pts.Length];
                for (int i = 1; i < Pts.Length; i++) s[i] = s[i - 1] + Pts[i - 1].DistanceTo(Pts[i]);
                return _s = s;
            }
        }

        public Interval Domain => new Interval(0, GetLength());
        public double GetLength() => Pts.Length == 0 ? 0 : S[S.Length - 1];
        public Point3d PointAtStart => Pts[0];
        public Point3d PointAtEnd => Pts[Pts.Length - 1];
        public bool IsClosed => Pts.Length > 2 && Pts[0].DistanceTo(Pts[Pts.Length - 1]) < 1e-9 && GetLength() > 0;
        public override bool IsValid => Pts.Length >= 2 && GetLength() > 0 && Pts.All(p => p.IsValid);

        public Point3d PointAt(double t)
        {
            var s = S;
            int n = Pts.Length;
            if (n == 1) return Pts[0];
            if (t <= 0) return Pts[0];
            if (t >= s[n - 1]) return Pts[n - 1];
            int i = Array.BinarySearch(s, t);
            if (i >= 0) return Pts[i];
            i = ~i; // s[i-1] < t < s[i]
            double f = (t - s[i - 1]) / (s[i] - s[i - 1]);
            return Pts[i - 1] + (Pts[i] - Pts[i - 1]) * f;
        }

        public Point3d PointAtLength(double length) => PointAt(length);
        public Point3d PointAtNormalizedLength(double length) => PointAt(length * GetLength());

        /// <summary>The parameters of count equal-length spans: count + 1 values with the ends, count - 1 without.</summary>
        public double[] DivideByCount(int segmentCount, bool includeEnds)
        {
            if (segmentCount < 1 || !IsValid) return null;
            double l = GetLength();
            int from = includeEnds ? 0 : 1, to = includeEnds ? segmentCount : segmentCount - 1;
            return Enumerable.Range(from, to - from + 1).Select(i => l * i / segmentCount).ToArray();
        }

        /// <summary>The parameter of the point on the curve nearest to testPoint.</summary>
        public bool ClosestPoint(Point3d testPoint, out double t)
        {
            t = 0;
            if (Pts.Length == 0) return false;
            double best = double.MaxValue;
            var s = S;
            for (int i = 0; i + 1 < Pts.Length; i++)
            {
                var seg = new Line(Pts[i], Pts[i + 1]);
                double u = seg.ClosestParameter(testPoint, true);
                double d = seg.PointAt(u).DistanceTo(testPoint);
                if (d < best) { best = d; t = s[i] + u * (s[i + 1] - s[i]); }
            }
            return true;
        }

        /// <summary>The points and nodes between parameters a &lt;= b (clamped to the domain).</summary>
        internal (List<Point3d> pts, List<bool> nodes) Span(double a, double b)
        {
            var s = S;
            double l = GetLength();
            a = Math.Max(0, Math.Min(l, a));
            b = Math.Max(a, Math.Min(l, b));
            var pts = new List<Point3d> { PointAt(a) };
            var nodes = new List<bool> { true };
            for (int i = 0; i < Pts.Length; i++)
            {
                if (s[i] <= a || s[i] >= b) continue;
                pts.Add(Pts[i]);
                nodes.Add(Nodes[i]);
            }
            pts.Add(PointAt(b));
            nodes.Add(true);
            return (pts, nodes);
        }

        /// <summary>The piece between t0 and t1; on a closed curve with t0 &gt; t1 the piece runs over the seam.</summary>
        public Curve Trim(double t0, double t1)
        {
            if (t0 > t1 && IsClosed) return Wrap(t0, t1);
            if (t0 > t1) (t0, t1) = (t1, t0);
            var (pts, nodes) = Span(t0, t1);
            return pts[0].DistanceTo(pts[pts.Count - 1]) > 0 || pts.Count > 2 ? Make(pts, nodes) : null;
        }

        /// <summary>The piece of a closed curve from t0 over the seam to t1 (the whole loop when they are equal).</summary>
        Curve Wrap(double t0, double t1)
        {
            var (p1, n1) = Span(t0, GetLength());
            var (p2, n2) = Span(0, t1);
            n1[n1.Count - 1] = Nodes[0] && Nodes[Nodes.Length - 1];
            p1.AddRange(p2.Skip(1));
            n1.AddRange(n2.Skip(1));
            return Make(p1, n1);
        }

        /// <summary>Cuts the curve at the given parameters; a closed curve gives one piece per cut, the last running over the seam.</summary>
        public Curve[] Split(IEnumerable<double> t)
        {
            double l = GetLength();
            var cuts = t.Where(x => x > 1e-9 && x < l - 1e-9).OrderBy(x => x).ToList();
            var unique = new List<double>();
            foreach (var c in cuts)
                if (unique.Count == 0 || c - unique[unique.Count - 1] > 1e-9) unique.Add(c);
            if (unique.Count == 0) return new Curve[0];
            var pieces = new List<Curve>();
            bool closed = IsClosed;
            var bounds = closed ? unique : new[] { 0.0 }.Concat(unique).Concat(new[] { l }).ToList();
            for (int i = 0; i + 1 < bounds.Count; i++) pieces.Add(Trim(bounds[i], bounds[i + 1]));
            if (closed) pieces.Add(Wrap(unique[unique.Count - 1], unique[0]));
            return pieces.Where(p => p != null).ToArray();
        }

        /// <summary>Each span between nodes: a straight span as a line, an arc as one piece.</summary>
        public Curve[] DuplicateSegments()
        {
            var result = new List<Curve>();
            int start = 0;
            for (int i = 1; i < Pts.Length; i++)
            {
                if (!Nodes[i] && i < Pts.Length - 1) continue;
                if (i - start == 1) result.Add(new LineCurve(Pts[start], Pts[i]));
                else result.Add(new NurbsCurve(Pts.Skip(start).Take(i - start + 1).ToArray(), null));
                start = i;
            }
            return result.ToArray();
        }

        public bool Reverse()
        {
            Array.Reverse(Pts);
            Array.Reverse(Nodes);
            _s = null;
            return true;
        }

        public override bool Transform(Transform xform)
        {
            for (int i = 0; i < Pts.Length; i++) Pts[i] = xform * Pts[i];
            _s = null;
            OnTransformed(xform);
            return true;
        }

        internal virtual void OnTransformed(Transform xform) { }

        public override BoundingBox GetBoundingBox(bool accurate) => new BoundingBox(Pts);

        public Curve DuplicateCurve() => (Curve)Duplicate();

        public NurbsCurve ToNurbsCurve() => new NurbsCurve(Pts, (bool[])Nodes.Clone());

        public bool IsPlanar() => TryGetPlane(out _, 1e-8);

        /// <summary>The plane of the curve (normal pointing up where it can); a straight curve lies in a plane through its line.</summary>
        public bool TryGetPlane(out Plane plane, double tolerance)
        {
            plane = Plane.WorldXY;
            if (Pts.Length == 0) return false;
            var o = Pts[0];
            // Newell's normal, then the widest cross product as a fallback for open curves.
            var n = new Vector3d();
            for (int i = 0; i < Pts.Length; i++)
            {
                var a = Pts[i] - o;
                var b = Pts[(i + 1) % Pts.Length] - o;
                n += Vector3d.CrossProduct(a, b);
            }
            if (n.Length < 1e-12)
            {
                var far = Pts.OrderByDescending(p => p.DistanceTo(o)).First();
                var d = far - o;
                foreach (var p in Pts)
                {
                    var c = Vector3d.CrossProduct(d, p - o);
                    if (c.Length > n.Length) n = c;
                }
                if (n.Length < 1e-12 * Math.Max(1, d.SquareLength))
                    n = Math.Abs(d.Z) < 0.999 * d.Length ? Vector3d.CrossProduct(Vector3d.CrossProduct(d, Vector3d.ZAxis), d) : Vector3d.CrossProduct(d, Vector3d.XAxis);
            }
            if (n.Z < 0 || (n.Z == 0 && (n.Y < 0 || (n.Y == 0 && n.X < 0)))) n = -n;
            plane = new Plane(o, n);
            var pl = plane;
            return Pts.All(p => Math.Abs(pl.DistanceTo(p)) <= tolerance);
        }

        public static Curve[] JoinCurves(IEnumerable<Curve> inputCurves) => JoinCurves(inputCurves, 1e-6);

        /// <summary>
        /// Chains the pieces end to end where their ends meet within tolerance, reversing pieces as
        /// needed; a chain whose ends meet is closed exactly.
        /// </summary>
        public static Curve[] JoinCurves(IEnumerable<Curve> inputCurves, double joinTolerance)
        {
            if (inputCurves == null) return null;
            var left = inputCurves.Where(c => c != null && c.Pts.Length > 1).Select(c => (pts: c.Pts.ToList(), nodes: c.Nodes.ToList(), closed: c.IsClosed)).ToList();
            var result = new List<Curve>();
            while (left.Count > 0)
            {
                var (pts, nodes, closed) = left[0];
                left.RemoveAt(0);
                bool grown = !closed;
                while (grown)
                {
                    grown = false;
                    for (int i = 0; i < left.Count && !grown; i++)
                    {
                        if (left[i].closed) continue;
                        var (p, n, _) = left[i];
                        if (pts[pts.Count - 1].DistanceTo(p[p.Count - 1]) <= joinTolerance || pts[0].DistanceTo(p[0]) <= joinTolerance)
                        {
                            p = Enumerable.Reverse(p).ToList();
                            n = Enumerable.Reverse(n).ToList();
                        }
                        if (pts[pts.Count - 1].DistanceTo(p[0]) <= joinTolerance)
                        {
                            pts.AddRange(p.Skip(1));
                            nodes.AddRange(n.Skip(1));
                            grown = true;
                        }
                        else if (p[p.Count - 1].DistanceTo(pts[0]) <= joinTolerance)
                        {
                            pts.InsertRange(0, p.Take(p.Count - 1));
                            nodes.InsertRange(0, n.Take(n.Count - 1));
                            grown = true;
                        }
                        if (grown) left.RemoveAt(i);
                    }
                    if (pts.Count > 2 && pts[0].DistanceTo(pts[pts.Count - 1]) <= joinTolerance)
                    {
                        pts[pts.Count - 1] = pts[0];
                        break;
                    }
                }
                result.Add(Make(pts, nodes));
            }
            return result.ToArray();
        }

        /// <summary>Makes a general curve from points and nodes.</summary>
        internal static Curve Make(IList<Point3d> pts, IList<bool> nodes) => new NurbsCurve(pts, nodes?.ToArray());

        public override string ToString() => GetType().Name + " (" + Pts.Length + " points)";
    }

    /// <summary>The general curve; here any curve that is not a plain polyline, line or arc.</summary>
    public class NurbsCurve : Curve
    {
        internal NurbsCurve(IList<Point3d> points, bool[] nodes) : base(points, nodes) { }

        public override GeometryBase Duplicate() => new NurbsCurve(Pts, (bool[])Nodes.Clone());
    }

    public class PolylineCurve : Curve
    {
        public PolylineCurve(IEnumerable<Point3d> points) : this(points.ToArray()) { }
        PolylineCurve(Point3d[] points) : base(points, AllNodes(points.Length)) { }

        public int PointCount => Pts.Length;
        public Point3d Point(int index) => Pts[index];

        public override GeometryBase Duplicate() => new PolylineCurve(Pts);
    }

    public class LineCurve : Curve
    {
        public LineCurve(Point3d from, Point3d to) : base(new[] { from, to }, null) { }
        public LineCurve(Line line) : this(line.From, line.To) { }

        public override GeometryBase Duplicate() => new LineCurve(Pts[0], Pts[1]);
    }

    public class ArcCurve : Curve
    {
        public ArcCurve(Arc arc) : base(Arc.Sample(arc.Plane, arc.Radius, arc.AngleDomain.T0, arc.AngleDomain.T1), null) { Arc = arc; }
        public ArcCurve(Circle circle) : this(new Arc(circle.Plane, circle.Radius, 2 * Math.PI)) { }
        ArcCurve(ArcCurve other) : base(other.Pts, (bool[])other.Nodes.Clone()) { Arc = other.Arc; }

        public Arc Arc { get; private set; }

        internal override void OnTransformed(Transform xform)
        {
            var plane = Arc.Plane;
            plane.Transform(xform);
            Arc = new Arc(plane, Arc.Radius, Arc.Angle);
        }

        public override GeometryBase Duplicate() => new ArcCurve(this);
    }
}
