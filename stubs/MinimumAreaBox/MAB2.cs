// Stand-in for MinimumAreaBoxCLI.MAB2 of the native minimum-area-box library (not served): the
// smallest-area rectangle around 2D points, from their convex hull and a rectangle side on each hull
// edge in turn (rotating calipers).
using System;
using System.Collections.Generic;
using System.Linq;

namespace MinimumAreaBoxCLI
{
    public class MAB2 : IDisposable
    {
        /// <summary>
        /// xy holds n points as x, y pairs. Out: center[2], axes[4] (two unit axes, the second the
        /// first turned +90 degrees), extent[2] (half sizes along them), angle[1] (of the first axis, radians).
        /// </summary>
        public void ComputeMinimumAreaBoxFromPoints(int n, double[] xy, double[] center, double[] axes, double[] extent, double[] angle)
        {
            var hull = Hull(Enumerable.Range(0, n).Select(i => (x: xy[2 * i], y: xy[2 * i + 1])).ToList());
            double best = double.MaxValue;
            for (int i = 0; i < hull.Count; i++)
            {
                var (ax, ay) = hull[i];
                var (bx, by) = hull[(i + 1) % hull.Count];
                double len = Math.Sqrt((bx - ax) * (bx - ax) + (by - ay) * (by - ay));
                double ux = len > 0 ? (bx - ax) / len : 1, uy = len > 0 ? (by - ay) / len : 0;
                var s = hull.Select(p => p.x * ux + p.y * uy).ToList();
                var t = hull.Select(p => -p.x * uy + p.y * ux).ToList();
                double area = (s.Max() - s.Min()) * (t.Max() - t.Min());
                if (area >= best) continue;
                best = area;
                double sc = (s.Max() + s.Min()) / 2, tc = (t.Max() + t.Min()) / 2;
                center[0] = sc * ux - tc * uy; center[1] = sc * uy + tc * ux;
                axes[0] = ux; axes[1] = uy; axes[2] = -uy; axes[3] = ux;
                extent[0] = (s.Max() - s.Min()) / 2; extent[1] = (t.Max() - t.Min()) / 2;
                angle[0] = Math.Atan2(uy, ux);
            }
        }

        /// <summary>Andrew's monotone chain, counter-clockwise, without collinear points.</summary>
        static List<(double x, double y)> Hull(List<(double x, double y)> pts)
        {
            pts = pts.Distinct().OrderBy(p => p.x).ThenBy(p => p.y).ToList();
            if (pts.Count < 3) return pts;
            var h = new List<(double x, double y)>();
            foreach (var pass in new[] { pts, Enumerable.Reverse(pts).ToList() })
            {
                int start = h.Count;
                foreach (var p in pass)
                {
                    while (h.Count >= start + 2 && Cross(h[h.Count - 2], h[h.Count - 1], p) <= 0) h.RemoveAt(h.Count - 1);
                    h.Add(p);
                }
                h.RemoveAt(h.Count - 1);
            }
            return h;
        }

        static double Cross((double x, double y) o, (double x, double y) a, (double x, double y) b) =>
            (a.x - o.x) * (b.y - o.y) - (a.y - o.y) * (b.x - o.x);

        public void Dispose() { }
    }
}
