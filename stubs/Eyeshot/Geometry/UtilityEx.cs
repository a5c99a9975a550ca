// Stand-in for devDept.Geometry.UtilityEx of the Eyeshot CAD component (not served): Delaunay
// triangulation of points seen from above (their X and Y), by Bowyer-Watson insertion.
using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Eyeshot.Entities;

namespace devDept.Geometry
{
    public static class UtilityEx
    {
        /// <summary>
        /// The Delaunay triangles of the points' X, Y positions (repeats taken once), wound
        /// counter-clockwise seen from +Z, over copies of the points with their Z kept; null when
        /// fewer than three points or all of them lie on a line.
        /// </summary>
        public static Mesh Triangulate(IList<Point3D> points, Mesh.natureType meshNature)
        {
            var pts = points.Distinct().Select(p => (Point3D)p.Clone()).ToList();
            int n = pts.Count;
            if (n < 3)
                return null;
            double minX = pts.Min(p => p.X), minY = pts.Min(p => p.Y), maxX = pts.Max(p => p.X), maxY = pts.Max(p => p.Y);
            double size = Math.Max(maxX - minX, maxY - minY);
            if (size == 0)
                return null;
            double mx = (minX + maxX) / 2, my = (minY + maxY) / 2;
            var xy = pts.Select(p => (p.X, p.Y)).ToList();
            xy.Add((mx - 20 * size, my - 10 * size));
            xy.Add((mx + 20 * size, my - 10 * size));
            xy.Add((mx, my + 20 * size));
            var tris = new List<(int A, int B, int C)> { (n, n + 1, n + 2) };

            for (int i = 0; i < n; i++)
            {
                var (px, py) = xy[i];
                var bad = tris.Where(t => InCircle(xy[t.A], xy[t.B], xy[t.C], px, py)).ToList();
                var edges = new Dictionary<(int, int), int>();
                foreach (var t in bad)
                    foreach (var e in new[] { (t.A, t.B), (t.B, t.C), (t.C, t.A) })
                    {
                        var key = e.Item1 < e.Item2 ? e : (e.Item2, e.Item1);
                        edges[key] = edges.TryGetValue(key, out var c) ? c + 1 : 1;
                    }
                foreach (var t in bad)
                    tris.Remove(t);
                foreach (var t in bad)
                    foreach (var e in new[] { (t.A, t.B), (t.B, t.C), (t.C, t.A) })
                        if (edges[e.Item1 < e.Item2 ? e : (e.Item2, e.Item1)] == 1)
                            tris.Add((e.Item1, e.Item2, i));
            }

            var kept = tris.Where(t => t.A < n && t.B < n && t.C < n && Math.Abs(Cross(xy[t.A], xy[t.B], xy[t.C])) > 1e-12 * size * size).ToList();
            if (kept.Count == 0)
                return null;
            return new Mesh(pts, kept.Select(t => Cross(xy[t.A], xy[t.B], xy[t.C]) > 0 ? new IndexTriangle(t.A, t.B, t.C) : new IndexTriangle(t.A, t.C, t.B)).ToList());
        }

        static double Cross((double X, double Y) a, (double X, double Y) b, (double X, double Y) c) =>
            (b.X - a.X) * (c.Y - a.Y) - (b.Y - a.Y) * (c.X - a.X);

        /// <summary>True when (px, py) lies strictly inside the circle through a, b and c.</summary>
        static bool InCircle((double X, double Y) a, (double X, double Y) b, (double X, double Y) c, double px, double py)
        {
            if (Cross(a, b, c) < 0) { var t = b; b = c; c = t; }
            double ax = a.X - px, ay = a.Y - py, bx = b.X - px, by = b.Y - py, cx = c.X - px, cy = c.Y - py;
            return (ax * ax + ay * ay) * (bx * cy - cx * by) - (bx * bx + by * by) * (ax * cy - cx * ay)
                + (cx * cx + cy * cy) * (ax * by - bx * ay) > 0;
        }
    }
}
