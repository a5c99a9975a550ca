// Stand-in for devDept.Eyeshot.Entities.Mesh of the Eyeshot CAD component (not served): a
// triangle mesh with its geometry operations, written from the project's calls. It draws nothing.
using System.Collections.Generic;
using System.Linq;
using devDept.Geometry;

namespace devDept.Eyeshot.Entities
{
    public abstract class Entity
    {
    }

    public class Mesh : Entity
    {
        public enum natureType { Plain, Smooth, ColorPlain, ColorSmooth, MulticolorPlain, MulticolorSmooth }

        public Point3D[] Vertices { get; set; }
        public IndexTriangle[] Triangles { get; set; }
        public Vector3D[] Normals { get; set; }

        public Mesh()
        {
            Vertices = new Point3D[0];
            Triangles = new IndexTriangle[0];
        }

        public Mesh(IList<Point3D> vertices, IList<IndexTriangle> triangles)
        {
            Vertices = vertices.ToArray();
            Triangles = triangles.ToArray();
        }

        /// <summary>One unit normal per triangle.</summary>
        public void UpdateNormals()
        {
            Normals = Triangles.Select(t => new Vector3D(Vertices[t.V1], Vertices[t.V2], Vertices[t.V3])).ToArray();
        }
    }
}
