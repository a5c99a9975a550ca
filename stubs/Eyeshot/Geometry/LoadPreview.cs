// Stand-in for members of the Eyeshot CAD component (not served) that 002's load previews call:
// Mesh.Rotate about an axis through a centre, Transformation.Mirror, LinearPath.GetPointsByLength,
// Vector3D from/to a coordinate array, Vector3D.AreOrthogonal, Utility.IsPointInside.
using System.Collections.Generic;
using System.Linq;
using devDept.Geometry;

namespace devDept.Geometry
{
    public partial class Transformation
    {
        /// <summary>Becomes the reflection across the plane through origin with the given normal.</summary>
        public void Mirror(Point3D origin, Vector3D normal)
        {
            var n = new Vector3D(normal.X, normal.Y, normal.Z);
            n.Normalize();
            Vector3D reflect(Vector3D v) => new Vector3D(v.X - 2 * n.X * Vector3D.Dot(n, v), v.Y - 2 * n.Y * Vector3D.Dot(n, v), v.Z - 2 * n.Z * Vector3D.Dot(n, v));
            AxisX = reflect(Vector3D.AxisX);
            AxisY = reflect(Vector3D.AxisY);
            AxisZ = reflect(Vector3D.AxisZ);
            var o = new Vector3D(origin.X, origin.Y, origin.Z);
            var shift = o - reflect(o);
            Origin = new Point3D(shift.X, shift.Y, shift.Z);
        }
    }

    public partial class Vector3D
    {
        public Vector3D(double[] xyz) : this(xyz[0], xyz[1], xyz[2]) { }

        public double[] ToArray() => new[] { X, Y, Z };
    }
}

namespace devDept.Eyeshot.Entities
{
    public partial class Mesh
    {
        /// <summary>Turns the mesh by angle (radians) about the axis (its coordinates as a direction) through center.</summary>
        public void Rotate(double angle, Point3D axis, Point3D center) => base.Rotate(angle, new Vector3D(axis.X, axis.Y, axis.Z), center);
    }

    public partial class LinearPath
    {
        /// <summary>Points along the path every length apart from its start, and its end.</summary>
        public Point3D[] GetPointsByLength(double length)
        {
            var pts = new List<Point3D> { (Point3D)Vertices[0].Clone() };
            double carried = 0;
            for (int i = 1; i < Vertices.Length; i++)
            {
                Point3D a = Vertices[i - 1], b = Vertices[i];
                double l = a.DistanceTo(b), at = length - carried;
                for (; length > 0 && at < l; at += length)
                    pts.Add(a + (b - a) * (at / l));
                carried = l - (at - length);
            }
            if (pts.Last().DistanceTo(Vertices[Vertices.Length - 1]) > 1e-12)
                pts.Add((Point3D)Vertices[Vertices.Length - 1].Clone());
            return pts.ToArray();
        }
    }
}

namespace devDept.Eyeshot.Labels
{
    public partial class TextLabelWithOffset
    {
        /// <summary>A label at a node of the mesh (else anywhere) / placed by the caller.</summary>
        public bool is_nodal { get; set; }
        public bool is_custom { get; set; }
    }
}

namespace devDept.Geometry
{
    public partial class Vector3D
    {
        /// <summary>True when the angle between the vectors is within tolerance (radians) of a right angle.</summary>
        public static bool AreOrthogonal(Vector3D a, Vector3D b, double tolerance) =>
            System.Math.Abs(Dot(a, b)) <= System.Math.Sin(tolerance) * a.Length * b.Length;
    }

    public static partial class Utility
    {
        /// <summary>True when the point lies in the box [min, max].</summary>
        public static bool IsPointInside(Point3D p, Point3D min, Point3D max) =>
            p.X >= min.X && p.X <= max.X && p.Y >= min.Y && p.Y <= max.Y && p.Z >= min.Z && p.Z <= max.Z;
    }
}
