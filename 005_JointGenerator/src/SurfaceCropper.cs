/*
 * Crops triangle surface meshes down to the part inside a closed volume mesh. The volume is
 * prepared once into a winding-number inside check and an R-tree of its triangle boxes, and both
 * are reused for each surface. Surface triangles whose padded boxes touch no volume box are kept
 * or dropped whole by a centroid test. Touching triangles are split into chunks that run as
 * parallel tasks, and each task intersects its chunk only with the volume triangles that were hit.
 * Chunk results and untouched inside triangles are concatenated and cleaned into one mesh.
 */
using Rocscience.RTree;
using devDept.Eyeshot.Entities;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using devDept.Geometry;
using CM2Util;
using EntityOperators.Map;
using BlockEngineGeometry;
using EntityOperators;
using IGLUtil;
using IGL_Interop;
using static CM2Util.Boolean;

namespace JointGenerator
{
    public static class SurfaceCropper
    {
        /// <summary>
        /// The box is padded by eps on each side, so triangles that only touch still overlap in the
        /// R-tree query; the arguments are min X, min Y, max X, max Y, then min Z and max Z.
        /// </summary>
        static Rectangle get_rectangle(IndexTriangle mt, IList<Point3D> pts, double eps = 1e-6) => new Rectangle(
                Math.Min(Math.Min(pts[mt.V1].X, pts[mt.V2].X), pts[mt.V3].X) - eps,
                Math.Min(Math.Min(pts[mt.V1].Y, pts[mt.V2].Y), pts[mt.V3].Y) - eps,
                Math.Max(Math.Max(pts[mt.V1].X, pts[mt.V2].X), pts[mt.V3].X) + eps,
                Math.Max(Math.Max(pts[mt.V1].Y, pts[mt.V2].Y), pts[mt.V3].Y) + eps,
                Math.Min(Math.Min(pts[mt.V1].Z, pts[mt.V2].Z), pts[mt.V3].Z) - eps,
                Math.Max(Math.Max(pts[mt.V1].Z, pts[mt.V2].Z), pts[mt.V3].Z) + eps);

        /// <summary>
        /// Keeps the triangles whose centroid the check reports inside, so a triangle that
        /// straddles the boundary is judged by its centroid alone. Returns null on empty input, on
        /// any failed step, or when no centroid is inside.
        /// </summary>
        static List<IndexTriangle> triangles_in_vol(IsInsideVolumeCheck wn, IList<IndexTriangle> mts, IList<Point3D> pts)
        {
            if (!mts.Any() || !pts.Any()) return null;

            // check wherether all centroids of fragment-triangles are in/out of target volume
            if (!mts.Select(mt => CustomVector.Average(
                            pts[mt.V1], pts[mt.V2], pts[mt.V3])
                                ).ToArray().CreateQueryData(out QueryDataInterop centroids) ||
                !wn.Run(centroids) ||
                !wn.QueryPointsOf(WindingNumberBase.Side.INSIDE, out List<int> indices) || !indices.Any()) return null;

            // get the fragment triangles inside the target volume
            return mts.SubSet(indices);
        }
        /// <summary>
        /// Callers must wait on the returned tasks, and this is called only with a non-empty list.
        /// </summary>
        static Task<Mesh>[] resolve_intersections_in_parts(List<IndexTriangle> sur_intersected, int num_parts, Mesh vol_mesh_for_intersection, Mesh sur, IsInsideVolumeCheck vol_wn)
        {
            // set chunk size
            var chunk_size = sur_intersected.Count / Math.Max(1, num_parts);
            // Fewer triangles than parts gives zero here, so all triangles go in one chunk.
            // Example: 100 triangles and 32 parts give chunk_size 3 and calc_times (100+2)/3 = 34,
            // with the last chunk holding one triangle.
            chunk_size = chunk_size == 0 ? sur_intersected.Count : chunk_size;
            var calc_times = (sur_intersected.Count + chunk_size - 1) / chunk_size;
            // tasks
            var tasks = new Task<Mesh>[calc_times];
            for (int i = 0, loc = 0; i < calc_times; i++, loc += chunk_size)
            {
                var sub = sur_intersected.GetRange(loc, Math.Min(sur_intersected.Count - loc, chunk_size));
                tasks[i] = new Task<Mesh>(() =>
                {
                    // create a mesh of the chunk's triangles
                    var mesh = new Mesh(sur.Vertices, sub);

                    // compute intersect arrangement
                    Misc.Concat(new Mesh[] { vol_mesh_for_intersection, mesh }, out List<IndexTriangle> all_triangles, out List<Point3D> all_points,
                            out KeyedHashset<int, int> discs_ranges, 0, 0);
                    // The volume mesh comes first and the chunk second in the concatenation;
                    // clean-up and colour ordering reorder triangles, so the disc ranges are
                    // rebuilt from the updated masks before IGL runs.
                    KeyedHashset<int, int> masks_discs = null;
                    if (!Repair.BasicCleanUp(all_triangles, ref all_triangles, all_points, ref all_points, discs_ranges, ref masks_discs, null, true, true, true)) return null;
                    int[] order = null;
                    Intersect.OrderTrianglesByColour(all_triangles, ref all_triangles, masks_discs, ref masks_discs, ref order);
                    discs_ranges = masks_discs.InverseMap(0);
                    // prepare for IGL
                    var ball_tris = all_triangles.Select(mt => new IndexTriangle(mt.V1, mt.V2, mt.V3)).ToList();
                    var ball_pts = all_points.Select(pt => new Point3D(pt.X, pt.Y, pt.Z)).ToList();
                    if (!Intersect.RunIGL(ball_tris, out List<IndexTriangle> arr_mts, ball_pts, out List<Point3D> arr_pts, 
                            discs_ranges, out KeyedHashset<int, int> masks, null, false) || !masks.TryGetValue(1, out var masks_sur_others)) return null;

                    // filter out the ones outside the real volume and single or unused points
                    lock (vol_wn) arr_mts = triangles_in_vol(vol_wn, arr_mts.SubSet(masks_sur_others), arr_pts);
                    if (!Filter.FilterOutUnusedVertices(arr_mts, arr_pts, out arr_mts, out arr_pts)) return null;

                    // create mesh
                    return new Mesh(arr_pts, arr_mts);
                });

                tasks[i].Start();
            }

            return tasks;
        }


        /// <summary>
        /// Fails only if the volume cannot be converted to a winding-number check; the R-tree
        /// indexes the volume triangles by id.
        /// </summary>
        static bool SetupVolume(Mesh vol, out IsInsideVolumeCheck vol_wn, out RTree<int> vol_tree)
        {
            vol_wn = null;
            vol_tree = null;

            if (vol.Convert(ref vol_wn) == false) return false;


            vol_tree = RTreeUtility.BuildTree(vol.Triangles, vol.Vertices);

            return true;
        }
        static bool IntersectAndCropSurface(IsInsideVolumeCheck vol_wn, RTree<int> vol_tree, Mesh vol, Mesh sur, int num_parts, out Mesh inside)
        {
            inside = null;
            HashSet<int> unique_vol_mtids = new HashSet<int>();

            // filter out surface triangles that are outside the volume
            var sur_intersected = sur.Triangles.Where(mt => {
                var vol_intersects = vol_tree.Intersects(get_rectangle(mt, sur.Vertices));

                if (vol_intersects.Any())
                    foreach (var id in vol_intersects) unique_vol_mtids.Add(id);

                return vol_intersects.Any();
            }).ToList();

            // Without any box overlap no triangle can cross the boundary. The surface is returned
            // unchanged only when every centroid is inside, and any other result, including a
            // surface that is only partly inside, returns false.
            if(sur_intersected.Any() == false)
            {
                var faces_inside = triangles_in_vol(vol_wn, sur.Triangles, sur.Vertices);
                if (faces_inside != null && faces_inside.Count == sur.Triangles.Length) inside = sur; 
                return faces_inside != null && faces_inside.Count == sur.Triangles.Length;
            }

            // intersect and filter out triangles without any intersect 
            var vol_mesh_for_intersection = new Mesh(vol.Vertices, vol.Triangles.SubSet(unique_vol_mtids));


            // intersect and get inside triangles
            var tasks = resolve_intersections_in_parts(sur_intersected, num_parts, vol_mesh_for_intersection, sur, vol_wn);
            // A failed chunk yields null and is dropped below, so the crop still succeeds without
            // that chunk's fragments.
            Task.WaitAll(tasks);

            // combine the results
            var resultant_meshes = tasks.Select(t => t.Result).WhereInstanced().ToList();

            // triangles not in sur_intersected
            var other_faces_inside = triangles_in_vol(vol_wn, sur.Triangles.Except(sur_intersected).ToArray(), sur.Vertices);
            // Triangles with no overlap lie wholly on one side of the boundary, so their centroid
            // test decides each of them whole.
            if (other_faces_inside != null && other_faces_inside.Any()) resultant_meshes.Add(new Mesh(sur.Vertices, other_faces_inside));

            // return the result
            Misc.Concat(resultant_meshes, out List<IndexTriangle> fragment_tris, out List<Point3D> fragment_pts);
            return (inside = fragment_pts.CleanMesh(fragment_tris, true)) != null;
        }
        public static bool SurfaceCropping(Mesh vol, Mesh sur,
            out Mesh inside, int num_parts = 32)
        {
            inside = null;

            if (!SetupVolume(vol, out IsInsideVolumeCheck vol_wn, out var vol_tree)) return false;

            if (!IntersectAndCropSurface(vol_wn, vol_tree, vol, sur, num_parts, out inside)) return false;
            return true;
        }
        /// <summary>
        /// Builds the volume structures once for all surfaces. Results are keyed by position in
        /// surs, and a surface that fails is simply absent, so true means only that setup
        /// succeeded; three surfaces with the second one failing give keys 0 and 2.
        /// </summary>
        public static bool SurfaceCropping(Mesh vol, IList<Mesh> surs,
            out Dictionary<int, Mesh> surIndex2Insides, int num_parts = 32)
        {
            surIndex2Insides = null;
            if (!SetupVolume(vol, out IsInsideVolumeCheck vol_wn, out var vol_tree)) return false;
            surIndex2Insides = new Dictionary<int, Mesh>(surs.Count);
            int surIndex = 0;
            foreach(var sur in surs) 
            {
                if (IntersectAndCropSurface(vol_wn, vol_tree, vol, sur, num_parts, out var inside))
                    surIndex2Insides.Add(surIndex, inside);
                ++surIndex;
            }
            return true;
        }
    }
}
