using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Geometry;

namespace CM2Util
{
    /// <summary>Conversions between the mesh types and the arrangement's working form.</summary>
    internal static class Geo
    {
        public static V3 V(Point3D p) => new V3(p.X, p.Y, p.Z);

        public static int[][] Tris(IEnumerable<IndexTriangle> ts) => ts.Select(t => new[] { t.V1, t.V2, t.V3 }).ToArray();

        public static double Diagonal(IEnumerable<Point3D> pts)
        {
            var l = pts.ToList();
            if (l.Count == 0) return 0;
            return Math.Sqrt(Math.Pow(l.Max(p => p.X) - l.Min(p => p.X), 2) + Math.Pow(l.Max(p => p.Y) - l.Min(p => p.Y), 2) +
                Math.Pow(l.Max(p => p.Z) - l.Min(p => p.Z), 2));
        }

        /// <summary>Keeps the points the triangles use, in order of first use, and renumbers the triangles.</summary>
        public static void Compact(IList<int[]> tris, IList<V3> pts, out List<IndexTriangle> omts, out List<Point3D> opts)
        {
            var map = new Dictionary<int, int>();
            omts = new List<IndexTriangle>(tris.Count);
            opts = new List<Point3D>();
            foreach (var t in tris)
            {
                var n = new int[3];
                for (int k = 0; k < 3; k++)
                {
                    if (!map.TryGetValue(t[k], out n[k]))
                    {
                        map.Add(t[k], n[k] = opts.Count);
                        opts.Add(new Point3D(pts[t[k]].X, pts[t[k]].Y, pts[t[k]].Z));
                    }
                }
                omts.Add(new IndexTriangle(n[0], n[1], n[2]));
            }
        }

        /// <summary>Six times the signed volume enclosed by the triangles (positive when they face outward).</summary>
        public static double Volume6(IEnumerable<int[]> tris, IList<V3> pts, V3 o)
        {
            double v = 0;
            foreach (var t in tris)
                v += (pts[t[0]] - o).Dot((pts[t[1]] - o).Cross(pts[t[2]] - o));
            return v;
        }
    }
}
