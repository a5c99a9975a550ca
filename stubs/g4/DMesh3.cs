// Stand-in for geometry4Sharp's DMesh3 (g4 namespace; not served): a triangle mesh as lists of
// vertices and of vertex-index triples, with the members the project calls.
using System.Collections.Generic;

namespace g4
{
    public struct Vector3d
    {
        public double x, y, z;

        public Vector3d(double x, double y, double z)
        {
            this.x = x; this.y = y; this.z = z;
        }
    }

    public struct Index3i
    {
        public int a, b, c;

        public Index3i(int a, int b, int c)
        {
            this.a = a; this.b = b; this.c = c;
        }
    }

    public class DMesh3
    {
        readonly List<Vector3d> _vertices = new List<Vector3d>();
        readonly List<Index3i> _triangles = new List<Index3i>();

        public int VertexCount => _vertices.Count;
        public int TriangleCount => _triangles.Count;

        /// <summary>Adds a vertex and gives its index.</summary>
        public int AppendVertex(Vector3d v)
        {
            _vertices.Add(v);
            return _vertices.Count - 1;
        }

        /// <summary>Adds a triangle over existing vertices and gives its index.</summary>
        public int AppendTriangle(Index3i t)
        {
            _triangles.Add(t);
            return _triangles.Count - 1;
        }

        public IEnumerable<Vector3d> Vertices() => _vertices;

        public IEnumerable<Index3i> Triangles() => _triangles;
    }
}
