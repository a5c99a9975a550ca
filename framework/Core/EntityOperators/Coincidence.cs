using System.Collections.Generic;
using devDept.Geometry;

namespace EntityOperators
{
    /// <summary>What of a mesh a point lies on: a vertex, an edge, a face, or none of them.</summary>
    public enum CoincidentGeometryType { Vertex, Edge, Face, None }

    /// <summary>A query point and the triangles it lies on.</summary>
    public class PointToCoincidentMTidx
    {
        public PointToCoincidentMTidx(Point3D data) { Data = data; }
        public Point3D Data { get; }
        public HashSet<int> Index { get; set; }
    }

    /// <summary>A triangle id and the triangles it overlaps.</summary>
    public class MTidxToCoincidentMTidx
    {
        public MTidxToCoincidentMTidx(int data) { Data = data; }
        public int Data { get; }
        public HashSet<int> Index { get; set; }
    }
}
