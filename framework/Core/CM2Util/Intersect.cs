using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Geometry;
using EntityOperators.Map;

namespace CM2Util
{
    /// <summary>
    /// Splits coloured triangles along their intersections with each other (the mesh
    /// arrangement). Each piece keeps the colours of the triangles it comes from.
    /// </summary>
    public static class Intersect
    {
        /// <summary>
        /// Reorders the triangles so that those of each colour are contiguous (by their lowest
        /// colour; uncoloured ones last). order[new] = old; the colour map is renumbered to match.
        /// </summary>
        public static bool OrderTrianglesByColour(IList<IndexTriangle> imts, ref List<IndexTriangle> omts,
            KeyedHashset<int, int> icolr2idx, ref KeyedHashset<int, int> ocolr2idx, ref int[] order)
        {
            if (imts == null || icolr2idx == null) return false;
            var first = new int[imts.Count];
            for (int i = 0; i < first.Length; i++) first[i] = int.MaxValue;
            foreach (var kv in icolr2idx)
                foreach (var i in kv.Value)
                    if (i >= 0 && i < first.Length) first[i] = Math.Min(first[i], kv.Key);
            var o = Enumerable.Range(0, imts.Count).OrderBy(i => first[i]).ToArray();
            var inv = new int[o.Length];
            for (int n = 0; n < o.Length; n++) inv[o[n]] = n;
            var src = imts.ToList();
            omts = o.Select(i => src[i]).ToList();
            var map = new KeyedHashset<int, int>();
            foreach (var kv in icolr2idx)
                foreach (var i in kv.Value)
                    if (i >= 0 && i < inv.Length) map.Add(kv.Key, inv[i]);
            ocolr2idx = map;
            order = o;
            return true;
        }

        /// <summary>The arrangement of a triangle soup; colours in as idx2colr, out as colr2idx.</summary>
        public static bool RunIGL(IList<IndexTriangle> imts, out List<IndexTriangle> omts, IList<Point3D> ipts, out List<Point3D> opts,
            KeyedHashset<int, int> idx2colr, out KeyedHashset<int, int> colr2idx, Messenger msg = null, bool verbose = false,
            bool stopOnFailure = false)
        {
            var a = arrange(imts, ipts, idx2colr, new IntersectSettings(), out omts, out opts, out colr2idx, verbose ? msg : null);
            return a != null && !(stopOnFailure && a.Failures > 0);
        }

        /// <summary>The arrangement with the given tolerances; colours in and out as colr2idx.</summary>
        public static bool Run(IList<IndexTriangle> imts, out List<IndexTriangle> omts, IList<Point3D> ipts, out List<Point3D> opts,
            KeyedHashset<int, int> icolr2idx, out KeyedHashset<int, int> ocolr2idx, IntersectSettings iset,
            out int pairs, out int cut, out int failures, Messenger msg = null, bool verbose = false)
        {
            var a = arrange(imts, ipts, Misc.Invert(icolr2idx), iset, out omts, out opts, out ocolr2idx, verbose ? msg : null);
            pairs = a?.Pairs ?? 0; cut = a?.Cut ?? 0; failures = a?.Failures ?? 0;
            return a != null;
        }

        /// <summary>
        /// The arrangement with the given tolerances, colours in as idx2colr and out as colr2idx;
        /// pairs counts the intersecting triangle pairs and cut the triangles split.
        /// </summary>
        public static bool RunHybrid(IList<IndexTriangle> imts, ref List<IndexTriangle> omts, IList<Point3D> ipts, ref List<Point3D> opts,
            KeyedHashset<int, int> idx2colr, ref KeyedHashset<int, int> colr2idx, IntersectSettings iset, ref int pairs, ref int cut,
            Messenger msg = null, bool verbose = false, Misc.UpdateProgressCallBack pcb = null)
        {
            if (Misc.Abort(pcb, 10, "Intersecting...")) return false;
            var a = arrange(imts, ipts, idx2colr, iset, out omts, out opts, out colr2idx, verbose ? msg : null);
            pairs = a?.Pairs ?? 0; cut = a?.Cut ?? 0;
            return a != null;
        }

        static Arrangement arrange(IList<IndexTriangle> imts, IList<Point3D> ipts, KeyedHashset<int, int> idx2colr, IntersectSettings iset,
            out List<IndexTriangle> omts, out List<Point3D> opts, out KeyedHashset<int, int> colr2idx, Messenger msg)
        {
            omts = null; opts = null; colr2idx = null;
            if (imts == null || ipts == null || ipts.Count == 0) return null;
            var o = Geo.V(Misc.GetBoundingBoxCentre(ipts));
            var a = new Arrangement(ipts.Select(p => Geo.V(p) - o).ToList(), Geo.Tris(imts), (iset ?? new IntersectSettings()).Absolute(Geo.Diagonal(ipts)));
            a.Run();
            Geo.Compact(a.Tris, a.Points.Select(p => p + o).ToList(), out omts, out opts);
            colr2idx = new KeyedHashset<int, int>();
            for (int i = 0; i < a.Parents.Count; i++)
                foreach (var p in a.Parents[i])
                    if (idx2colr != null && idx2colr.TryGetValue(p, out var cs))
                        foreach (var c in cs) colr2idx.Add(c, i);
            msg?.Update($"Arrangement: {a.Pairs} intersecting pairs, {a.Cut} triangles split, {a.Failures} edges not recovered\n");
            return a;
        }
    }
}
