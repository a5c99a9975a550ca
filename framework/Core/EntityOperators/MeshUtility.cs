using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using EntityOperators.Map;

namespace EntityOperators
{
    /// <summary>Triangle-mesh topology and tolerance predicates on index triangles.</summary>
    public static class MeshUtility
    {
        /// <summary>One mesh holding the vertices and triangles of all the meshes (nothing is welded).</summary>
        public static Mesh CombineMesh(IEnumerable<Mesh> meshes)
        {
            var vertices = new List<Point3D>();
            var triangles = new List<IndexTriangle>();
            foreach (Mesh m in meshes)
            {
                int offset = vertices.Count;
                vertices.AddRange(m.Vertices);
                triangles.AddRange(m.Triangles.Select(t => new IndexTriangle(t.V1 + offset, t.V2 + offset, t.V3 + offset)));
            }
            return new Mesh(vertices, triangles);
        }

        /// <summary>Where a point lies on a triangle: strictly inside, on an edge, on a vertex, or off it.</summary>
        public enum CoincidenceType { Inside, Edge, Vertex, Outside }

        /// <summary>An edge with a negative or repeated vertex id.</summary>
        public static bool IsInvalid(this (int V1, int V2) e) => e.V1 < 0 || e.V2 < 0 || e.V1 == e.V2;

        public static bool IsInvalid(this (int V1, int V2, int V3) t) => t.V1 < 0 || t.V2 < 0 || t.V3 < 0 || t.V1 == t.V2 || t.V2 == t.V3 || t.V1 == t.V3;

        /// <summary>A face id with no owner or a negative face number.</summary>
        public static bool IsInvalid(this (string, int) fid) => string.IsNullOrEmpty(fid.Item1) || fid.Item2 < 0;

        /// <summary>True when every edge of the triangles is shared by exactly two of them.</summary>
        public static bool IsClosed(IList<IndexTriangle> mts) =>
            mts != null && mts.Count > 0 && Edge.EdgeToMTList(mts, null, mts.Count * 3 / 2).All(kv => kv.Value.Count == 2);

        /// <summary>
        /// Winds the triangles consistently (OrientTriangles), then all outwards: a closed mesh whose
        /// enclosed volume comes out negative is turned over. False on no triangles.
        /// </summary>
        public static bool FixNormal(Mesh mesh, double tol)
        {
            if (mesh?.Triangles == null || mesh.Triangles.Length == 0 || !OrientTriangles(mesh.Triangles))
                return false;
            var centroid = new Point3D();
            if (mesh.GetVolume(ref centroid) < -tol)
                foreach (var t in mesh.Triangles) { var v = t.V2; t.V2 = t.V3; t.V3 = v; }
            return true;
        }

        /// <summary>Numbers the keys 0, 1, 2 ... in their order.</summary>
        public static Oneto1<K, int> ObjectIdxMap<K>(IEnumerable<K> keys)
        {
            var map = new Oneto1<K, int>();
            foreach (var k in keys)
                map.Add(k, map.ForwardDictionary.Count);
            return map;
        }

        /// <summary>
        /// Flips triangles in place (V2 and V3 swapped) so that each triangle's neighbours across
        /// manifold edges run that edge the other way; each connected part keeps the winding of
        /// its first triangle, the part holding triangle first keeping the winding of that one.
        /// </summary>
        public static bool OrientTriangles(IList<IndexTriangle> mts, int first = 0)
        {
            if (mts == null)
                return false;
            var e2t = Edge.EdgeToMTList(mts, null, mts.Count * 3 / 2);
            var seen = new bool[mts.Count];
            var queue = new Queue<int>();
            for (int k = 0; k < mts.Count; k++)
            {
                int s = (first + k) % mts.Count;
                if (seen[s] || mts[s] == null) continue;
                seen[s] = true;
                queue.Enqueue(s);
                while (queue.Count > 0)
                {
                    var t = mts[queue.Dequeue()];
                    foreach (var (a, b) in new[] { (t.V1, t.V2), (t.V2, t.V3), (t.V3, t.V1) })
                    {
                        if (!e2t.TryGetValue(Edge.Ordered(a, b), out var nbrs) || nbrs.Count != 2) continue;
                        foreach (var n in nbrs)
                        {
                            if (seen[n]) continue;
                            var o = mts[n];
                            if ((o.V1 == a && o.V2 == b) || (o.V2 == a && o.V3 == b) || (o.V3 == a && o.V1 == b))
                            {
                                var v = o.V2; o.V2 = o.V3; o.V3 = v;
                            }
                            seen[n] = true;
                            queue.Enqueue(n);
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Merges repeated points, drops triangles that collapse, and keeps only the used points;
        /// false when nothing is left.
        /// </summary>
        public static bool CleanMesh(IList<Point3D> pts, IList<IndexTriangle> mts,
            out List<Point3D> opts, out List<IndexTriangle> omts)
        {
            opts = null; omts = null;
            if (pts == null || mts == null)
                return false;
            var first = new Dictionary<Point3D, int>();
            var remap = new int[pts.Count];
            for (int i = 0; i < pts.Count; i++)
            {
                if (pts[i] == null) { remap[i] = i; continue; }
                if (!first.TryGetValue(pts[i], out remap[i])) first[pts[i]] = remap[i] = i;
            }
            var tris = new List<IndexTriangle>();
            foreach (var t in mts)
            {
                if (t == null || !pts.IsValidIndex(t.V1, t.V2, t.V3)) continue;
                int a = remap[t.V1], b = remap[t.V2], c = remap[t.V3];
                if (a != b && b != c && c != a)
                    tris.Add(new IndexTriangle(a, b, c));
            }
            return Filter.FilterOutUnusedVertices(tris, pts, out omts, out opts);
        }

        /// <summary>The cleaned mesh (see above), its triangles wound consistently when orient is set; null when nothing is left.</summary>
        public static Mesh CleanMesh(this IList<Point3D> pts, IList<IndexTriangle> mts, bool orient = false) =>
            CleanMesh(pts, mts, out var opts, out var omts) && (!orient || OrientTriangles(omts)) ? new Mesh(opts, omts) : null;

        /// <summary>
        /// True when two triangles lie in one plane (each within max(search_size, tol) of the
        /// other's plane) and share an area: their outlines, in that plane, overlap by more than
        /// tol across every edge direction. The planes are made from the triangles when null.
        /// </summary>
        public static bool AreOverlappingTriangles(IList<Point3D> a, IList<Point3D> b, double search_size,
            Plane plane_a = null, Plane plane_b = null, double tol = 1e-6)
        {
            if (a == null || b == null || a.Count < 3 || b.Count < 3)
                return false;
            plane_a = plane_a ?? new Plane(a[0], a[1], a[2]);
            plane_b = plane_b ?? new Plane(b[0], b[1], b[2]);
            if (plane_a.AxisZ.IsZero || plane_b.AxisZ.IsZero)
                return false;
            var band = Math.Max(search_size, tol);
            if (b.Any(p => Math.Abs(plane_a.DistanceTo(p)) > band) || a.Any(p => Math.Abs(plane_b.DistanceTo(p)) > band))
                return false;
            var a2 = a.Take(3).Select(plane_a.Project).ToArray();
            var b2 = b.Take(3).Select(plane_a.Project).ToArray();
            foreach (var poly in new[] { a2, b2 })
                for (int i = 0; i < 3; i++)
                {
                    var p = poly[i]; var q = poly[(i + 1) % 3];
                    double nx = p.Y - q.Y, ny = q.X - p.X, len = Math.Sqrt(nx * nx + ny * ny);
                    if (len == 0) continue;
                    double minA = a2.Min(s => s.X * nx + s.Y * ny) / len, maxA = a2.Max(s => s.X * nx + s.Y * ny) / len;
                    double minB = b2.Min(s => s.X * nx + s.Y * ny) / len, maxB = b2.Max(s => s.X * nx + s.Y * ny) / len;
                    if (Math.Min(maxA, maxB) - Math.Max(minA, minB) <= tol)
                        return false;
                }
            return true;
        }

        /// <summary>
        /// True when pt lies inside the triangle or within tol of its outline; type tells whether
        /// it is near a vertex, near an edge, or strictly inside (Outside when false).
        /// </summary>
        public static bool IsPointInsideOrOnTriangle(Point2D pt, IList<Point2D> tri, out CoincidenceType type, double tol)
        {
            type = CoincidenceType.Outside;
            if (pt == null || tri == null || tri.Count < 3)
                return false;
            if (tri.Take(3).Any(v => pt.DistanceTo(v) <= tol))
            {
                type = CoincidenceType.Vertex;
                return true;
            }
            double area = Cross(tri[0], tri[1], tri[2]);
            bool inside = area != 0;
            for (int i = 0; i < 3; i++)
            {
                Point2D p = tri[i], q = tri[(i + 1) % 3];
                if (SegmentDistance(pt, p, q) <= tol)
                {
                    type = CoincidenceType.Edge;
                    return true;
                }
                inside &= Cross(p, q, pt) * Math.Sign(area) > 0;
            }
            if (inside)
                type = CoincidenceType.Inside;
            return inside;
        }

        /// <summary>The nearest vertex of the given triangles within tol of pt.</summary>
        public static bool IsFaceVertex(Point3D pt, IList<Point3D> pts, IList<IndexTriangle> mts, out int vertex, double tol)
        {
            vertex = -1;
            double best = double.MaxValue;
            foreach (var v in (mts ?? new IndexTriangle[0]).Where(t => t != null).SelectMany(t => new[] { t.V1, t.V2, t.V3 }))
            {
                if (!pts.IsValidIndex(v)) continue;
                double d = pt.DistanceTo(pts[v]);
                if (d <= tol && d < best) { best = d; vertex = v; }
            }
            return vertex != -1;
        }

        /// <summary>The nearest edge of the given triangles within tol of pt, and pt's foot on it.</summary>
        public static bool IsOnFaceEdge(Point3D pt, IList<Point3D> pts, IList<IndexTriangle> mts,
            out (int V1, int V2) edge, out Point3D on_edge, double tol)
        {
            edge = (-1, -1); on_edge = null;
            double best = double.MaxValue;
            foreach (var t in (mts ?? new IndexTriangle[0]).Where(t => t != null && pts.IsValidIndex(t.V1, t.V2, t.V3)))
                foreach (var e in new[] { Edge.E12(t), Edge.E23(t), Edge.E31(t) })
                {
                    var foot = ClosestOnSegment(pt, pts[e.V1], pts[e.V2]);
                    double d = pt.DistanceTo(foot);
                    if (d <= tol && d < best) { best = d; edge = e; on_edge = foot; }
                }
            return on_edge != null;
        }

        /// <summary>The nearest of the triangles within tol of pt (its index in mts), and pt's closest point on it.</summary>
        public static bool IsOnFace(Point3D pt, IList<Point3D> pts, IList<IndexTriangle> mts,
            out int mt, out Point3D on_face, double tol)
        {
            mt = -1; on_face = null;
            double best = double.MaxValue;
            for (int i = 0; mts != null && i < mts.Count; i++)
            {
                var t = mts[i];
                if (t == null || !pts.IsValidIndex(t.V1, t.V2, t.V3)) continue;
                var foot = ClosestOnTriangle(pt, pts[t.V1], pts[t.V2], pts[t.V3]);
                double d = pt.DistanceTo(foot);
                if (d <= tol && d < best) { best = d; mt = i; on_face = foot; }
            }
            return mt != -1;
        }

        static double Cross(Point2D o, Point2D a, Point2D b) => (a.X - o.X) * (b.Y - o.Y) - (a.Y - o.Y) * (b.X - o.X);

        static double SegmentDistance(Point2D p, Point2D a, Point2D b)
        {
            double dx = b.X - a.X, dy = b.Y - a.Y, l2 = dx * dx + dy * dy;
            double s = l2 == 0 ? 0 : Math.Max(0, Math.Min(1, ((p.X - a.X) * dx + (p.Y - a.Y) * dy) / l2));
            return p.DistanceTo(new Point2D(a.X + s * dx, a.Y + s * dy));
        }

        static Point3D ClosestOnSegment(Point3D p, Point3D a, Point3D b)
        {
            var ab = b - a;
            double l2 = Vector3D.Dot(ab, ab);
            double s = l2 == 0 ? 0 : Math.Max(0, Math.Min(1, Vector3D.Dot(p - a, ab) / l2));
            return a + ab * s;
        }

        static Point3D ClosestOnTriangle(Point3D p, Point3D a, Point3D b, Point3D c)
        {
            var n = Vector3D.Cross(b - a, c - a);
            double n2 = Vector3D.Dot(n, n);
            if (n2 > 0)
            {
                var q = p - n * (Vector3D.Dot(p - a, n) / n2);
                if (Vector3D.Dot(Vector3D.Cross(b - a, q - a), n) >= 0 && Vector3D.Dot(Vector3D.Cross(c - b, q - b), n) >= 0
                    && Vector3D.Dot(Vector3D.Cross(a - c, q - c), n) >= 0)
                    return q;
            }
            return new[] { ClosestOnSegment(p, a, b), ClosestOnSegment(p, b, c), ClosestOnSegment(p, c, a) }
                .OrderBy(f => p.DistanceTo(f)).First();
        }

        public static class Tri
        {
            public static (int V1, int V2, int V3) Ordered(int a, int b, int c)
            {
                var v = new[] { a, b, c };
                System.Array.Sort(v);
                return (v[0], v[1], v[2]);
            }

            /// <summary>
            /// Groups the triangles (all, or those in mtids) into parts joined across edges that are
            /// not in the barrier set and that no more than max_edge_valence of them share.
            /// </summary>
            public static bool FindDisjoint(IList<IndexTriangle> mts, out List<List<int>> groups,
                IEnumerable<int> mtids = null, HashSet<(int V1, int V2)> barrier = null, int max_edge_valence = int.MaxValue)
            {
                groups = null;
                if (mts == null)
                    return false;
                var ids = (mtids ?? Enumerable.Range(0, mts.Count)).Where(i => mts.IsValidIndex(i) && mts[i] != null).Distinct().ToList();
                var e2t = Edge.EdgeToMTList(mts, ids, ids.Count * 3 / 2);
                var seen = new HashSet<int>();
                groups = new List<List<int>>();
                foreach (var s in ids)
                {
                    if (!seen.Add(s)) continue;
                    var g = new List<int> { s };
                    for (int k = 0; k < g.Count; k++)
                    {
                        var t = mts[g[k]];
                        foreach (var e in new[] { Edge.E12(t), Edge.E23(t), Edge.E31(t) })
                        {
                            if (e.IsInvalid() || barrier?.Contains(e) == true || !e2t.TryGetValue(e, out var nbrs) || nbrs.Count > max_edge_valence)
                                continue;
                            g.AddRange(nbrs.Where(seen.Add));
                        }
                    }
                    groups.Add(g);
                }
                return true;
            }

            /// <summary>As above, giving the triangles themselves.</summary>
            public static bool FindDisjoint(IList<IndexTriangle> mts, out List<List<IndexTriangle>> groups,
                IEnumerable<int> mtids = null, HashSet<(int V1, int V2)> barrier = null, int max_edge_valence = int.MaxValue)
            {
                groups = FindDisjoint(mts, out List<List<int>> ids, mtids, barrier, max_edge_valence)
                    ? ids.Select(g => mts.SubSet(g)).ToList() : null;
                return groups != null;
            }
        }

        public static class Edge
        {
            public static (int V1, int V2) Ordered(int a, int b) => a < b ? (a, b) : (b, a);
            public static (int V1, int V2) E12(IndexTriangle t) => Ordered(t.V1, t.V2);
            public static (int V1, int V2) E23(IndexTriangle t) => Ordered(t.V2, t.V3);
            public static (int V1, int V2) E31(IndexTriangle t) => Ordered(t.V3, t.V1);

            /// <summary>Each (ordered) edge of the triangles (all, or those in ids) to the triangles that use it.</summary>
            public static KeyedList<(int V1, int V2), int> EdgeToMTList(IList<IndexTriangle> mts, IEnumerable<int> ids, int capacity)
            {
                var map = new KeyedList<(int V1, int V2), int>(Math.Max(0, capacity));
                foreach (var i in ids ?? Enumerable.Range(0, mts.Count))
                    if (mts[i] != null)
                        foreach (var e in new[] { E12(mts[i]), E23(mts[i]), E31(mts[i]) }.Distinct())
                            map.Add(e, i);
                return map;
            }

            /// <summary>Each (ordered) edge of the triangles (all, or those in ids) to the set of triangles that use it.</summary>
            public static KeyedHashset<(int V1, int V2), int> EdgeToMTMap(IList<IndexTriangle> mts, IEnumerable<int> ids, int capacity)
            {
                var map = new KeyedHashset<(int V1, int V2), int>(Math.Max(0, capacity));
                foreach (var kv in EdgeToMTList(mts, ids, capacity))
                    map.Add(kv.Key, kv.Value);
                return map;
            }

            /// <summary>
            /// Chains the edges into vertex paths that run between vertices not joined to exactly two
            /// edges; the rest form loops, which repeat their first vertex at the end. closedOnly keeps
            /// only the loops.
            /// </summary>
            public static List<List<int>> FindContours(IEnumerable<(int V1, int V2)> edges, bool closedOnly)
            {
                var next = new KeyedList<int, int>();
                foreach (var e in edges.Where(e => !e.IsInvalid()).Select(e => Ordered(e.V1, e.V2)).Distinct())
                {
                    next.Add(e.V1, e.V2);
                    next.Add(e.V2, e.V1);
                }
                var used = new HashSet<(int, int)>();
                var contours = new List<List<int>>();
                List<int> Walk(int a, int b)
                {
                    var path = new List<int> { a };
                    while (used.Add(Ordered(a, b)))
                    {
                        path.Add(b);
                        if (next[b].Count != 2) break;
                        (a, b) = (b, next[b][0] == a ? next[b][1] : next[b][0]);
                    }
                    return path;
                }
                foreach (var v in next.Keys.Where(v => next[v].Count != 2).ToList())
                    foreach (var w in next[v])
                        if (!used.Contains(Ordered(v, w)))
                        {
                            var path = Walk(v, w);
                            if (!closedOnly || path[0] == path[path.Count - 1]) contours.Add(path);
                        }
                foreach (var v in next.Keys.ToList())
                    foreach (var w in next[v])
                        if (!used.Contains(Ordered(v, w)))
                            contours.Add(Walk(v, w));
                return contours;
            }

            /// <summary>Every edge of the triangles, once.</summary>
            public static HashSet<(int V1, int V2)> UniqueEdges(IEnumerable<IndexTriangle> mts) =>
                mts == null ? null : new HashSet<(int V1, int V2)>(mts.Where(t => t != null).SelectMany(t => new[] { E12(t), E23(t), E31(t) }));

            /// <summary>The edges that more than two of the triangles share.</summary>
            public static bool FindNonManifoldEdges(IList<IndexTriangle> mts, out HashSet<(int V1, int V2)> edges, bool verbose = true)
            {
                edges = mts == null ? null : new HashSet<(int V1, int V2)>(EdgeToMTList(mts, null, mts.Count * 3 / 2).Where(kv => kv.Value.Count > 2).Select(kv => kv.Key));
                return edges != null;
            }

            /// <summary>The outline of the triangles: the edges that only one of them uses. False on no triangles.</summary>
            public static bool GetContourEdges(IList<IndexTriangle> mts, out HashSet<(int V1, int V2)> edges)
            {
                edges = null;
                if (mts == null || mts.Count == 0)
                    return false;
                edges = new HashSet<(int V1, int V2)>(EdgeToMTList(mts, null, mts.Count * 3 / 2).Where(kv => kv.Value.Count == 1).Select(kv => kv.Key));
                return true;
            }
        }

        public static class Vert
        {
            public static Point3D[] GetPoints(IndexTriangle t, IList<Point3D> pts) => new[] { pts[t.V1], pts[t.V2], pts[t.V3] };
        }
    }
}
