using System.Collections.Generic;
using devDept.Geometry;
using EntityOperators.Map;

namespace BlockEngineGeometry
{
    /// <summary>
    /// User input edges for custom patch mesh representation
    /// </summary>
    public class UserDefinedEdges
    {
        /// <summary>
        /// Input internal contours that separates a patch
        /// </summary>
        public IList<IList<Point3D>> PatchContours;

        /// <summary>
        /// Input special edges in existing mesh
        /// </summary>
        public IEnumerable<(int V1, int V2)> PatchEdges;
    }

    /// <summary>
    /// Source mesh for SIF geometry construction
    /// </summary>
    public class MeshWithUserDefinedEdges
    {
        public IList<Point3D> Vertices;
        public IList<IndexTriangle> Triangles;
        /// <summary>
        /// Additiona user defined edges
        /// </summary>
        public IList<(int V1, int V2)> Edges;

        protected MeshWithUserDefinedEdges(IList<IndexTriangle> mts,
            IList<Point3D> pts, IList<(int V1, int V2)> edges) {
            Triangles = mts;
            Vertices = pts;
            Edges = edges;
        }

        /// <summary>
        /// Returns null on empty triangles or vertices; the edge list may be null.
        /// </summary>
        public static MeshWithUserDefinedEdges Create(IList<IndexTriangle> mts,
            IList<Point3D> pts, IList<(int V1, int V2)> edges = null) {
            if (mts == null || mts.Count == 0 || pts == null || pts.Count == 0)
                return null;
            return new MeshWithUserDefinedEdges(mts, pts, edges);
        }
    }

}
