// Stand-in for RhinoCommon (the host's SDK, not served by any registry): points and vectors.
using System;

namespace Rhino.Geometry
{
    /// <summary>A point in 3D; value equality, so it can be a dictionary key.</summary>
    public struct Point3d : IEquatable<Point3d>
    {
        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }

        public Point3d(double x, double y, double z) { X = x; Y = y; Z = z; }

        public static Point3d Origin => new Point3d(0, 0, 0);
        /// <summary>The marker of "no point": every coordinate is the unset value.</summary>
        public static Point3d Unset => new Point3d(UnsetValue, UnsetValue, UnsetValue);
        public bool IsValid => Ok(X) && Ok(Y) && Ok(Z);

        internal const double UnsetValue = -1.23432101234321e+308;
        static bool Ok(double v) => v != UnsetValue && !double.IsNaN(v) && !double.IsInfinity(v);

        public double DistanceTo(Point3d other) => (this - other).Length;
        public static Vector3d operator -(Point3d a, Point3d b) => new Vector3d(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        public static Point3d operator +(Point3d a, Vector3d v) => new Point3d(a.X + v.X, a.Y + v.Y, a.Z + v.Z);
        public static Point3d operator -(Point3d a, Vector3d v) => new Point3d(a.X - v.X, a.Y - v.Y, a.Z - v.Z);
        public static Point3d operator +(Point3d a, Point3d b) => new Point3d(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        public static Point3d operator *(Point3d a, double s) => new Point3d(a.X * s, a.Y * s, a.Z * s);
        public static Point3d operator *(double s, Point3d a) => a * s;
        public static Point3d operator /(Point3d a, double s) => new Point3d(a.X / s, a.Y / s, a.Z / s);
        public static bool operator ==(Point3d a, Point3d b) => a.Equals(b);
        public static bool operator !=(Point3d a, Point3d b) => !a.Equals(b);

        public bool Equals(Point3d o) => X == o.X && Y == o.Y && Z == o.Z;
        public override bool Equals(object obj) => obj is Point3d p && Equals(p);
        // 0.0 and -0.0 are equal, so they must hash alike.
        public override int GetHashCode() => (X + 0.0).GetHashCode() ^ ((Y + 0.0).GetHashCode() * 397) ^ ((Z + 0.0).GetHashCode() * 7919);
        public override string ToString() => FormattableString.Invariant($"{X},{Y},{Z}");
    }

    public struct Vector3d : IEquatable<Vector3d>
    {
        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }

        public Vector3d(double x, double y, double z) { X = x; Y = y; Z = z; }

        public static Vector3d XAxis => new Vector3d(1, 0, 0);
        public static Vector3d YAxis => new Vector3d(0, 1, 0);
        public static Vector3d ZAxis => new Vector3d(0, 0, 1);

        /// <summary>
        /// Length here is the plain square root of the sum of squares; RhinoCommon's Length scales
        /// by the largest component first, so it does not overflow for huge coordinates.
        /// </summary>
        public double Length => Math.Sqrt(SquareLength);
        public double SquareLength => X * X + Y * Y + Z * Z;

        /// <summary>Scales the vector to length 1; false for a zero vector.</summary>
        public bool Unitize()
        {
            double l = Length;
            if (l <= 0) return false;
            X /= l; Y /= l; Z /= l;
            return true;
        }

        public static Vector3d CrossProduct(Vector3d a, Vector3d b) =>
            new Vector3d(a.Y * b.Z - a.Z * b.Y, a.Z * b.X - a.X * b.Z, a.X * b.Y - a.Y * b.X);

        public static Vector3d operator +(Vector3d a, Vector3d b) => new Vector3d(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        public static Vector3d operator -(Vector3d a, Vector3d b) => new Vector3d(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        public static Vector3d operator -(Vector3d a) => new Vector3d(-a.X, -a.Y, -a.Z);
        public static Vector3d operator *(Vector3d a, double s) => new Vector3d(a.X * s, a.Y * s, a.Z * s);
        public static Vector3d operator *(double s, Vector3d a) => a * s;
        public static Vector3d operator /(Vector3d a, double s) => new Vector3d(a.X / s, a.Y / s, a.Z / s);
        public static double operator *(Vector3d a, Vector3d b) => a.X * b.X + a.Y * b.Y + a.Z * b.Z;
        public static bool operator ==(Vector3d a, Vector3d b) => a.Equals(b);
        public static bool operator !=(Vector3d a, Vector3d b) => !a.Equals(b);

        public bool Equals(Vector3d o) => X == o.X && Y == o.Y && Z == o.Z;
        public override bool Equals(object obj) => obj is Vector3d v && Equals(v);
        public override int GetHashCode() => X.GetHashCode() ^ (Y.GetHashCode() * 397) ^ (Z.GetHashCode() * 7919);
        public override string ToString() => FormattableString.Invariant($"{X},{Y},{Z}");
    }

    public struct Point2d
    {
        public double X { get; set; }
        public double Y { get; set; }

        public Point2d(double x, double y) { X = x; Y = y; }

        public override string ToString() => FormattableString.Invariant($"{X},{Y}");
    }
}
