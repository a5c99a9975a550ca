using System.Collections.Generic;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using KinematicEngine.RTree;

namespace KinematicEngine
{
    /// <summary>A block's boundary: its face meshes joined in one R-tree, each triangle knowing its face ID.</summary>
    public class BlockSurface3D : RTreeSurface3D
    {
        private readonly List<string> _triangleFaceIds = new List<string>();

        /// <param name="faceIds">The face ID of each mesh, in the same order.</param>
        public BlockSurface3D(List<Mesh> meshes, List<string> faceIds)
        {
            var triangles = new List<IndexTriangle>();
            var points = new List<Point3D>();
            for (int i = 0; i < meshes.Count; i++)
            {
                int offset = points.Count;
                points.AddRange(meshes[i].Vertices);
                foreach (var t in meshes[i].Triangles)
                {
                    triangles.Add(new IndexTriangle(t.V1 + offset, t.V2 + offset, t.V3 + offset));
                    _triangleFaceIds.Add(faceIds[i]);
                }
            }
            BuildRTree(triangles, points);
        }

        internal string FaceIdOf(int triangle) => _triangleFaceIds[triangle];
    }
}
