// Stand-in for devDept.Geometry's OrientedBoundingBox, Size3D and Transformation of the Eyeshot CAD
// component (not served): a box on a corner and three axes, the map from box to world, and the
// separating-axis overlap test.
using System;
using System.Linq;

namespace devDept.Geometry
{
    public class Size3D : Point3D
    {
        public Size3D(double x, double y, double z) : base(x, y, z) { }
    }

    /// <summary>An affine map: p goes to Origin + p.X AxisX + p.Y AxisY + p.Z AxisZ.</summary>
    public partial class Transformation
    {
        public Point3D Origin = Point3D.Origin;
        public Vector3D AxisX = Vector3D.AxisX, AxisY = Vector3D.AxisY, AxisZ = Vector3D.AxisZ;

        public Point3D Apply(Point3D p) => Origin + AxisX * p.X + AxisY * p.Y + AxisZ * p.Z;

        /// <summary>The map that applies b first, then a.</summary>
        public static Transformation operator *(Transformation a, Transformation b)
        {
            Vector3D Linear(Point3D v) => AsVector(a.AxisX * v.X + a.AxisY * v.Y + a.AxisZ * v.Z);
            return new Transformation { Origin = a.Apply(b.Origin), AxisX = Linear(b.AxisX), AxisY = Linear(b.AxisY), AxisZ = Linear(b.AxisZ) };
        }

        static Vector3D AsVector(Point3D p) => new Vector3D(p.X, p.Y, p.Z);
    }

    /// <summary>The shift by (dx, dy, dz).</summary>
    public class Translation : Transformation
    {
        public Translation(double dx, double dy, double dz)
        {
            Origin = new Point3D(dx, dy, dz);
        }
    }

    /// <summary>The scaling about the world origin by (sx, sy, sz).</summary>
    public class Scaling : Transformation
    {
        public Scaling(double sx, double sy, double sz)
        {
            AxisX = Vector3D.AxisX * sx; AxisY = Vector3D.AxisY * sy; AxisZ = Vector3D.AxisZ * sz;
        }
    }

    /// <summary>The right-handed turn by angle radians about the axis through center; a zero axis turns nothing.</summary>
    public class Rotation : Transformation
    {
        public Rotation(double angle, Vector3D axis, Point3D center)
        {
            var k = new Vector3D(axis.X, axis.Y, axis.Z);
            k.Normalize();
            if (k.Length == 0) angle = 0;
            double c = Math.Cos(angle), s = Math.Sin(angle);
            Vector3D Turn(Vector3D v) => v * c + Vector3D.Cross(k, v) * s + k * (Vector3D.Dot(k, v) * (1 - c));
            AxisX = Turn(Vector3D.AxisX); AxisY = Turn(Vector3D.AxisY); AxisZ = Turn(Vector3D.AxisZ);
            var turnedCenter = AxisX * center.X + AxisY * center.Y + AxisZ * center.Z;
            Origin = new Point3D(center.X - turnedCenter.X, center.Y - turnedCenter.Y, center.Z - turnedCenter.Z);
        }
    }

    public class OrientedBoundingBox
    {
        readonly Point3D _origin;
        readonly Vector3D[] _axes;

        /// <summary>The box from the corner origin along axisX, axisY and their normal, of the given sizes.</summary>
        public OrientedBoundingBox(Point3D origin, Vector3D axisX, Vector3D axisY, double sizeX, double sizeY, double sizeZ)
        {
            _origin = new Point3D(origin.X, origin.Y, origin.Z);
            var z = Vector3D.Cross(axisX, axisY);
            _axes = new[] { new Vector3D(axisX.X, axisX.Y, axisX.Z), new Vector3D(axisY.X, axisY.Y, axisY.Z), z };
            foreach (var a in _axes) a.Normalize();
            Size = new Size3D(sizeX, sizeY, sizeZ);
        }

        public Size3D Size { get; }

        public Point3D GetOrigin() => _origin;

        public Transformation Transformation => new Transformation { Origin = _origin, AxisX = _axes[0], AxisY = _axes[1], AxisZ = _axes[2] };

        Point3D Centre => Transformation.Apply(new Point3D(Size.X / 2, Size.Y / 2, Size.Z / 2));

        double Reach(Vector3D axis) => Math.Abs(Vector3D.Dot(_axes[0], axis)) * Size.X / 2
            + Math.Abs(Vector3D.Dot(_axes[1], axis)) * Size.Y / 2 + Math.Abs(Vector3D.Dot(_axes[2], axis)) * Size.Z / 2;

        /// <summary>True unless a face normal of either box or a cross of their edges separates them.</summary>
        public static bool DoOverlap(OrientedBoundingBox a, OrientedBoundingBox b)
        {
            var d = b.Centre - a.Centre;
            var axes = a._axes.Concat(b._axes).Concat(a._axes.SelectMany(u => b._axes.Select(v => Vector3D.Cross(u, v))));
            return axes.Where(n => n.Length > 1e-12).All(n => Math.Abs(Vector3D.Dot(d, n)) <= a.Reach(n) + b.Reach(n));
        }
    }
}
