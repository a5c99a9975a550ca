/*
 * Builds Rocscience R-trees over points or mesh triangles and runs tolerance-based lookups on
 * them: matching points, finding triangles that contain a point, classifying a point as a vertex,
 * edge or face hit, and finding overlapping triangles between two meshes. Every tree stores
 * integer indices under padded axis-aligned boxes, so each query first gathers box hits and then
 * filters them with an exact distance or geometric test. A caller builds a tree once with a
 * BuildTree overload and then passes that tree together with the same point and triangle lists it
 * was built from, because the stored values are only indices into those lists. The batch methods
 * run one independent search per input in parallel, and each search writes only its own result
 * entry.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;
using devDept.Geometry;
using devDept.Eyeshot.Entities;
using Rocscience.RTree;
using EntityOperators;

namespace BlockEngineGeometry
{
    public class RTreeUtility
    {
        /// <summary>
        /// Default tolerance, used both as box padding and as the match distance.
        /// </summary>
        public const double POINT_DISTANCE = 1e-6;
        private const string find_point_error_msg = "pt(s) not found";

        /// <summary>
        /// Returns a cube of half-width tol centred on the point, or null for a null point; the
        /// Rectangle arguments take X and Y bounds first and Z bounds last.
        /// </summary>
        public static Rocscience.RTree.Rectangle PointToRect(Point3D pt, double tol = POINT_DISTANCE)
        {
            Rocscience.RTree.Rectangle rect = null;
            if (pt != null)
            {
                rect = new Rocscience.RTree.Rectangle(pt.X - tol, pt.Y - tol, pt.X + tol, pt.Y + tol, pt.Z - tol, pt.Z + tol);
            }
            return rect;
        }

        /// <summary>
        /// Pads the bounding box of all the points by tol on every side, so a degenerate input such
        /// as a flat or axis-aligned triangle still yields a box with nonzero extent.
        /// </summary>
        public static Rocscience.RTree.Rectangle PointsToRect(IList<Point3D> pts, double tol = POINT_DISTANCE)
        {
            Rocscience.RTree.Rectangle rect = null;
            if (pts != null)
            {
                Point3D min, max;
                devDept.Geometry.Utility.BoundingBox(pts, out min, out max);
                rect = BoxToRect(min, max, tol);
            }
            return rect;
        }

        public static Rocscience.RTree.Rectangle BoxToRect(Point3D min, Point3D max, double tol = POINT_DISTANCE)
        {
            Rocscience.RTree.Rectangle rect = null;
            if (min != null && max != null)
            {
                rect = new Rocscience.RTree.Rectangle(min.X - tol, min.Y - tol, max.X + tol, max.Y + tol, min.Z - tol, max.Z + tol);
            }
            return rect;
        }

        /// <summary>
        /// Lifts the 2D points to Z = 0 and indexes them exactly like a 3D mesh.
        /// </summary>
        public static RTree<int> BuildTree2D(IList<IndexTriangle> mts, IList<Point2D> pts)
        {
            if (mts == null || pts == null)
            {
                return null;
            }

            return BuildTree(mts, pts.Select(pt => new Point3D(pt.X, pt.Y, 0)).ToArray());
        }

        public static RTree<int> BuildTree(IList<IndexTriangle> mts, IList<Point3D> pts)
        {
            return BuildTree(mts, mts == null ? null : Enumerable.Range(0, mts.Count), pts);
        }
        /// <summary>
        /// Each stored value is the triangle's index in mts, not its position in mtids. Ids outside
        /// mts, null triangles and triangles with any vertex index outside pts are skipped
        /// silently. Boxes are always padded by POINT_DISTANCE.
        /// </summary>
        public static RTree<int> BuildTree(IList<IndexTriangle> mts, IEnumerable<int> mtids, IList<Point3D> pts)
        {
            if (mts == null || mtids == null || pts == null)
            {
                return null;
            }

            var tree = new RTree<int>();
            foreach (int mtid in mtids.Where(mtid => mts.IsValidIndex(mtid)))
            {
                IndexTriangle mt = mts[mtid];
                if (mt != null && pts.IsValidIndex(mt.V1, mt.V2, mt.V3))
                {
                    Rocscience.RTree.Rectangle rect = PointsToRect(new Point3D[] { pts[mt.V1], pts[mt.V2], pts[mt.V3] }, POINT_DISTANCE);
                    if (rect != null)
                    {
                        tree.Add(rect, mtid);
                    }
                }
            }

            return tree;
        }

        public static RTree<int> BuildTree(Mesh mesh)
        {
            RTree<int> tree = null;
            if (mesh != null)
            {
                tree = BuildTree(mesh.Triangles, mesh.Vertices);
            }
            return tree;
        }

        public static RTree<int> BuildTree(IList<Point3D> pts, bool unique = false, double tol = POINT_DISTANCE)
        {
            IList<Point3D> distinct = null;
            return BuildTree(pts, out distinct, unique, tol);
        }

        /// <summary>
        /// Builds a point tree whose values index into the returned distinct list, not into pts.
        /// Null or empty input returns a null tree and a null distinct. Null points are left out.
        /// </summary>
        public static RTree<int> BuildTree(IList<Point3D> pts, out IList<Point3D> distinct, bool unique = false, double tol = POINT_DISTANCE)
        {
            RTree<int> tree = null;
            distinct = null;
            if (pts != null && pts.Count > 0)
            {
                // In unique mode the library dedupe runs first, and the FindPoint check below then
                // also merges points that lie closer than tol but are not exact duplicates.
                IList<Point3D> reduced = unique ? devDept.Geometry.Utility.GetUniqueVertices(pts) : pts;
                tree = new RTree<int>();
                distinct = new List<Point3D>();
                for (int i = 0; i < reduced.Count; i++)
                {
                    Point3D pt = reduced[i];
                    if (RTreeUtility.PointToRect(pt, tol) is Rocscience.RTree.Rectangle rect)
                    {
                        // The tree values index into distinct, so the duplicate lookup reads
                        // distinct.
                        if (!unique || RTreeUtility.FindPoint(tree, pt, distinct, true, false, tol) == -1)
                        {
                            // The value is taken as distinct.Count before the point is appended,
                            // so the tree value and the list position stay equal.
                            tree.Add(rect, distinct.Count);
                            distinct.Add(pt);
                        }
                    }
                }
            }

            return tree;
        }
        /// <summary>
        /// Returns the index of a stored point closer than tol, or -1 if there is none. Candidates
        /// come from a box of half-width POINT_DISTANCE around pt. With stop_when_found the first
        /// candidate within tol is returned, which need not be the nearest. Otherwise every
        /// candidate is checked and the nearest one wins.
        /// </summary>
        public static int FindPoint(RTree<int> tree, Point3D pt, IList<Point3D> pts, bool stop_when_found = true, bool assert_when_not_found = false, double tol = POINT_DISTANCE)
        {
            int nearest = -1;
            if (tree != null && pt != null && pts != null)
            {
                if (PointToRect(pt) is Rocscience.RTree.Rectangle rect)
                {
                    List<int> intersects = tree.Intersects(rect);
                    double nearest_dist = double.MaxValue;
                    foreach (int tree_pt in intersects)
                    {
                        // pts must be the list the tree values index into, or this lookup reads
                        // the wrong point.
                        double dist = pt.AbsDist(pts[tree_pt]);
                        if (dist < tol)
                        {
                            if (nearest_dist > dist)
                            {
                                nearest_dist = dist;
                                nearest = tree_pt;
                            }
                            if (stop_when_found)
                            {
                                break;
                            }
                        }
                    }
                }
            }

            return nearest;
        }
        /// <summary>
        /// Builds a deduplicated tree over pts and looks up each input point in it. The returned
        /// indices refer to that internal deduplicated list, which is not returned to the caller,
        /// rather than to positions in pts.
        /// </summary>
        public static List<int> FindPoints(IList<Point3D> input, IList<Point3D> pts, bool stop_when_found = true, bool assert_when_not_found = false, double tol = POINT_DISTANCE)
        {
            List<int> found = null;
            if (input != null && pts != null)
            {
                IList<Point3D> distinctPts;
                found = FindPoints(RTreeUtility.BuildTree(pts, out distinctPts, true, POINT_DISTANCE), input, distinctPts, stop_when_found, assert_when_not_found, tol);
            }
            return found;
        }

        /// <summary>
        /// The result has one entry per input point, in input order, with -1 where no match was
        /// found.
        /// </summary>
        public static List<int> FindPoints(RTree<int> tree, IList<Point3D> input, IList<Point3D> pts, bool stop_when_found = true, bool assert_when_not_found = false, double tol = POINT_DISTANCE)
        {
            List<int> found = null;
            if (tree != null && input != null && pts != null)
            {
                bool not_found = false;
                found = new List<int>();
                foreach (Point3D pt in input)
                {
                    int idx = RTreeUtility.FindPoint(tree, pt, pts, stop_when_found, assert_when_not_found, tol);
                    not_found |= idx == -1;
                    found.Add(idx);
                }
            }
            return found;
        }

        /// <summary>
        /// Treats the first three points as the triangle and tests every later point against it, so
        /// at least four points are needed. The points are projected into the plane's 2D frame and
        /// rounded first. For example, with 6 digits 0.12345678 becomes 0.123457, so coordinates
        /// that differ only beyond that digit count as equal.
        /// </summary>
        public static bool ArePointsInTriangle(IList<Point3D> pts, Plane plane, double tol = POINT_DISTANCE, int rounding_off_digits = 6, bool strictly_inside = false, bool in_plane_check = true)
        {
            if (pts == null || pts.Count < 4 || plane == null)
            {
                return false;
            }

            if (in_plane_check)
            {
                // Null points are not checked here; they are dropped during projection below.
                if (!pts.Where(pt => pt != null).All(pt => Math.Abs((pt.DistanceTo(plane))) < tol))
                {
                    return false;
                }
            }

            var converted = new List<Point2D>();
            foreach (Point3D pt in pts)
            {
                if (plane.Project(pt) is Point2D pt2D)
                {
                    var rounded_x = Math.Round(pt2D.X, rounding_off_digits);
                    var rounded_y = Math.Round(pt2D.Y, rounding_off_digits);
                    pt2D = new Point2D(rounded_x, rounded_y);
                    converted.Add(pt2D);
                }
            }

            // Projections that produce no Point2D are dropped, so this checks the count again
            // after conversion.
            if (converted.Count < 4)
            {
                return false;
            }

            var converted_set = new Point2D[] { converted[0], converted[1], converted[2] };
            // A point on an edge or vertex passes unless strictly_inside is set, which accepts
            // only the Inside coincidence type.
            return converted.Skip(3).All(pt => (MeshUtility.IsPointInsideOrOnTriangle(pt, converted_set, out MeshUtility.CoincidenceType coin, tol) && (!strictly_inside || coin == MeshUtility.CoincidenceType.Inside)));
        }

        /// <summary>
        /// Returns null if an input is null or if the box around pt hits no triangle. Otherwise it
        /// returns the hit triangles that contain pt within tol after projection into each
        /// triangle's own plane, and that set may be empty. Ids in indices_excluded are skipped.
        /// With stop_when_found the loop ends at the first containing triangle.
        /// </summary>
        public static HashSet<int> CoincidentMTsAtPoint(Point3D pt, RTree<int> tree, IList<Point3D> mt_pts, IList<IndexTriangle> mt_indices, bool stop_when_found = true, double tol = POINT_DISTANCE, int roundoff_digits = 6, bool strictly_inside = false, HashSet<int> indices_excluded = null)
        {
            HashSet<int> contained_indices = null;
            if (pt != null && tree != null && mt_indices != null && mt_pts != null)
            {
                var rect_pt = PointToRect(pt, tol);

                var intsect = tree.Intersects(rect_pt);
                if (intsect == null)
                {
                    return contained_indices;
                }
                if (intsect.Count == 0)
                {
                    return contained_indices;
                }

                contained_indices = new HashSet<int>();
                foreach (int mtid in intsect)
                {
                    if (indices_excluded == null || !indices_excluded.Contains(mtid))
                    {
                        var mt = mt_indices[mtid];
                        // pt goes fourth because ArePointsInTriangle reads the first three points
                        // as the triangle.
                        var mt_set = new Point3D[] { mt_pts[mt.V1], mt_pts[mt.V2], mt_pts[mt.V3], pt };
                        var plane = new Plane(mt_pts[mt.V1], mt_pts[mt.V2], mt_pts[mt.V3]);
                        if (ArePointsInTriangle(mt_set, plane, tol, roundoff_digits, strictly_inside))
                        {
                            if (mtid != -1)
                            {
                                contained_indices.Add(mtid);
                            }
                            if (stop_when_found)
                            {
                                break;
                            }
                        }
                    }
                }
            }
            return contained_indices;
        }

        /// <summary>
        /// Gives one result per input point, in input order. The parallel searches share only
        /// read-only inputs and each one assigns its own entry's Index.
        /// </summary>
        public static List<PointToCoincidentMTidx> CoincidentMTsAtPoint(IList<Point3D> pts, RTree<int> tree, IList<Point3D> mpts, IList<IndexTriangle> mts, bool stop_when_found = true, double tol = POINT_DISTANCE, int roundoff_digits = 6, bool strictly_inside = false, HashSet<int> indices_excluded = null)
        {
            List<PointToCoincidentMTidx> coincidences = null;
            if (pts != null)
            {
                coincidences = new List<PointToCoincidentMTidx>();
                foreach (Point3D pt in pts)
                {
                    coincidences.Add(new PointToCoincidentMTidx(pt));
                }

                Parallel.ForEach(coincidences, one_point => one_point.Index = CoincidentMTsAtPoint(one_point.Data, tree, mpts, mts, stop_when_found, tol, roundoff_digits, strictly_inside, indices_excluded));
            }
            return coincidences;
        }


        /// <summary>
        /// Finds the triangles of mts that overlap the triangle given by test_pts. The query box is
        /// the padded bounding box of test_pts. An empty hit list gives an empty set here, whereas
        /// CoincidentMTsAtPoint returns null in that case.
        /// </summary>
        public static HashSet<int> OverlappingMTsAtMT(IList<Point3D> test_pts, RTree<int> tree, IList<Point3D> pts, IList<IndexTriangle> mts, double search_size, bool stop_when_found = true, double tol = RTreeUtility.POINT_DISTANCE, HashSet<int> indices_excluded = null)
        {
            HashSet<int> mts_idx = null;
            if (test_pts != null && tree != null && pts != null && mts != null)
            {
                List<int> intsect = tree.Intersects(PointsToRect(test_pts, tol));
                if (intsect == null)
                {
                    return null;
                }

                mts_idx = new HashSet<int>();
                foreach (int mtid in intsect)
                {
                    if (indices_excluded == null || !indices_excluded.Contains(mtid))
                    {
                        if (MeshUtility.AreOverlappingTriangles(MeshUtility.Vert.GetPoints(mts[mtid], pts), test_pts, search_size, null, null, tol))
                        {
                            mts_idx.Add(mtid);
                            if (stop_when_found)
                            {
                                break;
                            }
                        }
                    }
                }
            }

            return mts_idx;
        }

        /// <summary>
        /// Classifies pt from the most specific case to the least: a mesh vertex, then a point on a
        /// triangle edge, then a point on a face. If update_pt is set, pt is moved in place onto
        /// the matched vertex, edge point or face point.
        /// </summary>
        public static CoincidentGeometryType CheckCoincidentGeometryType(Point3D pt, RTree<int> tree, IList<Point3D> pts, IList<IndexTriangle> mts, bool update_pt, double tol = POINT_DISTANCE)
        {
            // Collects every containing triangle (no early stop), so the vertex and edge tests see
            // all the faces that meet at pt.
            var coincidentMTIDs = CoincidentMTsAtPoint(pt, tree, pts, mts, false, tol, 6, false, null);
            var intr_mts = coincidentMTIDs?.Select(mtid => mts[mtid])?.ToArray();
            if (MeshUtility.IsFaceVertex(pt, pts, intr_mts, out int i, tol))
            {
                if (update_pt)
                    pt.UpdateCoordinates(pts[i]);
                return CoincidentGeometryType.Vertex;
            }
            if (MeshUtility.IsOnFaceEdge(pt, pts, intr_mts, out (int, int) edgev11, out Point3D intrsect, tol))
            {
                if (update_pt)
                    pt.UpdateCoordinates(intrsect);
                return CoincidentGeometryType.Edge;
            }
            // The face test receives the full mts list, not only the coincident triangles found
            // above.
            if (MeshUtility.IsOnFace(pt, pts, mts, out int mt_idx, out Point3D mt_pt, tol))
            {
                if (update_pt)
                    pt.UpdateCoordinates(mt_pt);
                return CoincidentGeometryType.Face;
            }
            return CoincidentGeometryType.None;
        }

        /// <summary>
        /// Gives one entry per triangle of mesh a, holding the ids of the overlapping triangles of
        /// mesh b. Each parallel search collects all overlaps using POINT_DISTANCE and no
        /// exclusions, whatever is passed for stop_when_found, tol and indices_excluded.
        /// </summary>
        public static List<MTidxToCoincidentMTidx> OverlappingMTs(IList<Point3D> a_pts, IList<IndexTriangle> a_mts, RTree<int> b_tree, IList<Point3D> b_pts, IList<IndexTriangle> b_mts, double search_size, bool stop_when_found = true, double tol = RTreeUtility.POINT_DISTANCE, HashSet<int> indices_excluded = null)
        {
            List<MTidxToCoincidentMTidx> surface_mt_to_coinc_a_mts = null;
            if (a_pts == null || a_mts == null || b_tree == null || b_pts == null || b_mts == null)
            {
                return surface_mt_to_coinc_a_mts;
            }

            surface_mt_to_coinc_a_mts = new List<MTidxToCoincidentMTidx>();
            for (int i = 0; i < a_mts.Count; i++)
                surface_mt_to_coinc_a_mts.Add(new MTidxToCoincidentMTidx(i));

            Parallel.ForEach(surface_mt_to_coinc_a_mts, (one_mt) => one_mt.Index = OverlappingMTsAtMT(MeshUtility.Vert.GetPoints(a_mts[one_mt.Data], a_pts), b_tree, b_pts, b_mts, search_size, false, RTreeUtility.POINT_DISTANCE, null));
            return surface_mt_to_coinc_a_mts;
        }
    }
}
