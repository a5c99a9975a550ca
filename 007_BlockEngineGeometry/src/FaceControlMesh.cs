using System;
using System.Linq;
using System.Collections.Generic;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using EntityOperators;
using EntityOperators.Map;

namespace BlockEngineGeometry
{
    /// <summary>
    /// Used to manually mark and import internal patch contour.
    /// </summary>
    public class FaceControlMesh
    {
        /// <summary>
        /// Angle tolerance in degrees; PatchEdges converts it to radians before comparing normals,
        /// so 0.01 becomes about 0.000175 rad.
        /// </summary>
        public const double COPLANAR_ANGLE_DEG_TOL = 0.01;

        /// <summary>
        /// Edge to triangle map for finding planar internal boundary edges
        /// </summary>
        KeyedList<(int V1, int V2), int> _e2fmap;
        Oneto1<(int V1, int V2), int> _e2id;

        public FaceControlMesh(Mesh m)
        {
            Input = m;
            // Adjacency is built once here; if Input's triangles change later, the edge maps go
            // stale until BuildAdjacency is called again.
            BuildAdjacency();
        }

        /// <summary>
        /// Triangles of the face colntrol mesh
        /// </summary>
        public IList<IndexTriangle> Ts => Input.Triangles;
        /// <summary>
        /// Vertices of the face control mesh
        /// </summary>
        public IList<Point3D> Vs => Input.Vertices;
        /// <summary>
        /// The user input mesh
        /// </summary>
        public Mesh Input { get; private set; }

        /// <summary>
        /// Break the user provided mesh based on existing patch edges into patches.
        /// </summary>
        /// <returns></returns>
        public List<Mesh> MeshPatches(double angle = COPLANAR_ANGLE_DEG_TOL)
        {
            var edges = PatchEdges(angle);
            if (edges == null)
                return null;
            List<List<IndexTriangle>> patches;
            // Triangles are grouped into connected sets that never cross a patch edge, so each set
            // becomes one flat patch.
            if (!MeshUtility.Tri.FindDisjoint(Ts, out patches, null, edges))
                return null;

            var res = new List<Mesh>();
            foreach (var triangles in patches)
            {
                List<IndexTriangle> ntts;
                List<Point3D> ppts;
                // Each patch keeps only the vertices it uses and is reindexed; a patch that fails
                // filtering or cleaning is dropped, so the result can hold fewer meshes than
                // patches.
                if (Filter.FilterOutUnusedVertices(triangles, Vs, out ntts, out ppts)
                    && MeshUtility.CleanMesh(ppts, ntts, out ppts, out ntts)) {
                    res.Add(new Mesh(ppts, ntts));
                }
            }
            return res;
        }

        /// <summary>
        /// Compute the new patch edges after processing. User input patch edges (not specified here) always remain patch edges.
        /// </summary>
        public HashSet<(int V1, int V2)> PatchEdges(double angle = COPLANAR_ANGLE_DEG_TOL,
            bool include_degen_tri_edges = true, bool include_non_manifold_edges = true)
        {
            // Null means no input, which differs from an empty set, meaning no patch edges were
            // found.
            if (Ts == null || Ts.Count == 0 || Vs == null || Vs.Count == 0)
                return null;
            // triangle face normal of the face control mesh
            var normals = new Vector3D[Ts.Count];
            for (var i = 0; i < Ts.Count; i++)
            {
                var ts = Ts[i];
                var p1 = Vs[ts.V1];
                var p2 = Vs[ts.V2];
                var p3 = Vs[ts.V3];
                var v = new Vector3D(p1, p2, p3);
                // Degenerate triangles with a zero normal leave their slot null; the edge loop
                // below treats a null neighbour normal as a degenerate edge.
                if (!v.IsZero)
                {
                    v.Normalize();
                    normals[i] = v;
                }
            }

            var tolerance = angle * Math.PI / 180;
            var edges = new HashSet<(int V1, int V2)>();
            // determine patch edges
            foreach (var kp in _e2id.ForwardDictionary)
            {
                var e = kp.Key;
                if (MeshUtility.IsInvalid(e))
                    continue;

                // A null result means the edge id has no triangle list; it is treated as a mesh
                // boundary.
                var nbr = QueryAdjEdge(kp.Value);
                // mesh boundary
                if (nbr == null)
                {
                    if (include_degen_tri_edges)
                        edges.Add(e);
                    continue;
                }

                // two-faces adjacent
                if (nbr.Count != 2)
                {
                    if (include_non_manifold_edges)
                        edges.Add(e);
                    continue;
                }

                // not parallell
                var n1 = normals[nbr.First()];
                var n2 = normals[nbr.Last()];
                if (n1 == null || n2 == null)
                {
                    if (include_degen_tri_edges)
                        edges.Add(e);
                    continue;
                }

                // An edge stays a patch edge only when its two faces bend by more than the
                // tolerance; coplanar neighbours merge into one patch.
                if (!Vector3D.AreParallel(n1, n2, tolerance))
                    edges.Add(e);
            }
            return edges;
        }

        /// <summary>
        /// Construct the adjacency map
        /// </summary>
        public void BuildAdjacency()
        {
            // Without this guard the adjacency fields stay null, and PatchEdges and QueryAdjEdge
            // would throw on them.
            if (Ts == null || Vs == null)
                return;
            // Build the edge to triangle map
            _e2fmap = MeshUtility.Edge.EdgeToMTList(Ts, null, Ts.Count * 3 / 2);
            // all eges in the input triangle mesh with an id
            _e2id = MeshUtility.ObjectIdxMap(_e2fmap.Keys);
        }

        /// <summary>
        /// Looks up the triangles sharing an edge by its numeric id; returns null for an unknown
        /// id.
        /// </summary>
        public IList<int> QueryAdjEdge(int id)
        {
            if (_e2id.Reverse.TryGetValue(id, out var e))
            {
                _e2fmap.TryGetValue(e, out var nbrs);
                return nbrs;
            }
            return null;
        }

        /// <summary>
        /// Invalid edges are rejected before lookup, so callers get null, not a match.
        /// </summary>
        public IList<int> QueryAdjFace((int V1, int V2) edge)
        {
            if (!MeshUtility.IsInvalid(edge) && _e2fmap.TryGetValue(edge, out var fs))
                return fs;
            return null;
        }
    }
}
