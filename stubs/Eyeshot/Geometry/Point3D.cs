// Stand-in for devDept.Geometry.Point3D of the Eyeshot CAD component (not served): a 3D point
// with value equality, written from the project's calls.
using System;

namespace devDept.Geometry
{
    /// <summary>
    /// A mutable 3D point whose Equals, hash and == compare the three coordinates exactly, with
    /// distances, an indexer, in-place moving by a Transformation, cloning, and arithmetic that
    /// returns new points; subtracting two points gives a Vector3D, and Point2D below is the plane
    /// counterpart with distance, subtraction and scaling.
    /// </summary>
    public class Point3D : ICloneable
    {
        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }

        public Point3D() { }

        public Point3D(double x, double y, double z = 0)
        {
            X = x; Y = y; Z = z;
        }

        public static Point3D Origin => new Point3D(0, 0, 0);

        public double this[int i]
        {
            get => i == 0 ? X : i == 1 ? Y : Z;
            set { if (i == 0) X = value; else if (i == 1) Y = value; else Z = value; }
        }

        public double DistanceTo(Point3D p) => Distance(this, p);

        /// <summary>Signed distance from the plane, positive on its normal's side.</summary>
        public double DistanceTo(Plane plane) => plane.DistanceTo(this);

        public static double Distance(Point3D a, Point3D b) => Math.Sqrt(DistanceSquared(a, b));

        public static double DistanceSquared(Point3D a, Point3D b)
        {
            double dx = a.X - b.X, dy = a.Y - b.Y, dz = a.Z - b.Z;
            return dx * dx + dy * dy + dz * dz;
        }

        public bool IsValid() => !(double.IsNaN(X) || double.IsNaN(Y) || double.IsNaN(Z)
            || double.IsInfinity(X) || double.IsInfinity(Y) || double.IsInfinity(Z));

        public Vector3D AsVector => new Vector3D(X, Y, Z);

        /// <summary>Moves this point by the transformation.</summary>
        public void TransformBy(Transformation transformation)
        {
            var p = transformation.Apply(this);
            X = p.X; Y = p.Y; Z = p.Z;
        }

        public virtual object Clone() => new Point3D(X, Y, Z);

        public static Point3D operator +(Point3D a, Point3D b) => new Point3D(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        public static Point3D operator +(Point3D a, Vector3D b) => new Point3D(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        public static Vector3D operator -(Point3D a, Point3D b) => new Vector3D(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        public static Point3D operator -(Point3D a, Vector3D b) => new Point3D(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        public static Point3D operator *(Point3D a, double d) => new Point3D(a.X * d, a.Y * d, a.Z * d);
        public static Point3D operator *(double d, Point3D a) => new Point3D(a.X * d, a.Y * d, a.Z * d);
        public static Point3D operator /(Point3D a, double d) => new Point3D(a.X / d, a.Y / d, a.Z / d);

        public static bool operator ==(Point3D a, Point3D b) => ReferenceEquals(a, b) || (!(a is null) && a.Equals(b));
        public static bool operator !=(Point3D a, Point3D b) => !(a == b);

        public override bool Equals(object obj) => obj is Point3D p && p.X == X && p.Y == Y && p.Z == Z;

        public override int GetHashCode()
        {
            unchecked { return (X.GetHashCode() * 397 ^ Y.GetHashCode()) * 397 ^ Z.GetHashCode(); }
        }

        public override string ToString() => $"{X}, {Y}, {Z}";
    }

    public class Point2D
    {
        public double X { get; set; }
        public double Y { get; set; }

        public Point2D() { }

        public Point2D(double x, double y)
        {
            X = x; Y = y;
        }

        public double DistanceTo(Point2D p) => Math.Sqrt((X - p.X) * (X - p.X) + (Y - p.Y) * (Y - p.Y));

        public static Point2D operator -(Point2D a, Point2D b) => new Point2D(a.X - b.X, a.Y - b.Y);
        public static Point2D operator *(double d, Point2D a) => new Point2D(a.X * d, a.Y * d);

        public override string ToString() => $"{X}, {Y}";
    }
}
