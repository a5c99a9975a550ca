/*
 * Measures how deep a block failure reaches. It builds a SocketSurface, a triangle surface indexed
 * in an R-tree, from the faces of failed blocks. It then subdivides each free-face triangle, casts
 * from each sub-triangle's centroid along its normal, and takes the farthest hit. The two
 * constructors choose the socket triangles differently: one filters material meshes through
 * Socket.IsMaterialMeshOnSocket, and the other merges the faces of clustered blocks and keeps only
 * some of the merged triangles. ComputeFailedDepth returns -1 when no hit is found at a positive
 * distance.
 */
using EntityOperators.Map;
using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Eyeshot.Entities;
using BlockGenerator;
using KinematicEngine;
using RFC;
using static RFC.RFCIntersection;
using devDept.Geometry;

namespace BlockKinematicEngine
{
    public class FailedSocket
    {
        private SocketSurface _failedSocketSurface;
        /// <summary>
        /// Depths computed here are square roots and so never negative, which means -1 cannot be
        /// mistaken for a real depth.
        /// </summary>
        public const double NO_VALID_FAILURE_DEPTH = -1;
        public FailedSocket(IEnumerable<BlockDefinition> failedBlocks_, HashSet<string> failedBlockIds_,
            KeyedHashset<string, AdjacentBlockJointID> adjacentBlocks)
        {
            // Every material mesh on every joint face of every failed block is flattened into one
            // sequence, keeping only meshes that Socket.IsMaterialMeshOnSocket accepts for that
            // block, the adjacency and the failed IDs. The query is lazy and runs inside the
            // SocketSurface constructor.
            var socketMeshes = failedBlocks_.SelectMany(block => block.JointFaceID2Meshes.SelectMany(idMeshesPair =>
                idMeshesPair.Value.Where(matMesh => Socket.IsMaterialMeshOnSocket(adjacentBlocks, failedBlockIds_, block.BlockID, matMesh.MeshID)).Select(matMesh => matMesh.Mesh)));
            _failedSocketSurface = new SocketSurface(socketMeshes);
        }

        public FailedSocket(HashSet<string> blockClusterIDs, IEnumerable<BlockDefinition> failedBlocks_)
        {
            var failedSocketMeshList = new List<Mesh>();
            foreach (var failedBlock in failedBlocks_)
            {
                // Only membership in blockClusterIDs decides inclusion, and every joint-face mesh
                // of a member block is taken.
                if (blockClusterIDs.Contains(failedBlock.BlockID))//we don't check if there are Free faces anymore. id check should be enough.(they check if SocketType is FREE)
                {
                    foreach (var facePair in failedBlock.JointFaceID2Meshes)
                    {
                        foreach (var meshMaterial in facePair.Value)
                        {
                            failedSocketMeshList.Add(meshMaterial.Mesh);
                        }
                    }
                }
            }

            // The meshes are merged into one index and vertex set, and edgeTriPairs is returned
            // alongside them.
            CM2Util.Misc.CleanConcat(failedSocketMeshList, out var indices, out var vertices, out KeyedHashset<int, int> edgeTriPairs);

            var failedSocketSurfaceTris = new List<IndexTriangle>();
            // A merged triangle is kept only when its key in edgeTriPairs maps to exactly one
            // entry. If either output is null, no triangle is kept.
            if (edgeTriPairs != null && indices != null)
            {
                foreach (var edgeTriPair in edgeTriPairs)
                {
                    var edgeToTriIDs = edgeTriPair.Key;
                    var triIndices = edgeTriPair.Value;
                    if (triIndices != null && triIndices.Count == 1)
                    {
                        failedSocketSurfaceTris.Add(indices[edgeToTriIDs]);
                    }
                }
            }
            // Without vertices, the socket becomes a surface built from an empty mesh list.
            if (vertices != null)
            {
                var socketMeshList = new List<Mesh>() { new Mesh(vertices, failedSocketSurfaceTris) };
                _failedSocketSurface = new SocketSurface(socketMeshList);
            }
            else
            {
                _failedSocketSurface = new SocketSurface(new List<Mesh>());
            }
        }

        /// <summary>
        /// Squared distances are compared so that the square root is taken only once, at the end.
        /// For example, hits at squared distances 4 and 9 give a depth of 3.
        /// </summary>
        public double ComputeFailedDepth(IEnumerable<Mesh> freeFaceMeshes, bool isMetric)
        {
            double maxFailureDepthSquared = 0;
            Point3D v1 = null, v2 = null, v3 = null;
            foreach (var mesh in freeFaceMeshes)
            {
                foreach (var triangle in mesh.Triangles)
                {
                    var discretizer = new KinematicEngine.ExternalForces.EqualAreaTriangleDiscretizer(0.5);
                    discretizer.ComputeTriangleDiscretizations(mesh.Vertices[triangle.V1], mesh.Vertices[triangle.V2], mesh.Vertices[triangle.V3]);
                    for (int i = 0; i < discretizer.GetNumTriangles(); ++i)
                    {
                        discretizer.GetTriangleVertices(i, ref v1, ref v2, ref v3);
                        var normalDistanceSquared = _failedSocketSurface.GetMaxNormalDistanceSquaredFromTriangle(v1, v2, v3);
                        maxFailureDepthSquared = Math.Max(maxFailureDepthSquared, normalDistanceSquared);
                    }
                }
            }

            // Zero covers both the case of no hits at all and the case where every hit lies at the
            // centroid itself; both are reported as NO_VALID_FAILURE_DEPTH.
            if (maxFailureDepthSquared == 0)
            {
                return NO_VALID_FAILURE_DEPTH;
            }

            return Math.Sqrt(maxFailureDepthSquared);
        }
    }

    /// <summary>
    /// The constructor merges the meshes into one index and point set and builds the R-tree over
    /// them. Queries then read the triangles from m_mts and the points from m_pts.
    /// </summary>
    public class SocketSurface : KinematicEngine.RTree.RTreeSurface3D
    {
        public SocketSurface(IEnumerable<Mesh> socketMeshes)
        {
            CM2Util.Misc.Concat(socketMeshes, out var indices, out var pts);
            BuildRTree(indices, pts);
        }
        /// <summary>
        /// The R-tree supplies candidate triangles along the ray, and each candidate gets an exact
        /// ray-triangle test. The largest squared distance from centroid to hit is returned, or 0
        /// when nothing is hit.
        /// </summary>
        public double GetMaxNormalDistanceSquaredFromTriangle(Point3D originTriV1, Point3D originTriV2, Point3D originTriV3)
        {
            double maxNormalDistanceSquared = 0;
            var centroid = Triangle.Centroid(originTriV1, originTriV2, originTriV3);
            // The normal's sign follows the vertex winding, so reversing the vertex order flips
            // the direction the query looks.
            var normal = Vector3D.Cross(originTriV3 - originTriV2, originTriV2 - originTriV1);
            normal.Normalize();
            RFC.Vector3 intersectionPt = default(RFC.Vector3);
            foreach (var hitIndex in GetRTreeHitsAlongRay(centroid, normal))
            {
                var tri = m_mts[hitIndex];
                var hasIntersection = ray_triangle_and_collinear(centroid.to_vector3(), normal.to_vector3(),
                    m_pts[tri.V1].to_vector3(),
                    m_pts[tri.V2].to_vector3(),
                    m_pts[tri.V3].to_vector3(),
                    ref intersectionPt);
                // Candidates that fail the exact test do not count, even though the R-tree
                // returned them.
                if (hasIntersection)
                    maxNormalDistanceSquared = Math.Max(Point3D.DistanceSquared(centroid, intersectionPt.to_point3d()), maxNormalDistanceSquared);

            }

            return maxNormalDistanceSquared;
        }
    }
}
