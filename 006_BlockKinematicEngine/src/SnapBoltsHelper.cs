using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using IGLUtil;
using RFC;
using Rectangle = Rocscience.RTree.Rectangle;

namespace BlockKinematicEngine
{
    /// <summary>
    /// Snaps bolts onto a meshed surface. It returns new bolt geometry, and a bolt keeps its
    /// original length and direction after snapping.
    /// </summary>
    public class SnapBoltsHelper
    {
        /// <summary>
        /// R-tree over the triangles of one mesh. Box hits from the tree pick the candidate
        /// triangles, and only those are tested against the bolt ray.
        /// </summary>
        public class SnapBoltsRTree : KinematicEngine.RTree.RTreeSurface3D
        {
            private readonly IList<IndexTriangle> _mts;
            private readonly IList<Point3D> _pts;

            public SnapBoltsRTree(Mesh mesh)
            {
                _pts = mesh.Vertices;
                _mts = mesh.Triangles;

                Mesh = mesh;
                // The vertex and triangle lists must be set before the tree is built, because the
                // hit indexes returned later index into this triangle list.
                BuildRTree(_mts, _pts);
            }

            /// <summary>
            /// Casts a ray from newStartPoint along boltVector through every triangle whose box
            /// meets extendedBolt. It keeps the hit nearest to oldStartPoint. If nothing is hit,
            /// intersectionPoint stays null and distance stays double.MaxValue.
            /// </summary>
            public void GetBoltBlockIntersection(Rectangle extendedBolt, Point3D oldStartPoint, Point3D newStartPoint,
                Vector3D boltVector, out Point3D intersectionPoint, out double distance, bool performExternalNormalAndBoltDirectionCheck = true)
            {
                // The extended box can reach triangles of neighbouring blocks. Keeping the
                // smallest distance makes the nearest hit win, whatever order the tree returns its
                // hits in.
                distance = double.MaxValue; // need to record distance because of extended bolt, will likely intersect other blocks
                intersectionPoint = null;
                int[] indexes = GetRTreeHitsBox(extendedBolt);
                for (int i = 0; i < indexes.Length; i++)
                {
                    IndexTriangle indexTriangle = m_mts[indexes[i]];
                    Vector3 v1 = m_pts[indexTriangle.V1].to_vector3();
                    Vector3 v2 = m_pts[indexTriangle.V2].to_vector3();
                    Vector3 v3 = m_pts[indexTriangle.V3].to_vector3();
                    if (ray_triangle_and_collinear_intersection_type(
                            newStartPoint.to_vector3(),
                            boltVector.to_vector3(), v1, v2, v3,
                            out Vector3 planePoint) != RFCIntersection.RayTriangleIntersectionType.None)
                    {
                        // With the check on, a hit counts only when the triangle normal points
                        // against the bolt direction (dot product below zero). Faces the bolt
                        // leaves through are ignored, as are faces parallel to it (dot product
                        // exactly zero).
                        if (performExternalNormalAndBoltDirectionCheck)
                        {
                            if (Vector3D.Dot(ComputeTriangleNormal(m_pts[indexTriangle.V1], m_pts[indexTriangle.V2], m_pts[indexTriangle.V3]), boltVector) < 0)
                            {
                                UpdateIntersectionPoint(oldStartPoint, planePoint.to_point3d(), ref intersectionPoint, ref distance);
                            }
                        }
                        else
                        {
                            UpdateIntersectionPoint(oldStartPoint, planePoint.to_point3d(), ref intersectionPoint, ref distance);
                        }

                    }
                }
            }


            /// <summary>
            /// Distances are measured from the original start, not from the scaled start the ray
            /// was cast from. On a tie (&lt;=), the later candidate replaces the earlier one.
            /// </summary>
            private static void UpdateIntersectionPoint(Point3D oldStartPoint, Point3D candidatePoint, ref Point3D intersectionPoint, ref double distance)
            {
                double d = Point3D.Distance(oldStartPoint, candidatePoint);
                if(d <= distance)
                {
                    distance = d;
                    intersectionPoint = candidatePoint;
                }
            }

            public Mesh Mesh { get; set; }

            /// <summary>
            /// The i-th triangle (the triangle v1, v2 and v3 vertices compose) is intersected
            /// by the ray defined by (origin,direction_normalized). point_of_intersection is
            /// the intersection point. When the ray is on the same plane of the triangle (but
            /// intersect the triangle only in one point, then that point is returned.
            /// point_of_intersection is undefined otherwise.
            /// </summary>
            /// <param name="origin">The origin point of the 3D parametric ray.</param>
            /// <param name="direction_normalized">The direction of the 3D parametric ray.</param>
            /// <param name="v0">The first vertex defining the triangle</param>
            /// <param name="v1">The second vertex defining the triangle</param>
            /// <param name="v2">The third vertex defining the triangle</param>
            /// <param name="point_of_intersection">Intersection point between the ray and the plane defined by the triangle</param>
            /// <param name="epsilon">Tolerance when the ray is parallel to the plane. Defaults to 1e-9.</param>
            /// <returns>
            /// <para>None if the ray does not hit the triangle.</para>
            /// <para>CoplanarIntersection if the ray origin lies on the triangle.</para>
            /// <para>CollinearIntersection if the ray lies in the plane of the triangle and hits it.</para>
            /// <para>IntersectionWithTriangle otherwise.</para>
            /// </returns>
            public static RFCIntersection.RayTriangleIntersectionType ray_triangle_and_collinear_intersection_type(Vector3 origin,
                Vector3 direction_normalized,
                Vector3 v0, Vector3 v1, Vector3 v2, out Vector3 point_of_intersection, double epsilon = 1e-09)
            {
                // The ordinary hit is tried first. The coplanar and collinear cases below are only
                // reached when it fails.
                point_of_intersection = default;
                var x = RFCIntersection.ray_triangle(origin, direction_normalized, v0, v1, v2, ref point_of_intersection, epsilon);
                if (x)
                {
                    return RFCIntersection.RayTriangleIntersectionType.IntersectionWithTriangle;
                }

                // Unnormalized triangle normal, used only to test whether the ray origin lies in
                // the triangle's plane.
                var n = (v1 - v0).cross(v2 - v0);
                var p = RFCIntersection.point_plane(origin, n, v0, epsilon);
                if (p == false)
                {
                    //No intersection
                    return RFCIntersection.RayTriangleIntersectionType.None;
                }

                // The origin lies in the plane. If it is also inside the triangle, the origin
                // itself is the hit.
                var pt = RFCIntersection.point_triangle_assume_coplanar(origin, v0, v1, v2, epsilon);
                if (pt)
                {
                    point_of_intersection = origin;
                    return RFCIntersection.RayTriangleIntersectionType.CoplanarIntersection;
                }

                // Last case: the origin is in the plane but outside the triangle, so the ray must
                // cross the triangle within that plane.
                var xt = RFCIntersection.ray_triangle_assume_collinear(origin, direction_normalized, v0, v1, v2, ref point_of_intersection, epsilon);
                if (!xt)
                {
                    return RFCIntersection.RayTriangleIntersectionType.None;
                }

                return RFCIntersection.RayTriangleIntersectionType.CollinearIntersection;
            }
        }

        /// <summary>
        /// Extends the start backwards by scaleFactor percent of the bolt length, and the end
        /// forwards too if scaleEnd is set. Example: start (0,0,0), end (10,0,0) and factor 20 give
        /// a new start of (-2,0,0); with scaleEnd the new end is (12,0,0).
        /// </summary>
        public static void ScaleBolt(Point3D start, Point3D end, double scaleFactor, out Point3D newStart, out Point3D newEnd, bool scaleEnd = false)
        {
            if(start == null || end == null)
            {
                throw new ArgumentNullException("Input cannot be null.");
            }
            if(scaleFactor < 0 || scaleFactor > 100)
            {
                throw new ArgumentOutOfRangeException("scaleFactor", "Scale factor must be between 0 and 100.");
            }

            // Update bolt
            double boltRadiusFactor = scaleFactor / 100.0;
            double xDist = end.X - start.X;
            double yDist = end.Y - start.Y;
            double zDist = end.Z - start.Z;
            newStart = new Point3D(
                start.X - boltRadiusFactor * xDist,
                start.Y - boltRadiusFactor * yDist,
                start.Z - boltRadiusFactor * zDist
            );
            if(scaleEnd)
            {
                newEnd = new Point3D(
                    end.X + boltRadiusFactor * xDist,
                    end.Y + boltRadiusFactor * yDist,
                    end.Z + boltRadiusFactor * zDist
                );
            }
            else
            {
                // Without scaleEnd, the same end instance is returned rather than a copy.
                newEnd = end;
            }
        }

        /// <summary>
        /// Updates the provided imported bolt data based on a specified scale factor, snapping method, 
        /// and the provided surface (as an RTree).
        /// </summary>
        /// <param name="surfaceRTree">The RTree structure representing the surface.</param>
        /// <param name="boltData">The initial bolt data to be updated.</param>
        /// <param name="scaleFactor">The scale factor to be applied to the bolt data. Should be between 0 and 100.</param>
        /// <param name="method">The snapping method to be used, determining how the bolts are adjusted.</param>
        /// <param name="snappingLocationFoundLog">A list containing log for each snapped bolt. If the snapping location was found, the value is true, otherwise false</param>
        /// <param name="removeNonIntersectingBolts">If this is true, then bolts that do not hit the surface will be removed (will not return the old bolt in the list)</param>
        /// <param name="performExternalNormalAndBoltDirectionCheck">If this is true, external normals are evaluated and bolt intersection must also be away from the normal if using bolt direction method. Otherwise, internal normals do not matter.</param>
        /// <returns>A list of updated bolt geometry data after applying the specified method and scale factor.</returns>
        public static List<RFC.Bolts.ImportedBoltGeometryData> UpdateImportedBoltData(SnapBoltsRTree surfaceRTree, IEnumerable<RFC.Bolts.ImportedBoltGeometryData> boltData, double scaleFactor, SnapBoltsType method, out List<bool> snappingLocationFoundLog, bool removeNonIntersectingBolts = false, bool performExternalNormalAndBoltDirectionCheck = true)
        {
            // Snaps each bolt. A snap is accepted only if the snap point lies within scaleFactor
            // percent of the bolt length from the original start. Example: a 10 m bolt with factor
            // 20 allows 2 m. The log gets exactly one entry per input bolt, in order, even when
            // removed bolts leave newBolts shorter.
            if (surfaceRTree == null || surfaceRTree.Mesh == null || boltData == null)
            {
                throw new ArgumentNullException("Input cannot be null.");
            }
            if (scaleFactor < 0 || scaleFactor > 100)
            {
                throw new ArgumentOutOfRangeException("scaleFactor", "Scale factor must be between 0 and 100.");
            }

            Mesh surface = surfaceRTree.Mesh;
            snappingLocationFoundLog = new List<bool>();
            List<RFC.Bolts.ImportedBoltGeometryData> newBolts = new List<RFC.Bolts.ImportedBoltGeometryData>();
            foreach (var bolt in boltData)
            {
                // Update bolt
                Point3D oldStart = new Point3D(bolt.StartX, bolt.StartY, bolt.StartZ);
                Point3D oldEnd = new Point3D(bolt.EndX, bolt.EndY, bolt.EndZ);
                double distanceOrig = oldStart.DistanceTo(oldEnd);
                double scalePercentDecimal = scaleFactor / 100.0;
                double distanceCheck = scalePercentDecimal * distanceOrig;
                // Normalize is applied to the direction. The accepted end is rebuilt from it, so a
                // snapped bolt keeps its original length.
                Vector3D boltDirectionRaw = Vector3D.Subtract(oldEnd, oldStart);
                boltDirectionRaw.Normalize();
                // Get snap location
                Point3D intersection = null;
                if(method == SnapBoltsType.ClosestPoint)
                {
                    // Closest-point snapping looks only at the start point, ignoring the bolt
                    // direction and the normal check.
                    ClosestPointsUtility.FindClosestPoints(surface, new List<Point3D>() { oldStart }, out IList<Point3D> closestPointsBolts);
                    intersection = closestPointsBolts.FirstOrDefault();
                }
                else if(method == SnapBoltsType.BoltDirection)
                {
                    // Scale bolt to ensure there is no loss in precision (small positive value computed where it should be zero).
                    SnapBoltsHelper.ScaleBolt(oldStart, oldEnd, scaleFactor, out Point3D newStart, out Point3D newEnd);
                    // The Rectangle argument order is minX, minY, maxX, maxY, then minZ, maxZ,
                    // which is not the usual min-then-max grouping per axis.
                    var extendedBolt = new Rectangle(
                        Math.Min(newStart.X, newEnd.X),
                        Math.Min(newStart.Y, newEnd.Y),
                        Math.Max(newStart.X, newEnd.X),
                        Math.Max(newStart.Y, newEnd.Y),
                        Math.Min(newStart.Z, newEnd.Z),
                        Math.Max(newStart.Z, newEnd.Z)
                        );
                    Point3D intersectionPoint;
                    double distance;
                    surfaceRTree.GetBoltBlockIntersection(extendedBolt, oldStart, newStart, boltDirectionRaw, out intersectionPoint, out distance, performExternalNormalAndBoltDirectionCheck);
                    intersection = intersectionPoint;
                }

                // Store new data
                if (intersection != null
                    && Point3D.Distance(oldStart, intersection) <= distanceCheck)
                {
                    // The new start is the snap point. The end is placed one original bolt length
                    // along the original direction.
                    newBolts.Add(new RFC.Bolts.ImportedBoltGeometryData(
                        intersection.X, intersection.Y, intersection.Z,
                        intersection.X + boltDirectionRaw.X * distanceOrig, intersection.Y + boltDirectionRaw.Y * distanceOrig, intersection.Z + boltDirectionRaw.Z * distanceOrig
                        ));
                    snappingLocationFoundLog.Add(true);
                }
                else if (!removeNonIntersectingBolts)
                {
                    // Unsnapped bolts are copied through unchanged, and the log records false.
                    newBolts.Add(new RFC.Bolts.ImportedBoltGeometryData(
                        bolt.StartX, bolt.StartY, bolt.StartZ,
                        bolt.EndX, bolt.EndY, bolt.EndZ
                        ));
                    snappingLocationFoundLog.Add(false);
                }
                else
                {
                    snappingLocationFoundLog.Add(false);
                }
            }
            return newBolts;
        }


        /// <summary>
        /// Single-bolt form of UpdateImportedBoltData. The normal check is always on here. A failed
        /// snap returns the input instances unchanged.
        /// </summary>
        public static void UpdateBoltData(SnapBoltsRTree surfaceRTree, Point3D oldStart, Point3D oldEnd, double scaleFactor, SnapBoltsType method, out Point3D newStart, out Point3D newEnd)
        {
            if (surfaceRTree == null || surfaceRTree.Mesh == null || oldStart == null || oldEnd == null)
            {
                throw new ArgumentNullException("Input cannot be null.");
            }
            if (scaleFactor < 0 || scaleFactor > 100)
            {
                throw new ArgumentOutOfRangeException("scaleFactor", "Scale factor must be between 0 and 100.");
            }

            Mesh surface = surfaceRTree.Mesh;
            // Update bolt
            Point3D originalStart = oldStart;
            Point3D originalEnd = oldEnd;
            double distanceOrig = originalStart.DistanceTo(originalEnd);
            double scalePercentDecimal = scaleFactor / 100.0;
            double distanceCheck = scalePercentDecimal * distanceOrig;
            Vector3D boltDirectionRaw = Vector3D.Subtract(originalEnd, originalStart);
            boltDirectionRaw.Normalize();
            // Get snap location
            Point3D intersection = null;
            if (method == SnapBoltsType.ClosestPoint)
            {
                ClosestPointsUtility.FindClosestPoints(surface, new List<Point3D>() { oldStart }, out IList<Point3D> closestPointsBolts);
                intersection = closestPointsBolts.FirstOrDefault();
            }
            else if (method == SnapBoltsType.BoltDirection)
            {
                // Scale bolt to ensure there is no loss in precision (small positive value computed where it should be zero).
                SnapBoltsHelper.ScaleBolt(originalStart, originalEnd, scaleFactor, out Point3D newStart_future, out Point3D newEnd_future);
                var extendedBolt = new Rectangle(
                    Math.Min(newStart_future.X, newEnd_future.X),
                    Math.Min(newStart_future.Y, newEnd_future.Y),
                    Math.Max(newStart_future.X, newEnd_future.X),
                    Math.Max(newStart_future.Y, newEnd_future.Y),
                    Math.Min(newStart_future.Z, newEnd_future.Z),
                    Math.Max(newStart_future.Z, newEnd_future.Z)
                    );
                surfaceRTree.GetBoltBlockIntersection(extendedBolt, originalStart, newStart_future, boltDirectionRaw, out Point3D intersectionPoint, out double _);
                intersection = intersectionPoint;
            }
            // Store new data
            if (intersection != null
                && Point3D.Distance(originalStart, intersection) <= distanceCheck)
            {
                newStart = new Point3D(intersection.X, intersection.Y, intersection.Z);
                newEnd = new Point3D(intersection.X + boltDirectionRaw.X * distanceOrig,
                                     intersection.Y + boltDirectionRaw.Y * distanceOrig,
                                     intersection.Z + boltDirectionRaw.Z * distanceOrig);
            }
            else
            {
                newStart = oldStart;
                newEnd = oldEnd;
            }
        }

        public enum SnapBoltsType
        {
            ClosestPoint,
            BoltDirection,
        }

        /// <summary>
        /// Gives the unit normal of (v2-v1)×(v3-v1), so its sign follows the winding order of the
        /// triangle's vertices.
        /// </summary>
        private static Vector3D ComputeTriangleNormal(Point3D v1, Point3D v2, Point3D v3)
        {
            // Compute edge vectors
            Vector3D edge1 = Vector3D.Subtract(v2, v1);
            Vector3D edge2 = Vector3D.Subtract(v3, v1);

            // Compute cross product (normal vector)
            Vector3D normal = Vector3D.Cross(edge1, edge2);

            // Normalize the normal vector
            normal.Normalize();
            return normal;
        }


    }
}
