using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using EntityOperators.Map;
using IGLUtil;

namespace CM2Util
{
    /// <summary>
    /// The boundary of one domain (ID, its outward mesh, its triangles per colour in the
    /// domain info's global numbering), and the boundary queries on coloured meshes.
    /// </summary>
    public class Boundary
    {
        public enum Adjacency { FACE, EDGE, VERT }

        public int ID { get; set; }
        public ColouredMesh Mesh { get; set; }
        public Dictionary<int, List<IndexTriangle>> Colr2GlobalMTs { get; set; }

        /// <summary>Colours that share a triangle (three vertices).</summary>
        public static bool ConnectedByFace(IList<IndexTriangle> tris, KeyedHashset<int, int> idx2colr, ref KeyedHashset<int, int> colr2colrs) =>
            connected(tris, idx2colr, ref colr2colrs, t => { var s = new[] { t.V1, t.V2, t.V3 }.OrderBy(v => v).ToArray(); return new[] { (s[0], s[1], s[2]) }; });

        /// <summary>Colours whose triangles share an edge.</summary>
        public static bool ConnectedByEdge(IList<IndexTriangle> tris, KeyedHashset<int, int> idx2colr, ref KeyedHashset<int, int> colr2colrs) =>
            connected(tris, idx2colr, ref colr2colrs, t => new[] { (Math.Min(t.V1, t.V2), Math.Max(t.V1, t.V2), -1), (Math.Min(t.V2, t.V3), Math.Max(t.V2, t.V3), -1), (Math.Min(t.V3, t.V1), Math.Max(t.V3, t.V1), -1) });

        /// <summary>Colours whose triangles share a vertex.</summary>
        public static bool ConnectedByVert(IList<IndexTriangle> tris, KeyedHashset<int, int> idx2colr, ref KeyedHashset<int, int> colr2colrs) =>
            connected(tris, idx2colr, ref colr2colrs, t => new[] { (t.V1, -1, -1), (t.V2, -1, -1), (t.V3, -1, -1) });

        static bool connected(IList<IndexTriangle> tris, KeyedHashset<int, int> idx2colr, ref KeyedHashset<int, int> colr2colrs,
            Func<IndexTriangle, IEnumerable<(int, int, int)>> keys)
        {
            if (tris == null || idx2colr == null) return false;
            var at = new KeyedHashset<(int, int, int), int>();
            foreach (var kv in idx2colr)
                if (kv.Key >= 0 && kv.Key < tris.Count)
                    foreach (var k in keys(tris[kv.Key])) at.Add(k, kv.Value);
            colr2colrs = colr2colrs ?? new KeyedHashset<int, int>();
            foreach (var cs in at.Values.Where(c => c.Count > 1))
                foreach (var c in cs)
                    foreach (var d in cs)
                        if (c != d) colr2colrs.Add(c, d);
            return true;
        }

        /// <summary>
        /// Groups the meshes into connected pieces: each mesh stays whole (all its shells) and joins
        /// the meshes it shares a vertex with; with idx2pts, coincident points of different meshes are
        /// joined first. colr2mesh gives, for each input mesh's position, the piece that holds it.
        /// </summary>
        public static bool FindDisjoint(IEnumerable<Mesh> ms, out Dictionary<int, Mesh> colr2mesh, out List<Mesh> meshes, bool idx2pts = false)
        {
            colr2mesh = null; meshes = null;
            if (ms == null) return false;
            Misc.Concat(ms, out var ts, out var ps, out var idx2colr);
            if (idx2pts)
            {
                KeyedHashset<int, int> colr2idx = null;
                if (!Repair.BasicCleanUp(ts, ref ts, ps, ref ps, idx2colr, ref colr2idx, null, true, false, false)) return false;
                idx2colr = Misc.IdxToColour(colr2idx);
            }
            var groups = components(ts, ps.Count, idx2colr);
            meshes = new List<Mesh>();
            colr2mesh = new Dictionary<int, Mesh>();
            foreach (var g in groups)
            {
                var m = compact(g.Select(i => ts[i]), ps);
                meshes.Add(m);
                foreach (var i in g)
                    if (idx2colr.TryGetValue(i, out var cs))
                        foreach (var c in cs) colr2mesh[c] = m;
            }
            return meshes.Count > 0;
        }

        /// <summary>Triangles joined through shared vertices and, when idx2colr is given, through a shared colour.</summary>
        internal static List<List<int>> components(IList<IndexTriangle> ts, int npts, KeyedHashset<int, int> idx2colr = null)
        {
            var uf = Enumerable.Range(0, npts).ToArray();
            int find(int i) { while (uf[i] != i) i = uf[i] = uf[uf[i]]; return i; }
            void join(int a, int b) { a = find(a); b = find(b); if (a != b) uf[Math.Max(a, b)] = Math.Min(a, b); }
            foreach (var t in ts) { join(t.V1, t.V2); join(t.V2, t.V3); }
            var first = new Dictionary<int, int>();
            foreach (var kv in idx2colr ?? new KeyedHashset<int, int>())
                foreach (var c in kv.Value)
                    if (first.TryGetValue(c, out var v)) join(v, ts[kv.Key].V1); else first.Add(c, ts[kv.Key].V1);
            return Enumerable.Range(0, ts.Count).GroupBy(i => find(ts[i].V1)).Select(g => g.ToList()).ToList();
        }

        internal static Mesh compact(IEnumerable<IndexTriangle> ts, IList<Point3D> ps)
        {
            Geo.Compact(Geo.Tris(ts), ps.Select(Geo.V).ToList(), out var t, out var p);
            return new Mesh(p, t);
        }

        /// <summary>
        /// Merges every domain that is not a pivot into the pivot it shares most boundary area with
        /// (through other merged domains if need be). p2m gets the outward mesh of each pivot's
        /// cluster and d2cl its domains. Excluded domains are left out.
        /// </summary>
        public static bool Collapse(HashSet<int> pivots, Domain.Info di, ref Dictionary<int, ColouredMesh> p2m,
            ref KeyedHashset<int, int> d2cl, HashSet<int> exclude)
        {
            if (di?.Cells == null) return false;
            var doms = Enumerable.Range(0, di.Cells.Count).Where(d => exclude == null || !exclude.Contains(d)).ToList();
            var owner = doms.Where(d => pivots == null || pivots.Contains(d)).ToDictionary(d => d, d => d);
            if (owner.Count == 0) owner = doms.ToDictionary(d => d, d => d);
            var src2doms = new KeyedList<int, int>();
            foreach (var d in doms)
                foreach (var s in di.Cells[d].Source) src2doms.Add(s, d);
            for (bool changed = true; changed;)
            {
                changed = false;
                foreach (var d in doms.Where(d => !owner.ContainsKey(d)))
                {
                    var shared = new Dictionary<int, double>();
                    var c = di.Cells[d];
                    for (int i = 0; i < c.Source.Count; i++)
                        foreach (var o in src2doms[c.Source[i]])
                            if (o != d && owner.TryGetValue(o, out var p))
                                shared[p] = (shared.TryGetValue(p, out var a) ? a : 0) + area(c.Faces[i], di.Pts);
                    if (shared.Count == 0) continue;
                    owner[d] = shared.OrderByDescending(kv => kv.Value).First().Key;
                    changed = true;
                }
            }
            foreach (var d in doms.Where(d => !owner.ContainsKey(d))) owner[d] = d;
            d2cl = new KeyedHashset<int, int>();
            foreach (var kv in owner) d2cl.Add(kv.Value, kv.Key);
            p2m = new Dictionary<int, ColouredMesh>();
            foreach (var kv in d2cl) p2m.Add(kv.Key, di.CellMesh(kv.Value));
            return p2m.Count > 0;
        }

        static double area(int[] f, IList<Point3D> p) => Vector3D.Cross(p[f[1]] - p[f[0]], p[f[2]] - p[f[0]]).Length / 2;

        /// <summary>True when a point inside the domain (given by its outward triangles) lies inside the volume m.</summary>
        public static bool InteriorPointCheck(IList<IndexTriangle> tris, IList<Point3D> vrts, Mesh domain, Mesh m, double threshold,
            Misc.UpdateProgressCallBack pcb = null)
        {
            if (tris == null || vrts == null || domain == null || m == null || tris.Count == 0) return false;
            var p = interiorPoint(tris, vrts, domain);
            return p != null && inside(m, new[] { p })[0];
        }

        /// <summary>
        /// True when, next to the largest of the domain's triangles given (global numbering, outward),
        /// the point just inside the domain lies inside the volume m and the point just outside lies outside it.
        /// </summary>
        public static bool InteriorExteriorPointsCheck(List<IndexTriangle> globalTris, Domain.Info di, Mesh domain, Mesh m,
            Misc.UpdateProgressCallBack pcb = null)
        {
            if (globalTris == null || globalTris.Count == 0 || di?.Pts == null || m == null) return false;
            var t = globalTris.OrderByDescending(x => area(new[] { x.V1, x.V2, x.V3 }, di.Pts)).First();
            var p = di.Pts;
            var n = new Vector3D(p[t.V1], p[t.V2], p[t.V3]);
            var c = (p[t.V1] + p[t.V2] + p[t.V3]) / 3;
            double step = 1e-4 * Geo.Diagonal(domain?.Vertices ?? new[] { p[t.V1], p[t.V2], p[t.V3] });
            var r = inside(m, new[] { c - n * step, c + n * step });
            return r[0] && !r[1];
        }

        /// <summary>A point inside the closed domain mesh, a short step in from its largest triangle.</summary>
        internal static Point3D interiorPoint(IList<IndexTriangle> tris, IList<Point3D> vrts, Mesh domain)
        {
            var t = tris.OrderByDescending(x => area(new[] { x.V1, x.V2, x.V3 }, vrts)).First();
            var n = new Vector3D(vrts[t.V1], vrts[t.V2], vrts[t.V3]);
            var c = (vrts[t.V1] + vrts[t.V2] + vrts[t.V3]) / 3;
            double size = Geo.Diagonal(vrts);
            var tries = new[] { 1e-2, 1e-3, 1e-4, -1e-2, -1e-3, -1e-4 }.Select(s => c - n * (s * size)).ToList();
            var ok = inside(domain, tries);
            int i = Array.IndexOf(ok, true);
            return i < 0 ? null : tries[i];
        }

        internal static bool[] inside(Mesh m, IList<Point3D> pts)
        {
            Boolean.IsInsideVolumeCheck wn = null;
            if (!m.Convert(ref wn) || !pts.CreateQueryData(out var qd) || !wn.Run(qd) || !wn.QueryPointsOf(WindingNumberBase.Side.INSIDE, out var ins))
                return new bool[pts.Count];
            var r = new bool[pts.Count];
            foreach (var i in ins) r[i] = true;
            return r;
        }

        public static class X
        {
            /// <summary>For each mesh, its triangles grouped by colour (colour → triangle indices).</summary>
            public static Dictionary<int, KeyedHashset<int, int>> ConformalMeshComponents(IReadOnlyDictionary<int, ColouredMesh> meshes) =>
                meshes?.ToDictionary(kv => kv.Key, kv => Misc.IdxToColour(kv.Value?.Idx2Colr) ?? new KeyedHashset<int, int>());
        }
    }
}
