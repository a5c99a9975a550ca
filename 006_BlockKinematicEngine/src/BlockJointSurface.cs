/*
 * Merges a block's joint meshes into one triangle set indexed by an R-tree and measures how far
 * rays cast from a given triangle travel before striking it.
 */
using System;
using System.Collections.Generic;
using CM2Util;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using KinematicEngine.RTree;
using RFC;

namespace BlockKinematicEngine
{
    public class BlockJointSurface : RTreeSurface3D
    {
        public List<IndexTriangle> Triangles;
        public List<Point3D> Vertices;

        public BlockJointSurface(IEnumerable<Mesh> jointMeshes)
        {
            // The concatenated triangles and points feed the R-tree and are also kept in the
            // public fields.
            Misc.Concat(jointMeshes, out var triangles, out var points);
            base.BuildRTree(triangles, points);
            Vertices = points;
            Triangles = triangles;
        }

        /// <summary>
        /// 计算从给定三角形面片到关节面三角片的最大法向距离平方。
        /// </summary>
        public double GetMaxNormalDistanceSquaredFromTriangle(
            Point3D originTriV1, Point3D originTriV2, Point3D originTriV3)
        {
            double max_intruded_length = 0;

            //计算块体外部面的三角形片的质心和法向单位向量
            Point3D rayStart = Triangle.Centroid(originTriV1, originTriV2, originTriV3);
            // This cross product is the negation of (V2−V1)×(V3−V1), so for a counter-clockwise
            // triangle the ray runs against its right-hand normal.
            Vector3D rayDir = Vector3D.Cross((originTriV3 - originTriV2), (originTriV2 - originTriV1));
            rayDir.Normalize();

            // The R-tree narrows the search to candidate triangles along the ray, and each
            // candidate is then tested exactly with tolerance 1e-9.
            var idxs = GetRTreeHitsAlongRay(rayStart, rayDir);

            RFC.Vector3 closest_hit = default;
            foreach (var idx in idxs)
            {
                var hitIndexTriangle = m_mts[idx];
                if (RFCIntersection.ray_triangle_and_collinear(
                        RFC.Vector3Extension.to_vector3(rayStart),
                        RFC.Vector3Extension.to_vector3(rayDir),
                        RFC.Vector3Extension.to_vector3(m_pts[hitIndexTriangle.V1]),
                        RFC.Vector3Extension.to_vector3(m_pts[hitIndexTriangle.V2]),
                        RFC.Vector3Extension.to_vector3(m_pts[hitIndexTriangle.V3]),
                        ref closest_hit,
                        1e-9))
                {
                    // Keeps the largest squared distance from the centroid to a hit; the result
                    // stays 0 when nothing is hit.
                    max_intruded_length = Math.Max(Point3D.DistanceSquared(rayStart, closest_hit.to_point3d()), max_intruded_length);
                }
            }

            return max_intruded_length;
        }
    }
}
