using System.Collections.Generic;
using devDept.Geometry;

namespace EntityOperators
{
    public static class Filter
    {
        /// <summary>
        /// Keeps only the vertices the triangles use, numbered in order of first use, and gives
        /// new triangles on them; false on no triangles or an index outside pts.
        /// </summary>
        public static bool FilterOutUnusedVertices(this IList<IndexTriangle> mts, IList<Point3D> pts,
            out List<IndexTriangle> omts, out List<Point3D> opts)
        {
            omts = null; opts = null;
            if (mts == null || pts == null)
                return false;
            var used = new List<Point3D>();
            var map = new Dictionary<int, int>();
            int idx(int v)
            {
                if (!map.TryGetValue(v, out var n)) { map[v] = n = used.Count; used.Add((Point3D)pts[v].Clone()); }
                return n;
            }
            var tris = new List<IndexTriangle>();
            foreach (var t in mts)
            {
                if (t == null) continue;
                if (!pts.IsValidIndex(t.V1, t.V2, t.V3)) return false;
                tris.Add(new IndexTriangle(idx(t.V1), idx(t.V2), idx(t.V3)));
            }
            if (tris.Count == 0)
                return false;
            omts = tris; opts = used;
            return true;
        }
    }
}
