// Stand-in for devDept.Eyeshot.Entities.LinearPath of the Eyeshot CAD component (not served): a
// polyline through its points (a Curve of degree 1: its control points are its vertices). It draws nothing.
using System.Collections.Generic;
using System.Linq;
using devDept.Geometry;

namespace devDept.Eyeshot.Entities
{
    public partial class LinearPath : Curve, ICurve
    {
        public LinearPath(IList<Point3D> points)
        {
            ControlPoints = Vertices = points.ToArray();
        }

        /// <summary>A polyline of count points, all at the origin until set.</summary>
        public LinearPath(int count)
        {
            ControlPoints = Vertices = Enumerable.Range(0, count).Select(i => new Point3D(0, 0, 0)).ToArray();
        }

        public Point3D StartPoint => Vertices[0];
        public Point3D EndPoint => Vertices[Vertices.Length - 1];

        /// <summary>The unit direction of the last segment.</summary>
        public Vector3D EndTangent
        {
            get
            {
                var t = new Vector3D(Vertices[Vertices.Length - 2], Vertices[Vertices.Length - 1]);
                t.Normalize();
                return t;
            }
        }

        public double Length() => Enumerable.Range(1, Vertices.Length - 1).Sum(i => Vertices[i - 1].DistanceTo(Vertices[i]));

        /// <summary>True when the last point repeats the first.</summary>
        public new bool IsClosed => Vertices.Length > 2 && Vertices[0] == Vertices[Vertices.Length - 1];

        protected override IList<Point3D> BoxPoints => Vertices;

        public override object Clone() => new LinearPath(Vertices.Select(p => (Point3D)p.Clone()).ToList()) { Color = Color };
    }
}
