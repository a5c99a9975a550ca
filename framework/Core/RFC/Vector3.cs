/*
 * A small double-precision 3D vector with dot and cross products, length, normalization and
 * arithmetic operators, plus conversions to and from Eyeshot's Point3D and a triangle centroid.
 */
using System;
using devDept.Geometry;

namespace RFC
{
    /// <summary>A 3D vector value used by the intersection routines.</summary>
    public struct Vector3
    {
        public double x, y, z;

        public Vector3(double x, double y, double z)
        {
            this.x = x; this.y = y; this.z = z;
        }

        public double dot(Vector3 v) => x * v.x + y * v.y + z * v.z;

        /// <summary>
        /// Right-handed cross product, e.g. (1,0,0) × (0,1,0) gives (0,0,1).
        /// </summary>
        public Vector3 cross(Vector3 v) => new Vector3(y * v.z - z * v.y, z * v.x - x * v.z, x * v.y - y * v.x);

        public double length_squared() => dot(this);

        public double length() => Math.Sqrt(length_squared());

        /// <summary>This vector scaled to unit length; a zero vector stays zero.</summary>
        public Vector3 normalized()
        {
            double l = length();
            // The exact-zero test avoids 0/0, which would give NaN components.
            return l == 0 ? this : this / l;
        }

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 a, double d) => new Vector3(a.x * d, a.y * d, a.z * d);
        public static Vector3 operator *(double d, Vector3 a) => a * d;
        public static Vector3 operator /(Vector3 a, double d) => new Vector3(a.x / d, a.y / d, a.z / d);

        /// <summary>
        /// Interpolation formats with the current culture and no rounding.
        /// </summary>
        public override string ToString() => $"{x}, {y}, {z}";
    }

    public static class Vector3Extension
    {
        /// <summary>
        /// Copies the three coordinates; the two types share no storage.
        /// </summary>
        public static Vector3 to_vector3(this Point3D p) => new Vector3(p.X, p.Y, p.Z);

        public static Point3D to_point3d(this Vector3 v) => new Point3D(v.x, v.y, v.z);
    }

    public static class Triangle
    {
        /// <summary>
        /// The mean of the three vertices, e.g. (0,0,0), (3,0,0) and (0,3,0) give (1,1,0).
        /// </summary>
        public static Point3D Centroid(Point3D a, Point3D b, Point3D c) =>
            new Point3D((a.X + b.X + c.X) / 3, (a.Y + b.Y + c.Y) / 3, (a.Z + b.Z + c.Z) / 3);
    }
}
