// Stand-in for devDept.Eyeshot.Entities.LinearPath of the Eyeshot CAD component (not served): a
// polyline through its points. It draws nothing.
using System.Collections.Generic;
using System.Linq;
using devDept.Geometry;

namespace devDept.Eyeshot.Entities
{
    public class LinearPath : Entity
    {
        public Point3D[] Vertices { get; set; }

        public LinearPath(IList<Point3D> points)
        {
            Vertices = points.ToArray();
        }
    }
}
