/*
 * Decides which blocks lie close enough to an excavation face. Blocks are grouped into adjacency
 * clusters, and the free-face meshes of the chosen excavation face type are pooled per cluster.
 * Each block is then tested by casting rays from those faces onto the block's joint surfaces. A
 * block passes when at least one ray meets its joints and no ray meets them farther than the
 * distance threshold. Passing blocks are returned, and the ids of passing and failing blocks are
 * reported in two sets.
 */
using System.Collections.Generic;
using System.Linq;
using BlockGenerator;
using CM2Util;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using KinematicEngine.ExternalForces;
using RFC;
using Point3D = devDept.Geometry.Point3D;

namespace BlockKinematicEngine
{
    public static class BlockDistanceAnalyzer
    {
        public static List<BlockDefinition> FindBlocksWithinDistanceClustered(
            IEnumerable<BlockDefinition> blockDefinitions,
            EntityOperators.Map.KeyedHashset<string, AdjacentBlockJointID>? adjacentBlocks,
            double distanceThreshold, bool isUnderground, out HashSet<string> validBlockIDs, out HashSet<string> invalidBlockIDs)
        {
            validBlockIDs = new HashSet<string>();
            invalidBlockIDs = new HashSet<string>();
            var validBlocks = new List<BlockDefinition>();

            var blockIds = blockDefinitions.Select(b => b.BlockID).ToHashSet();

            // 使用现有FindAdjacentBlocksClusters方法识别块聚类
            var clusters = BlockTheoryEngine.FindAdjacentBlocksClusters(blockDefinitions, adjacentBlocks, blockIds);

            // 对每个聚类进行验证
            foreach (var cluster in clusters)
            {
                // 获取聚类内所有块的自由面网格
                var faceType = GetFaceTypeForAnalysis(isUnderground);
                // Faces are pooled over the whole cluster, so a block without its own free face is
                // still checked against its neighbours' faces.
                var freeFaceMeshes = GetClusterFreeFaceMeshes(cluster, blockDefinitions, faceType);

                // 如果聚类没有自由面网格，跳过验证
                if (freeFaceMeshes.Count == 0)
                {
                    // A cluster with no face of this type cannot be tested, so all of its blocks
                    // are marked invalid.
                    foreach (var blockId in cluster)
                    {
                        invalidBlockIDs.Add(blockId);
                    }

                    continue;
                }

                // 对聚类中的每个块独立验证
                foreach (var blockId in cluster)
                {
                    var blockDef = blockDefinitions.FirstOrDefault(b => b.BlockID == blockId);
                    if (blockDef == null)
                    {
                        // An id in the cluster without a matching definition is reported invalid.
                        invalidBlockIDs.Add(blockId);
                        continue;
                    }

                    // 使用光线相交法验证单个块相对于聚类的自由面
                    if (IsBlockValidUsingRayIntersection(blockDef, freeFaceMeshes, distanceThreshold))
                    {
                        validBlocks.Add(blockDef);
                        validBlockIDs.Add(blockDef.BlockID);
                    }
                    else
                    {
                        invalidBlockIDs.Add(blockDef.BlockID);
                    }
                }
            }

            return validBlocks;
        }

        /// <summary>
        /// Selects the FreeFaceID2Meshes key, either the underground excavation face or the surface
        /// one.
        /// </summary>
        private static string GetFaceTypeForAnalysis(bool isUnderground)
        {
            return isUnderground ? "EXCAVATION_UNDERGROUND_FACE" : "EXCAVATION_FACE";
        }

        /// <summary>
        /// 获取整个聚类范围内所有块的自由面网格
        /// </summary>
        /// <param name="clusterBlockIds">聚类中所有块ID</param>
        /// <param name="blockDefinitions">所有块定义</param>
        /// <param name="faceType">面类型</param>
        /// <returns>聚类内所有自由面网格的集合</returns>
        public static List<Mesh> GetClusterFreeFaceMeshes(IEnumerable<string> clusterBlockIds,
            IEnumerable<BlockDefinition> blockDefinitions, string faceType)
        {
            var clusterFreeFaceMeshes = new List<Mesh>();

            foreach (var blockId in clusterBlockIds)
            {
                var blockDef = blockDefinitions.FirstOrDefault(b => b.BlockID == blockId);
                // Blocks that are missing, or have no mesh under this face type, add nothing.
                if (blockDef?.FreeFaceID2Meshes.TryGetValue(faceType, out var meshes) == true)
                {
                    clusterFreeFaceMeshes.AddRange(meshes.Select(m => m.Mesh));
                }
            }

            // 去重并返回
            return clusterFreeFaceMeshes.Distinct().ToList();
        }

        /// <summary>
        /// Pools the joint meshes of every joint id into one surface; a block without joint meshes
        /// fails at once.
        /// </summary>
        public static bool IsBlockValidUsingRayIntersection(BlockDefinition blockDef, List<Mesh> freeFaceMeshes, double distanceThreshold)
        {
            // 获取块体的所有关节面网格
            var jointMeshes = new List<Mesh>();
            foreach (var jointMeshGroup in blockDef.JointFaceID2Meshes)
            {
                jointMeshes.AddRange(jointMeshGroup.Value.Select(m => m.Mesh));
            }

            if (jointMeshes.Count == 0)
            {
                return false;
            }

            var blockJointSurface = new BlockJointSurface(jointMeshes);

            return IsBlockValidUsingRayIntersectionFromFreeFace(freeFaceMeshes, blockJointSurface, distanceThreshold);
        }

        /// <summary>
        /// Splits each free-face triangle into sub-triangles and, from each one, measures the
        /// farthest squared distance along its normal to the joint surface. Squared values are
        /// compared, so a threshold of 2 becomes 4, and a hit at distance 2.5 (6.25) rejects the
        /// block immediately. The block passes only if every sub-triangle stays within the
        /// threshold and at least one scores above zero. An empty mesh list fails.
        /// </summary>
        public static bool IsBlockValidUsingRayIntersectionFromFreeFace(List<Mesh> freeFaceMeshes, BlockJointSurface blockJointSurface, double distanceThreshold)
        {
            bool has_intersected = false;

            double distanceSquaredThreshold = distanceThreshold * distanceThreshold;

            foreach (var freeFaceMesh in freeFaceMeshes)
            {
                foreach (var triangle in freeFaceMesh.Triangles)
                {
                    EqualAreaTriangleDiscretizer triangleDiscretizer = new EqualAreaTriangleDiscretizer(0.5d);
                    triangleDiscretizer.ComputeTriangleDiscretizations(
                        freeFaceMesh.Vertices[triangle.V1], freeFaceMesh.Vertices[triangle.V2], freeFaceMesh.Vertices[triangle.V3]);

                    for (int k = 0; k < triangleDiscretizer.GetNumTriangles(); k++)
                    {
                        Point3D pOuterTriV1 = new Point3D(), pOuterTriV2 = new Point3D(), pOuterTriV3 = new Point3D();
                        triangleDiscretizer.GetTriangleVertices(k, ref pOuterTriV1, ref pOuterTriV2, ref pOuterTriV3);

                        //块体关节面围成的封闭的曲面增长区域
                        var boundDistance = blockJointSurface.GetMaxNormalDistanceSquaredFromTriangle(pOuterTriV1, pOuterTriV2, pOuterTriV3);
                        if (boundDistance > distanceSquaredThreshold)
                        {
                            return false;
                        }

                        // A zero result, which is also what no hit gives, does not count as
                        // reaching the joints.
                        if (boundDistance > 0)
                        {
                            has_intersected = true;
                        }
                    }
                }
            }

            if (!has_intersected)
            {
                return false;
            }

            return true;
        }
    }
}
