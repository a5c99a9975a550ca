using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Geometry;
using EntityOperators.Map;

namespace CM2Util
{
    /// <summary>A mesher's output: triangles, points and colour → triangles.</summary>
    public abstract class CM2Base
    {
        protected List<IndexTriangle> _omts;
        protected List<Point3D> _opts;

        public IList<IndexTriangle> OMTs => _omts;
        public IList<Point3D> OPts => _opts;
        public KeyedHashset<int, int> Colr2Idx { get; protected set; }

        /// <summary>Moves the output points by sign × offset (new point objects; none when offset is null).</summary>
        public void TranslateOPts(Point3D offset, int sign) => _opts = Shell.Moved(_opts, offset, sign)?.ToList();
    }

    /// <summary>Clean-up of a coloured triangle soup: welding, degenerate and repeated triangles.</summary>
    public class Repair : CM2Base
    {
        readonly IList<IndexTriangle> _mts;
        readonly IList<Point3D> _pts;
        readonly KeyedHashset<int, int> _idx2colr;

        public Repair(IList<IndexTriangle> mts, IList<Point3D> pts, KeyedHashset<int, int> idx2colr)
        {
            _mts = mts; _pts = pts; _idx2colr = idx2colr;
        }

        public bool Run(Messenger msg = null)
        {
            KeyedHashset<int, int> colr2idx = null;
            if (!BasicCleanUp(_mts, ref _omts, _pts, ref _opts, _idx2colr ?? new KeyedHashset<int, int>(), ref colr2idx, msg)) return false;
            Colr2Idx = colr2idx;
            return true;
        }

        /// <summary>
        /// Welds points (within a millionth of a thousandth of the model's size when snap is set,
        /// else only coincident ones), drops triangles that repeat a vertex or have no area, merges
        /// triangles on the same three vertices (their colours are joined; the first one's order is
        /// kept) and drops unused points. Colours come in as idx2colr and go out as colr2idx.
        /// </summary>
        public static bool BasicCleanUp(IList<IndexTriangle> imts, ref List<IndexTriangle> omts, IList<Point3D> ipts, ref List<Point3D> opts,
            KeyedHashset<int, int> idx2colr, ref KeyedHashset<int, int> colr2idx, Messenger msg = null,
            bool snap = true, bool dropDegenerate = true, bool mergeRepeated = true)
        {
            if (imts == null || ipts == null) return false;
            double size = Geo.Diagonal(ipts);
            var w = new Welder(Math.Max(size, 1) * (snap ? 1e-9 : 1e-15));
            var map = ipts.Select(p => w.Add(Geo.V(p))).ToArray();
            var tris = new List<int[]>();
            var colrs = new List<HashSet<int>>();
            var seen = new Dictionary<(int, int, int), int>();
            for (int i = 0; i < imts.Count; i++)
            {
                var t = new[] { map[imts[i].V1], map[imts[i].V2], map[imts[i].V3] };
                if (dropDegenerate && (t[0] == t[1] || t[1] == t[2] || t[2] == t[0] ||
                    (w.Points[t[1]] - w.Points[t[0]]).Cross(w.Points[t[2]] - w.Points[t[0]]).Length == 0)) continue;
                var c = idx2colr != null && idx2colr.TryGetValue(i, out var cs) ? cs : Enumerable.Empty<int>();
                var s = t.OrderBy(x => x).ToArray();
                if (mergeRepeated && seen.TryGetValue((s[0], s[1], s[2]), out var k))
                {
                    colrs[k].UnionWith(c);
                    continue;
                }
                seen[(s[0], s[1], s[2])] = tris.Count;
                tris.Add(t);
                colrs.Add(new HashSet<int>(c));
            }
            Geo.Compact(tris, w.Points, out omts, out opts);
            colr2idx = idx2colr == null ? null : new KeyedHashset<int, int>();
            if (colr2idx != null)
                for (int i = 0; i < colrs.Count; i++)
                    foreach (var c in colrs[i]) colr2idx.Add(c, i);
            msg?.Update($"Clean-up: {imts.Count} triangles in, {omts.Count} out\n");
            return true;
        }
    }
}
