// Stand-in for devDept.Geometry.Plane of the Eyeshot CAD component (not served): a plane with an
// orthonormal frame (Origin, AxisX, AxisY, AxisZ = normal), written from the project's calls.
namespace devDept.Geometry
{
    public partial class Plane
    {
        public Point3D Origin { get; }
        public Vector3D AxisX { get; }
        public Vector3D AxisY { get; }
        public Vector3D AxisZ { get; }

        /// <summary>The plane through three points: origin p1, X axis towards p2, normal (p2 - p1) x (p3 - p1).</summary>
        public Plane(Point3D p1, Point3D p2, Point3D p3)
        {
            Origin = new Point3D(p1.X, p1.Y, p1.Z);
            AxisZ = new Vector3D(p1, p2, p3);
            AxisX = new Vector3D(p1, p2);
            AxisX.Normalize();
            AxisY = Vector3D.Cross(AxisZ, AxisX);
        }

        /// <summary>The plane through origin with the given normal; its X axis is any direction in it.</summary>
        public Plane(Point3D origin, Vector3D normal)
        {
            Origin = new Point3D(origin.X, origin.Y, origin.Z);
            AxisZ = new Vector3D(normal.X, normal.Y, normal.Z);
            AxisZ.Normalize();
            AxisX = Vector3D.Cross(AxisZ, System.Math.Abs(AxisZ.X) < 0.9 ? Vector3D.AxisX : Vector3D.AxisY);
            AxisX.Normalize();
            AxisY = Vector3D.Cross(AxisZ, AxisX);
        }

        /// <summary>The plane a x + b y + c z + d = 0 of {a, b, c, d}, on its point nearest the world origin.</summary>
        public Plane(double[] abcd)
            : this(Point3D.Origin + new Vector3D(abcd[0], abcd[1], abcd[2]) * (-abcd[3] / (abcd[0] * abcd[0] + abcd[1] * abcd[1] + abcd[2] * abcd[2])),
                  new Vector3D(abcd[0], abcd[1], abcd[2]))
        {
        }

        public PlaneEquation Equation => new PlaneEquation(Origin, AxisZ);

        /// <summary>Signed distance of a point from the plane, positive on the normal's side.</summary>
        public double DistanceTo(Point3D p) => Vector3D.Dot(p - Origin, AxisZ);

        /// <summary>The 3D point at the given coordinates in the plane's frame.</summary>
        public Point3D PointAt(Point2D p) => Origin + AxisX * p.X + AxisY * p.Y;

        /// <summary>The point's coordinates in the plane's frame (AxisX, AxisY about Origin).</summary>
        public Point2D Project(Point3D p)
        {
            var v = p - Origin;
            return new Point2D(Vector3D.Dot(v, AxisX), Vector3D.Dot(v, AxisY));
        }
    }
}
