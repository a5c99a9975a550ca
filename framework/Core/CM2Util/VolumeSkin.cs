using System.Collections.Generic;
using System.Linq;
using devDept.Geometry;
using EntityOperators.Map;

namespace CM2Util
{
    public static class VolumeSkin
    {
        public class PartitionSettings
        {
            public enum Quality { stupid, ConformalCorners }

            public PartitionSettings() : this(Quality.ConformalCorners) { }

            public PartitionSettings(Quality quality) => QualityLevel = quality;

            public Quality QualityLevel { get; }
            /// <summary>The size of the space being divided (its bounding-box diagonal); 0 when not known.</summary>
            public double SizeOfPartitionSpace { get; set; }
            public Messenger Msg { get; set; }
            public TetraMesh.Settings TSet { get; set; } = new TetraMesh.Settings();
            public IntersectSettings ISet { get; set; } = new IntersectSettings();
        }

        /// <summary>
        /// Intersects the coloured triangles (idx2colr in; the shell's meshes among them under the
        /// shell's colours), then keeps the shell's triangles and, of the others, those inside one of
        /// the shell's volumes (keepInside) or outside all of them. Colours come out as colr2idx.
        /// </summary>
        public static bool MergeAndTrim(Shell shell, IList<IndexTriangle> imts, out List<IndexTriangle> omts, IList<Point3D> ipts, out List<Point3D> opts,
            KeyedHashset<int, int> idx2colr, out KeyedHashset<int, int> colr2idx, IntersectSettings iset, bool keepInside, Messenger msg = null)
        {
            omts = null; opts = null; colr2idx = null;
            if (shell?.Meshes == null || shell.Colrs == null) return false;
            List<IndexTriangle> ts = null; List<Point3D> ps = null; KeyedHashset<int, int> c2i = null; int pairs = 0, cut = 0;
            if (!Intersect.RunHybrid(imts, ref ts, ipts, ref ps, idx2colr, ref c2i, iset, ref pairs, ref cut, msg)) return false;
            var i2c = Misc.IdxToColour(c2i);
            var free = Enumerable.Range(0, ts.Count).Where(i => !(i2c.TryGetValue(i, out var cs) && cs.Overlaps(shell.Colrs))).ToList();
            var inside = new bool[free.Count];
            if (free.Count > 0)
                foreach (var m in shell.Meshes.Where(m => m != null))
                {
                    var r = Boundary.inside(m, free.Select(i => (ps[ts[i].V1] + ps[ts[i].V2] + ps[ts[i].V3]) / 3).ToList());
                    for (int k = 0; k < r.Length; k++) inside[k] |= r[k];
                }
            var drop = new HashSet<int>(free.Where((i, k) => inside[k] != keepInside));
            var keep = Enumerable.Range(0, ts.Count).Where(i => !drop.Contains(i)).ToList();
            Geo.Compact(Geo.Tris(keep.Select(i => ts[i])), ps.Select(Geo.V).ToList(), out omts, out opts);
            colr2idx = new KeyedHashset<int, int>();
            for (int n = 0; n < keep.Count; n++)
                if (i2c.TryGetValue(keep[n], out var cs)) foreach (var c in cs) colr2idx.Add(c, n);
            return true;
        }
    }
}
