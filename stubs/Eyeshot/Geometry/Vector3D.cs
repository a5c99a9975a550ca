// Stand-in for devDept.Geometry.Vector3D of the Eyeshot CAD component (not served): a 3D vector,
// written from the project's calls. It derives from Point3D, so a difference of points can stand
// where a point is expected.
using System;

namespace devDept.Geometry
{
    public partial class Vector3D : Point3D
    {
        public Vector3D() { }

        public Vector3D(double x, double y, double z) : base(x, y, z) { }

        /// <summary>The vector from p1 to p2.</summary>
        public Vector3D(Point3D p1, Point3D p2) : base(p2.X - p1.X, p2.Y - p1.Y, p2.Z - p1.Z) { }

        /// <summary>The unit normal of the triangle p1, p2, p3 (counter-clockwise seen from its tip).</summary>
        public Vector3D(Point3D p1, Point3D p2, Point3D p3)
        {
            var n = Cross(new Vector3D(p1, p2), new Vector3D(p1, p3));
            n.Normalize();
            X = n.X; Y = n.Y; Z = n.Z;
        }

        public static Vector3D AxisX => new Vector3D(1, 0, 0);
        public static Vector3D AxisY => new Vector3D(0, 1, 0);
        public static Vector3D AxisZ => new Vector3D(0, 0, 1);

        public double Length => Math.Sqrt(X * X + Y * Y + Z * Z);

        public bool IsZero => X == 0 && Y == 0 && Z == 0;

        /// <summary>Scales this vector to unit length in place; a zero vector stays zero.</summary>
        public void Normalize()
        {
            double l = Length;
            if (l == 0) return;
            X /= l; Y /= l; Z /= l;
        }

        public void Negate()
        {
            X = -X; Y = -Y; Z = -Z;
        }

        public Point3D AsPoint => new Point3D(X, Y, Z);

        public override object Clone() => new Vector3D(X, Y, Z);

        public static double Dot(Point3D a, Point3D b) => a.X * b.X + a.Y * b.Y + a.Z * b.Z;

        public static Vector3D Cross(Point3D a, Point3D b) =>
            new Vector3D(a.Y * b.Z - a.Z * b.Y, a.Z * b.X - a.X * b.Z, a.X * b.Y - a.Y * b.X);

        public static Vector3D Subtract(Point3D a, Point3D b) => new Vector3D(a.X - b.X, a.Y - b.Y, a.Z - b.Z);

        /// <summary>The angle between two vectors, in radians.</summary>
        public static double AngleBetween(Vector3D a, Vector3D b)
        {
            double c = Dot(a, b) / (a.Length * b.Length);
            return Math.Acos(Math.Max(-1, Math.Min(1, c)));
        }

        /// <summary>True when the directions differ by no more than tol radians (either sense).</summary>
        public static bool AreParallel(Vector3D a, Vector3D b, double tol = 1e-10)
        {
            double angle = AngleBetween(a, b);
            return angle <= tol || Math.PI - angle <= tol;
        }

        /// <summary>True when each component differs by no more than tol.</summary>
        public static bool AreCoincident(Vector3D a, Vector3D b, double tol) =>
            Math.Abs(a.X - b.X) <= tol && Math.Abs(a.Y - b.Y) <= tol && Math.Abs(a.Z - b.Z) <= tol;

        public static Vector3D operator +(Vector3D a, Vector3D b) => new Vector3D(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        public static Vector3D operator -(Vector3D a, Vector3D b) => new Vector3D(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        public static Vector3D operator -(Vector3D a) => new Vector3D(-a.X, -a.Y, -a.Z);
        public static Vector3D operator *(Vector3D a, double d) => new Vector3D(a.X * d, a.Y * d, a.Z * d);
        public static Vector3D operator *(double d, Vector3D a) => new Vector3D(a.X * d, a.Y * d, a.Z * d);
        public static Vector3D operator /(Vector3D a, double d) => new Vector3D(a.X / d, a.Y / d, a.Z / d);
        /// <summary>The dot product.</summary>
        public static double operator *(Vector3D a, Vector3D b) => Dot(a, b);
    }

    /// <summary>The plane aX + bY + cZ + d = 0; X, Y, Z hold the unit normal (a, b, c).</summary>
    public class PlaneEquation : Vector3D
    {
        public double D { get; set; }

        public PlaneEquation() { }

        public PlaneEquation(double a, double b, double c, double d) : base(a, b, c)
        {
            D = d;
        }

        public PlaneEquation(Point3D point, Vector3D normal)
        {
            var n = new Vector3D(normal.X, normal.Y, normal.Z);
            n.Normalize();
            X = n.X; Y = n.Y; Z = n.Z;
            D = -Dot(n, point);
        }

        public Vector3D Normal => new Vector3D(X, Y, Z);

        /// <summary>Signed distance of a point from the plane.</summary>
        public double SignedDistanceTo(Point3D p) => X * p.X + Y * p.Y + Z * p.Z + D;

        public override object Clone() => new PlaneEquation(X, Y, Z, D);
    }
}
