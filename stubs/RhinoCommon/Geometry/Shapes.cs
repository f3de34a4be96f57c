// Stand-in for RhinoCommon (the host's SDK, not served by any registry): lines, circles, arcs and
// polylines, the plain value shapes that turn into curves.
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.Collections;

namespace Rhino.Geometry
{
    public struct Line
    {
        public Point3d From { get; set; }
        public Point3d To { get; set; }

        public Line(Point3d from, Point3d to) { From = from; To = to; }

        public Vector3d Direction => To - From;

        public Point3d PointAt(double t) => From + Direction * t;

        /// <summary>The parameter of the point on the (infinite or finite) line nearest to p.</summary>
        public double ClosestParameter(Point3d p, bool limitToFiniteSegment = false)
        {
            var d = Direction;
            double l2 = d.SquareLength;
            double t = l2 == 0 ? 0 : ((p - From) * d) / l2;
            return limitToFiniteSegment ? Math.Max(0, Math.Min(1, t)) : t;
        }

        public Point3d ClosestPoint(Point3d p, bool limitToFiniteSegment) => PointAt(ClosestParameter(p, limitToFiniteSegment));

        public NurbsCurve ToNurbsCurve() => new NurbsCurve(new[] { From, To }, null);
    }

    public struct Circle
    {
        public Plane Plane { get; set; }
        public double Radius { get; set; }

        public Circle(Point3d center, double radius) : this(new Plane(center, Vector3d.ZAxis), radius) { }
        public Circle(Plane plane, double radius) { Plane = plane; Radius = radius; }

        public Point3d Center => Plane.Origin;

        /// <summary>
        /// The circle becomes a sampled polyline of 64 segments, not the exact rational NURBS
        /// circle that RhinoCommon returns.
        /// </summary>
        public NurbsCurve ToNurbsCurve() => new NurbsCurve(Arc.Sample(Plane, Radius, 0, 2 * Math.PI), null);
    }

    public struct Arc
    {
        public Plane Plane { get; set; }
        public double Radius { get; set; }
        /// <summary>Start and end angles (radians) about the plane's X axis.</summary>
        public Interval AngleDomain { get; set; }

        public Arc(Plane plane, double radius, double angle) { Plane = plane; Radius = radius; AngleDomain = new Interval(0, angle); }

        /// <summary>The arc through three points; not valid when they are collinear.</summary>
        public Arc(Point3d start, Point3d mid, Point3d end)
        {
            var a = mid - start;
            var b = end - start;
            var n = Vector3d.CrossProduct(a, b);
            if (n.Length < 1e-12 * Math.Max(1, a.SquareLength + b.SquareLength))
            {
                Plane = new Plane(start, Vector3d.ZAxis); Radius = 0; AngleDomain = new Interval(0, 0);
                return;
            }
            // Circumcentre of the three points.
            var c = start + (Vector3d.CrossProduct(n, a) * b.SquareLength + Vector3d.CrossProduct(b, n) * a.SquareLength) / (2 * n.SquareLength);
            var x = start - c;
            var plane = new Plane(c, x, Vector3d.CrossProduct(n, x));
            double AngleOf(Point3d p)
            {
                var v = p - c;
                double ang = Math.Atan2(v * plane.YAxis, v * plane.XAxis);
                return ang < 0 ? ang + 2 * Math.PI : ang;
            }
            Plane = plane; Radius = x.Length; AngleDomain = new Interval(0, AngleOf(end));
        }

        public bool IsValid => Radius > 0 && AngleDomain.Length > 0;
        public double Angle => AngleDomain.Length;

        /// <summary>
        /// The arc is likewise sampled, at about 64 segments per full turn, rather than given as
        /// RhinoCommon's exact rational NURBS arc.
        /// </summary>
        public NurbsCurve ToNurbsCurve() => new NurbsCurve(Sample(Plane, Radius, AngleDomain.T0, AngleDomain.T1), null);

        /// <summary>About 64 segments a full turn; the end points are exact.</summary>
        internal static Point3d[] Sample(Plane plane, double radius, double a0, double a1)
        {
            int n = Math.Max(1, (int)Math.Ceiling(64 * Math.Abs(a1 - a0) / (2 * Math.PI) - 1e-9));
            var pts = new Point3d[n + 1];
            for (int i = 0; i <= n; i++)
            {
                double a = a0 + (a1 - a0) * i / n;
                pts[i] = plane.PointAt(radius * Math.Cos(a), radius * Math.Sin(a));
            }
            if (Math.Abs(Math.Abs(a1 - a0) - 2 * Math.PI) < 1e-12) pts[n] = pts[0];
            return pts;
        }
    }

    /// <summary>An ordered list of points; closed when the last repeats the first.</summary>
    public class Polyline : Point3dList
    {
        public Polyline() { }
        public Polyline(IEnumerable<Point3d> points) : base(points) { }

        public bool IsClosed => Count > 2 && this[0] == this[Count - 1];
        public double Length
        {
            get
            {
                double l = 0;
                for (int i = 1; i < Count; i++) l += this[i - 1].DistanceTo(this[i]);
                return l;
            }
        }

        public NurbsCurve ToNurbsCurve() => Count < 2 ? null : new NurbsCurve(this.ToArray(), Curve.AllNodes(Count));
    }
}

namespace Rhino.Collections
{
    public class Point3dList : List<Rhino.Geometry.Point3d>
    {
        public Point3dList() { }
        public Point3dList(IEnumerable<Rhino.Geometry.Point3d> points) : base(points) { }
    }
}
