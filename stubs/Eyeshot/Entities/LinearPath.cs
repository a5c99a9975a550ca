// Stand-in for devDept.Eyeshot.Entities.LinearPath of the Eyeshot CAD component (not served): a
// polyline through its points. It draws nothing.
using System.Collections.Generic;
using System.Linq;
using devDept.Geometry;

namespace devDept.Eyeshot.Entities
{
    public class LinearPath : Entity, ICurve
    {
        public Point3D[] Vertices { get; set; }

        public LinearPath(IList<Point3D> points)
        {
            Vertices = points.ToArray();
        }

        /// <summary>True when the last point repeats the first.</summary>
        public bool IsClosed => Vertices.Length > 2 && Vertices[0] == Vertices[Vertices.Length - 1];

        protected override IList<Point3D> BoxPoints => Vertices;

        public override object Clone() => new LinearPath(Vertices.Select(p => (Point3D)p.Clone()).ToList()) { Color = Color };
    }
}
