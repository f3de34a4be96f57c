// Stand-in for RhinoCommon (the host's SDK, not served by any registry): planes, transforms,
// intervals and boxes.
using System;
using System.Collections.Generic;

namespace Rhino.Geometry
{
    /// <summary>
    /// A transform maps a point as a column vector divided by its w row, and maps a vector through
    /// the upper 3x3 only.
    /// </summary>
    public struct Plane
    {
        public Point3d Origin { get; set; }
        public Vector3d XAxis { get; set; }
        public Vector3d YAxis { get; set; }
        public Vector3d ZAxis { get; set; }

        public Plane(Point3d origin, Vector3d xAxis, Vector3d yAxis)
        {
            xAxis.Unitize();
            var z = Vector3d.CrossProduct(xAxis, yAxis);
            z.Unitize();
            Origin = origin; XAxis = xAxis; YAxis = Vector3d.CrossProduct(z, xAxis); ZAxis = z;
        }

        /// <summary>A plane through origin with the given normal; X follows world X where it can.</summary>
        public Plane(Point3d origin, Vector3d normal)
        {
            normal.Unitize();
            var x = Math.Abs(normal.Z) > 0.999999 ? Vector3d.XAxis : Vector3d.CrossProduct(Vector3d.ZAxis, normal);
            x.Unitize();
            Origin = origin; ZAxis = normal; XAxis = x; YAxis = Vector3d.CrossProduct(normal, x);
        }

        public static Plane WorldXY => new Plane(Point3d.Origin, Vector3d.XAxis, Vector3d.YAxis);

        public Point3d PointAt(double u, double v) => Origin + XAxis * u + YAxis * v;
        public double DistanceTo(Point3d p) => (p - Origin) * ZAxis;

        public bool Transform(Transform xform)
        {
            var o = xform * Origin;
            var x = xform * (Origin + XAxis) - o;
            var y = xform * (Origin + YAxis) - o;
            this = new Plane(o, x, y);
            return true;
        }
    }

    /// <summary>A 4x4 affine transformation, applied to column vectors.</summary>
    public struct Transform
    {
        readonly double[] m;

        Transform(double[] values) { m = values; }

        /// <summary>
        /// A Transform whose array is null, such as default(Transform), reads as the identity here;
        /// in RhinoCommon a default Transform is all zeros.
        /// </summary>
        internal double this[int row, int column] => m == null ? (row == column ? 1 : 0) : m[row * 4 + column];

        public static Transform Translation(Vector3d motion) =>
            new Transform(new double[] { 1, 0, 0, motion.X, 0, 1, 0, motion.Y, 0, 0, 1, motion.Z, 0, 0, 0, 1 });

        public static Point3d operator *(Transform t, Point3d p)
        {
            double w = t[3, 0] * p.X + t[3, 1] * p.Y + t[3, 2] * p.Z + t[3, 3];
            return new Point3d((t[0, 0] * p.X + t[0, 1] * p.Y + t[0, 2] * p.Z + t[0, 3]) / w,
                (t[1, 0] * p.X + t[1, 1] * p.Y + t[1, 2] * p.Z + t[1, 3]) / w,
                (t[2, 0] * p.X + t[2, 1] * p.Y + t[2, 2] * p.Z + t[2, 3]) / w);
        }

        public static Vector3d operator *(Transform t, Vector3d v) =>
            new Vector3d(t[0, 0] * v.X + t[0, 1] * v.Y + t[0, 2] * v.Z, t[1, 0] * v.X + t[1, 1] * v.Y + t[1, 2] * v.Z,
                t[2, 0] * v.X + t[2, 1] * v.Y + t[2, 2] * v.Z);
    }

    public struct Interval
    {
        public double T0 { get; set; }
        public double T1 { get; set; }

        public Interval(double t0, double t1) { T0 = t0; T1 = t1; }

        public double Min => Math.Min(T0, T1);
        public double Max => Math.Max(T0, T1);
        public double Length => T1 - T0;
        public double ParameterAt(double normalized) => T0 + normalized * (T1 - T0);

        public override string ToString() => FormattableString.Invariant($"{T0} To {T1}");
    }

    public struct BoundingBox
    {
        public Point3d Min { get; set; }
        public Point3d Max { get; set; }

        public BoundingBox(Point3d min, Point3d max) { Min = min; Max = max; }

        public BoundingBox(IEnumerable<Point3d> points)
        {
            this = Empty;
            foreach (var p in points) Union(p);
        }

        public static BoundingBox Empty => new BoundingBox(new Point3d(1, 0, 0), new Point3d(-1, 0, 0));
        public bool IsValid => Min.X <= Max.X && Min.Y <= Max.Y && Min.Z <= Max.Z;
        public Point3d Center => (Min + Max) / 2;

        public void Union(Point3d p)
        {
            if (!IsValid) { Min = p; Max = p; return; }
            Min = new Point3d(Math.Min(Min.X, p.X), Math.Min(Min.Y, p.Y), Math.Min(Min.Z, p.Z));
            Max = new Point3d(Math.Max(Max.X, p.X), Math.Max(Max.Y, p.Y), Math.Max(Max.Z, p.Z));
        }

        public void Union(BoundingBox other)
        {
            if (!other.IsValid) return;
            Union(other.Min);
            Union(other.Max);
        }

        public override string ToString() => $"{Min} - {Max}";
    }
}
