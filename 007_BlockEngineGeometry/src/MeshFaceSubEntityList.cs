/*
 * Splits a mesh's triangles into faces bounded by a set of major edges. Major edges start as the
 * crease, boundary and non-manifold edges from FaceControlMesh.PatchEdges. User contours snapped
 * to vertices, user patch edges and each component's outer contour are then added. A triangle
 * whose three edges are all major becomes a face on its own. The remaining triangles are grouped
 * into connected patches separated by major edges, and each patch becomes one face. Face IDs are
 * handed out in order, starting at zero.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Geometry;
using devDept.Eyeshot.Entities;
using EntityOperators;
using EntityOperators.Map;

namespace BlockEngineGeometry
{
    /// <summary>
    /// Wraps the functionality of referring a mesh entity by its triangle/quad faces.
    /// Mesh based SIF geometry management.
    /// </summary>
    public class MeshFaceSubEntityList
    {
        /// <summary>
        /// Maps a triangle index to the ID of the face that contains it.
        /// </summary>
        protected MtoN<int, int> _mt2f;
        /// <summary>
        /// Maps a face ID to its boundary edges; its Count is used as the next face ID, so IDs stay
        /// dense from zero.
        /// </summary>
        private KeyedHashset<int, (int V1, int V2)> _f2es;

        public MeshFaceSubEntityList(Mesh inputMesh, KeyedHashset<int, int> components = null, 
            UserDefinedEdges udes = null, bool auto_components = true) {
            initializeFromEntity(inputMesh, components, udes, auto_components);
        }

        private void initializeFromEntity(Mesh inputMesh, KeyedHashset<int, int> cmp2mtid = null,
            UserDefinedEdges udes = null, bool auto_components = true) {
            _mt2f = new MtoN<int, int>();
            _f2es = new KeyedHashset<int, (int V1, int V2)>();
            // mesh adjacency partial query
            Mesh = new FaceControlMesh(inputMesh);
            // Mesh stays set, but both maps stay empty when there is no triangle or vertex list.
            if (Mesh.Ts == null || Mesh.Vs == null)
                return;
            // PatchEdges returns null for an empty triangle or vertex list, and again both maps
            // stay empty.
            var major_edges = Mesh.PatchEdges();
            if (major_edges == null)
                return;

            // contour agumented to compound mesh
            if (udes?.PatchContours != null) {
                // Contour points are matched to existing mesh vertices by searching a spatial tree
                // built over the vertices.
                var tree = RTreeUtility.BuildTree(Mesh.Vs);
                for (var i = 0; i < udes.PatchContours.Count; i++) {
                    var ids = RTreeUtility.FindPoints(tree, udes.PatchContours[i],
                        inputMesh.Vertices, true);
                    if (ids != null) {
                        // Consecutive matched IDs form edges, and no edge is added from the last
                        // ID back to the first. For example, IDs [4, 9, 2] give the edges (4, 9)
                        // and (9, 2).
                        for(var j = 0; j < ids.Count - 1; j++) {
                            // Ordering the pair makes it match the edge keys in major_edges
                            // regardless of the contour's direction.
                            var e = MeshUtility.Edge.Ordered(ids[j], ids[j + 1]);
                            if (!MeshUtility.IsInvalid(e))
                                major_edges.Add(e);
                        }
                    }
                }
            }
            // user provided edge
            if (udes?.PatchEdges != null)
                major_edges.UnionWith(udes.PatchEdges);
            // contour edge defined by multi=part, never doing additional check for now
            HashSet<(int V1, int V2)> edge;
            // Each component's contour edges become major edges, so no face crosses from one
            // component into another.
            if (cmp2mtid != null) {
                foreach(var kp in cmp2mtid) {
                    if (MeshUtility.Edge.GetContourEdges(Mesh.Ts.SubSet(kp.Value), out edge)) {
                        foreach (var e in edge)
                            major_edges.Add(e);
                    }
                }
            }

            var leftmts = new List<int>();
            for (var i = 0; i < Mesh.Ts.Count; i++) {
                var t = Mesh.Ts[i];
                var e12 = MeshUtility.Edge.E12(t); var e23 = MeshUtility.Edge.E23(t); var e31 = MeshUtility.Edge.E31(t);
                // based on major edge, create a face
                if (major_edges.Contains(e12) && major_edges.Contains(e23) && major_edges.Contains(e31))
                {
                    // With three faces already recorded, this triangle becomes face 3.
                    var cur_fid = _f2es.Count;
                    _f2es.Add(cur_fid, e12); _f2es.Add(cur_fid, e23); _f2es.Add(cur_fid, e31);
                    _mt2f.Add(i, cur_fid);
                } else
                    leftmts.Add(i);
            }

            // Only the triangles that were not made single-triangle faces are passed on for patch
            // grouping.
            FindSelectable(Mesh, major_edges, _mt2f, _f2es, leftmts);
        }

        /// <summary>
        /// Patches are found among the given triangle IDs, with major edges acting as separators. A
        /// patch whose contour edges cannot be found is skipped, so its triangles get no face.
        /// </summary>
        private static void FindSelectable(FaceControlMesh cm, HashSet<(int V1, int V2)> major_edges,
            MtoN<int, int> mt2f, KeyedHashset<int, (int V1, int V2)> f2es,
            IEnumerable<int> mtids = null) {
            if (cm?.Ts == null || major_edges == null || mt2f == null || f2es == null)
                return;
            
            // create connected patch
            if (mtids != null && mtids.Any()) {
                List<List<int>> patches;
                if (!MeshUtility.Tri.FindDisjoint(cm.Ts, out patches, mtids, major_edges, 2))
                    return;
                HashSet<(int V1, int V2)> edges;
                for (var i = 0; i < patches.Count; i++) {
                    if (!MeshUtility.Edge.GetContourEdges(cm.Ts.SubSet(patches[i]), out edges))
                        continue;
                    // Face IDs continue from the single-triangle faces, so both kinds of face
                    // share one ID sequence.
                    var cur_fid = f2es.Count;
                    f2es.Add(cur_fid, edges);
                    foreach (var tid in patches[i])
                        mt2f.Add(tid, cur_fid);
                }
            }
            // This runs after every triangle-to-face entry is added, even when no patch grouping
            // took place.
            mt2f.UpdateTable();
        }
        
        /// <summary>
        /// Holds the edge adjacency used for the patch-edge search; it is set even when the input
        /// mesh is empty.
        /// </summary>
        public FaceControlMesh Mesh { get; private set; }

        /// <summary>
        /// Query relation betwen mesh id and face id
        /// </summary>
        public MtoN<int, int> MTtoFace => _mt2f;

    }
}
