using System;
using System.Collections.Generic;
using System.Linq;

namespace CM2Util
{
    /// <summary>A closed cell of an arrangement: its faces (outward, global point ids), their source triangles, its volume.</summary>
    internal class Cell
    {
        public readonly List<int[]> Faces = new List<int[]>();
        public readonly List<int> Source = new List<int>();
        public double Volume;
    }

    internal static class CellFinder
    {
        /// <summary>
        /// The bounded cells of a conformal triangle arrangement. Triangles with a free edge bound no
        /// cell and are peeled off first; the sides of the rest are joined across each edge by
        /// ordering the triangles around it (radial sort), and each group of sides is a cell. The
        /// unbounded one encloses a negative volume and is left out, with cells under minVolume.
        /// </summary>
        public static List<Cell> Find(IList<int[]> tris, IList<V3> pts, double minVolume)
        {
            int n = tris.Count;
            var e2t = new Dictionary<(int, int), List<int>>();
            for (int t = 0; t < n; t++)
                for (int k = 0; k < 3; k++)
                {
                    var e = key(tris[t][k], tris[t][(k + 1) % 3]);
                    if (!e2t.TryGetValue(e, out var l)) e2t.Add(e, l = new List<int>());
                    l.Add(t);
                }
            var alive = Enumerable.Repeat(true, n).ToArray();
            var count = e2t.ToDictionary(kv => kv.Key, kv => kv.Value.Count);
            var queue = new Queue<int>(Enumerable.Range(0, n));
            while (queue.Count > 0)
            {
                int t = queue.Dequeue();
                if (!alive[t] || !edges(tris[t]).Any(e => count[e] == 1)) continue;
                alive[t] = false;
                foreach (var e in edges(tris[t]))
                {
                    count[e]--;
                    foreach (var o in e2t[e]) if (alive[o]) queue.Enqueue(o);
                }
            }

            var uf = Enumerable.Range(0, 2 * n).ToArray();
            int find(int i) { while (uf[i] != i) i = uf[i] = uf[uf[i]]; return i; }
            foreach (var kv in e2t)
            {
                var ts = kv.Value.Where(t => alive[t]).ToList();
                if (ts.Count < 2) continue;
                int a = kv.Key.Item1, b = kv.Key.Item2;
                var dir = (pts[b] - pts[a]).Unit();
                dir.Frame(out var x, out var y);
                double angle(int t)
                {
                    var c = pts[tris[t].First(v => v != a && v != b)] - pts[a];
                    return Math.Atan2(c.Dot(y), c.Dot(x));
                }
                ts = ts.OrderBy(angle).ToList();
                for (int i = 0; i < ts.Count; i++)
                {
                    int t1 = ts[i], t2 = ts[(i + 1) % ts.Count];
                    int up = 2 * t1 + (has(tris[t1], a, b) ? 0 : 1), down = 2 * t2 + (has(tris[t2], a, b) ? 1 : 0);
                    int r1 = find(up), r2 = find(down);
                    if (r1 != r2) uf[Math.Max(r1, r2)] = Math.Min(r1, r2);
                }
            }

            var origin = pts.Count > 0 ? pts[0] : new V3();
            var cells = new Dictionary<int, Cell>();
            for (int t = 0; t < n; t++)
            {
                if (!alive[t] || find(2 * t) == find(2 * t + 1)) continue;
                for (int s = 0; s < 2; s++)
                {
                    int r = find(2 * t + s);
                    if (!cells.TryGetValue(r, out var c)) cells.Add(r, c = new Cell());
                    var f = tris[t];
                    c.Faces.Add(s == 0 ? new[] { f[0], f[2], f[1] } : new[] { f[0], f[1], f[2] });
                    c.Source.Add(t);
                }
            }
            foreach (var c in cells.Values) c.Volume = Geo.Volume6(c.Faces, pts, origin) / 6;
            var bounded = cells.OrderBy(kv => kv.Key).Select(kv => kv.Value).Where(c => c.Volume > minVolume).ToList();
            // A shell that faces inward (negative volume) is the outside of its piece of the mesh:
            // unbounded, or a hole in the cell that holds it, which then takes it in.
            foreach (var h in cells.Values.Where(c => c.Volume < 0))
            {
                var f = h.Faces.OrderByDescending(x => (pts[x[1]] - pts[x[0]]).Cross(pts[x[2]] - pts[x[0]]).Length).First();
                var nf = (pts[f[1]] - pts[f[0]]).Cross(pts[f[2]] - pts[f[0]]);
                var q = (pts[f[0]] + pts[f[1]] + pts[f[2]]) * (1.0 / 3) - nf.Unit() * (1e-6 * Math.Sqrt(nf.Length));
                var holder = bounded.Where(c => Math.Abs(winding(c.Faces, pts, q)) > 0.5).OrderBy(c => c.Volume).FirstOrDefault();
                if (holder == null) continue;
                holder.Faces.AddRange(h.Faces);
                holder.Source.AddRange(h.Source);
                holder.Volume += h.Volume;
            }
            return bounded;
        }

        static double winding(IEnumerable<int[]> faces, IList<V3> pts, V3 q)
        {
            double sum = 0;
            foreach (var f in faces)
            {
                V3 a = pts[f[0]] - q, b = pts[f[1]] - q, c = pts[f[2]] - q;
                double la = a.Length, lb = b.Length, lc = c.Length;
                sum += 2 * Math.Atan2(a.Dot(b.Cross(c)), la * lb * lc + a.Dot(b) * lc + b.Dot(c) * la + c.Dot(a) * lb);
            }
            return sum / (4 * Math.PI);
        }

        static (int, int) key(int a, int b) => a < b ? (a, b) : (b, a);

        static IEnumerable<(int, int)> edges(int[] t) => new[] { key(t[0], t[1]), key(t[1], t[2]), key(t[2], t[0]) };

        /// <summary>True when the triangle runs a → b (rather than b → a).</summary>
        static bool has(int[] t, int a, int b) => (t[0] == a && t[1] == b) || (t[1] == a && t[2] == b) || (t[2] == a && t[0] == b);
    }
}
