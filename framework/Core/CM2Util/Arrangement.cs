/*
 * Splits a set of triangles so that, afterwards, they meet only along shared edges and vertices.
 * The constructor welds the input points through Welder and skips degenerate triangles. Run then
 * pairs triangles whose padded boxes overlap, intersects each pair into points and segments stored
 * per triangle, and spreads points that lie on an edge to every triangle sharing that edge. Next
 * it groups overlapping coplanar triangles by union-find and retriangulates each group in 2D with
 * Cdt. New points all go through the same Welder and _cache, so triangles computing the same
 * intersection get the same point id.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CM2Util
{
    internal struct V3
    {
        public double X, Y, Z;
        public V3(double x, double y, double z) { X = x; Y = y; Z = z; }
        public static V3 operator +(V3 a, V3 b) => new V3(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        public static V3 operator -(V3 a, V3 b) => new V3(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        public static V3 operator *(V3 a, double s) => new V3(a.X * s, a.Y * s, a.Z * s);
        public double Dot(V3 b) => X * b.X + Y * b.Y + Z * b.Z;
        public V3 Cross(V3 b) => new V3(Y * b.Z - Z * b.Y, Z * b.X - X * b.Z, X * b.Y - Y * b.X);
        public double Length => Math.Sqrt(Dot(this));
        /// <summary>
        /// A zero vector is returned unchanged instead of being divided by zero.
        /// </summary>
        public V3 Unit() { double l = Length; return l > 0 ? this * (1 / l) : this; }

        /// <summary>Two unit vectors that make a right-handed frame with this unit normal.</summary>
        public void Frame(out V3 u, out V3 v)
        {
            // The X axis is used unless the normal already lies mostly along X (|X| ≥ 0.6), which
            // keeps the cross product away from zero. Example: normal (0,0,1) gives u =
            // (1,0,0)×(0,0,1) = (0,-1,0) and v = (0,0,1)×(0,-1,0) = (1,0,0), with u×v back to the
            // normal.
            u = (Math.Abs(X) < 0.6 ? new V3(1, 0, 0) : new V3(0, 1, 0)).Cross(this).Unit();
            v = Cross(u);
        }
    }

    /// <summary>Merges points that lie within a tolerance of a point already there (grid hashing).</summary>
    internal class Welder
    {
        readonly double _tol, _cell;
        readonly Dictionary<(long, long, long), List<int>> _grid = new Dictionary<(long, long, long), List<int>>();
        public readonly List<V3> Points = new List<V3>();

        public Welder(double tol)
        {
            _tol = tol;
            // With cells 2·tol wide, any point within tol of p lies at most one cell away on each
            // axis, so the 3×3×3 block around p's cell holds every candidate.
            _cell = 2 * tol;
        }

        (long, long, long) key(V3 p) => ((long)Math.Floor(p.X / _cell), (long)Math.Floor(p.Y / _cell), (long)Math.Floor(p.Z / _cell));

        public int Add(V3 p)
        {
            var (x, y, z) = key(p);
            int best = -1;
            // The search radius starts at tol squared, so only points within tol can win; the
            // nearest one wins, and a tie keeps the one found first.
            double bd = _tol * _tol;
            for (long i = x - 1; i <= x + 1; i++)
                for (long j = y - 1; j <= y + 1; j++)
                    for (long k = z - 1; k <= z + 1; k++)
                        if (_grid.TryGetValue((i, j, k), out var l))
                            foreach (var q in l)
                            {
                                var d = (Points[q] - p).Dot(Points[q] - p);
                                if (d <= bd) { bd = d; best = q; }
                            }
            // A matched point is returned as it is, never moved, so the first point of a cluster
            // fixes its position. Example with tol 0.1: (0,0,0) gets id 0, (0.05,0,0) returns 0,
            // and (0.15,0,0) is 0.15 from it and becomes id 1.
            if (best >= 0) return best;
            Points.Add(p);
            if (!_grid.TryGetValue((x, y, z), out var cell)) _grid.Add((x, y, z), cell = new List<int>());
            cell.Add(Points.Count - 1);
            return Points.Count - 1;
        }
    }

    /// <summary>
    /// Mesh arrangement: every triangle is split along its intersections with the others, so that
    /// afterwards triangles meet only along shared edges and vertices. Coplanar overlapping
    /// triangles are triangulated together and their common pieces come out once, with every
    /// source triangle as a parent.
    /// </summary>
    internal class Arrangement
    {
        struct Seg
        {
            /// <summary>
            /// A and B are ids in the Welder's list.
            /// </summary>
            public int A, B;   // global point ids
            /// <summary>
            /// C1 and C2 name the line the segment lies on, which crossing uses to rebuild exact
            /// crossing points.
            /// </summary>
            public int C1, C2; // carrier: plane of triangle C1 (C2 = -1), or the edge (C1, C2)
        }

        readonly double _tol;
        readonly Welder _w;
        List<V3> P => _w.Points;
        /// <summary>
        /// _t, _n and _d are indexed by input triangle: the welded corners, the unit normal and the
        /// plane offset n·a. _t stays null for a skipped triangle, and every pass tests that first.
        /// </summary>
        readonly int[][] _t;
        readonly V3[] _n;
        readonly double[] _d;
        readonly List<int>[] _pts;
        readonly List<Seg>[] _segs;
        /// <summary>
        /// Union-find parents for coplanar overlaps; each root is the smallest index of its group.
        /// </summary>
        readonly int[] _uf;
        /// <summary>
        /// Keys (a, b, -2-j) hold edge–plane crossings and sorted plane triples hold three-plane
        /// points. The negative third entry keeps the two kinds apart.
        /// </summary>
        readonly Dictionary<(int, int, int), int> _cache = new Dictionary<(int, int, int), int>();
        Dictionary<(int, int), List<int>> _edgePts;

        public readonly List<int[]> Tris = new List<int[]>();
        public readonly List<int[]> Parents = new List<int[]>();
        /// <summary>
        /// Pairs counts intersecting pairs, Cut counts retriangulated triangles, and Failures
        /// counts constraints Cdt could not recover.
        /// </summary>
        public int Pairs, Cut, Failures;
        public List<V3> Points => P;

        public Arrangement(IList<V3> pts, IList<int[]> tris, double tol)
        {
            _tol = tol;
            _w = new Welder(tol);
            // map sends each input point index to its welded id, so input points closer than tol
            // become one vertex.
            var map = pts.Select(p => _w.Add(p)).ToArray();
            int n = tris.Count;
            _t = new int[n][]; _n = new V3[n]; _d = new double[n];
            _pts = new List<int>[n]; _segs = new List<Seg>[n]; _uf = new int[n];
            for (int i = 0; i < n; i++)
            {
                _uf[i] = i;
                var t = new[] { map[tris[i][0]], map[tris[i][1]], map[tris[i][2]] };
                // A triangle that welding collapses onto two corners is left null.
                if (t[0] == t[1] || t[1] == t[2] || t[2] == t[0]) continue;
                V3 a = P[t[0]], b = P[t[1]], c = P[t[2]];
                var cr = (b - a).Cross(c - a);
                double longest = Math.Max((b - a).Length, Math.Max((c - b).Length, (a - c).Length));
                // |cross| is twice the area, so this ratio is the height over the longest edge.
                // Example with tol 0.01: a sliver less than 1e-5 high is skipped.
                if (cr.Length / longest < 1e-3 * tol) continue;
                _t[i] = t; _n[i] = cr.Unit(); _d[i] = _n[i].Dot(a);
                _pts[i] = new List<int>(); _segs[i] = new List<Seg>();
            }
        }

        public void Run()
        {
            // Every pair is intersected before edge points are collected, because
            // collectEdgePoints reads the points and segments all pairs have added.
            foreach (var (i, j) in candidatePairs()) intersect(i, j);
            collectEdgePoints();
            var clusters = new Dictionary<int, List<int>>();
            for (int i = 0; i < _t.Length; i++)
                if (_t[i] != null)
                {
                    // Each group is keyed by its union-find root; a triangle with no coplanar
                    // overlap forms a group of one.
                    int r = find(i);
                    if (!clusters.TryGetValue(r, out var l)) clusters.Add(r, l = new List<int>());
                    l.Add(i);
                }
            var seen = new Dictionary<(int, int, int), int>();
            foreach (var members in clusters.Values)
                foreach (var (tri, parents) in triangulate(members))
                {
                    // Duplicates are found by sorted vertex ids, so the same piece produced by two
                    // groups is kept once with its parents merged. The winding of the first copy
                    // is kept.
                    var s = tri.OrderBy(v => v).ToArray();
                    if (seen.TryGetValue((s[0], s[1], s[2]), out var k))
                        Parents[k] = Parents[k].Union(parents).OrderBy(x => x).ToArray();
                    else
                    {
                        seen.Add((s[0], s[1], s[2]), Tris.Count);
                        Tris.Add(tri);
                        Parents.Add(parents);
                    }
                }
        }

        #region pairs and intersections
        IEnumerable<(int, int)> candidatePairs()
        {
            // Each box is widened by tol, so triangles that only come within tol of each other are
            // still paired.
            var ids = Enumerable.Range(0, _t.Length).Where(i => _t[i] != null).ToArray();
            var lo = new V3[_t.Length]; var hi = new V3[_t.Length];
            foreach (var i in ids)
            {
                V3 a = P[_t[i][0]], b = P[_t[i][1]], c = P[_t[i][2]];
                lo[i] = new V3(Math.Min(a.X, Math.Min(b.X, c.X)) - _tol, Math.Min(a.Y, Math.Min(b.Y, c.Y)) - _tol, Math.Min(a.Z, Math.Min(b.Z, c.Z)) - _tol);
                hi[i] = new V3(Math.Max(a.X, Math.Max(b.X, c.X)) + _tol, Math.Max(a.Y, Math.Max(b.Y, c.Y)) + _tol, Math.Max(a.Z, Math.Max(b.Z, c.Z)) + _tol);
            }
            // This is a sweep along X: after sorting by the lower X bound, the inner loop stops at
            // the first box that starts beyond i's upper bound.
            Array.Sort(ids, (p, q) => lo[p].X.CompareTo(lo[q].X));
            for (int s = 0; s < ids.Length; s++)
            {
                int i = ids[s];
                for (int e = s + 1; e < ids.Length && lo[ids[e]].X <= hi[i].X; e++)
                {
                    int j = ids[e];
                    // Each pair is yielded once, smaller index first.
                    if (lo[j].Y <= hi[i].Y && lo[i].Y <= hi[j].Y && lo[j].Z <= hi[i].Z && lo[i].Z <= hi[j].Z)
                        yield return (Math.Min(i, j), Math.Max(i, j));
                }
            }
        }

        /// <summary>
        /// Distances within tol count as on the plane, which makes near-touching cases exact zeros
        /// for the tests that follow.
        /// </summary>
        double snap(double d) => Math.Abs(d) <= _tol ? 0 : d;

        double[] dists(int i, int j)
        {
            var r = new double[3];
            for (int k = 0; k < 3; k++)
                r[k] = _t[j].Contains(_t[i][k]) ? 0 : snap(_n[j].Dot(P[_t[i][k]]) - _d[j]);
            return r;
        }

        /// <summary>
        /// The test is strict, so one vertex at zero distance already means contact.
        /// </summary>
        static bool oneSide(double[] d) => (d[0] > 0 && d[1] > 0 && d[2] > 0) || (d[0] < 0 && d[1] < 0 && d[2] < 0);

        void intersect(int i, int j)
        {
            var di = dists(i, j);
            var dj = dists(j, i);
            if (oneSide(di) || oneSide(dj)) return;
            // If either triangle has all three vertices on the other's plane, the two are treated
            // as coplanar.
            if (di.All(x => x == 0) || dj.All(x => x == 0))
            {
                coplanar(i, j);
                return;
            }
            // Two non-coplanar triangles sharing two vertices meet only along that shared edge, so
            // there is nothing to add.
            if (_t[i].Count(v => _t[j].Contains(v)) == 2) return;
            var si = cut(i, di, j);
            var sj = cut(j, dj, i);
            // dir runs along the line where the two planes meet, and t(p) orders points along it.
            // dir is not normalised, so the tolerance is scaled by its length.
            var dir = _n[i].Cross(_n[j]);
            double tolD = _tol * dir.Length;
            double t(int p) => dir.Dot(P[p]);
            int loI = si.OrderBy(t).First(), hiI = si.OrderBy(t).Last(), loJ = sj.OrderBy(t).First(), hiJ = sj.OrderBy(t).Last();
            // The overlap of the two intervals starts at the later start and ends at the earlier
            // end.
            int lo = t(loI) >= t(loJ) ? loI : loJ;
            int hi = t(hiI) <= t(hiJ) ? hiI : hiJ;
            if (t(hi) < t(lo) - tolD) return;
            Pairs++;
            // An overlap no longer than the tolerance becomes one point in both triangles.
            // Otherwise each triangle gets the segment, carried by the other triangle's plane.
            if (lo == hi || t(hi) - t(lo) <= tolD)
            {
                addPoint(i, lo);
                addPoint(j, lo);
            }
            else
            {
                addSeg(i, new Seg { A = lo, B = hi, C1 = j, C2 = -1 });
                addSeg(j, new Seg { A = lo, B = hi, C1 = i, C2 = -1 });
            }
        }

        /// <summary>Where triangle i meets the plane of triangle j: its vertices on the plane and its edges' crossings.</summary>
        List<int> cut(int i, double[] d, int j)
        {
            // Vertices on the plane come first, then edges whose ends lie strictly on opposite
            // sides. Distinct drops a crossing that welds onto a vertex.
            var r = new List<int>(3);
            for (int k = 0; k < 3; k++)
                if (d[k] == 0) r.Add(_t[i][k]);
            for (int k = 0; k < 3; k++)
                if (d[k] * d[(k + 1) % 3] < 0)
                    r.Add(edgePlane(_t[i][k], _t[i][(k + 1) % 3], j));
            return r.Distinct().ToList();
        }

        /// <summary>The crossing of edge (a, b) with the plane of triangle j, computed the same way whichever triangle asks.</summary>
        int edgePlane(int a, int b, int j)
        {
            // The edge's ends are sorted so (a, b) and (b, a) share one cache entry and hence one
            // point id.
            if (a > b) { var x = a; a = b; b = x; }
            if (_cache.TryGetValue((a, b, -2 - j), out var id)) return id;
            double da = _n[j].Dot(P[a]) - _d[j], db = _n[j].Dot(P[b]) - _d[j];
            // The ends lie on opposite sides, so s falls between 0 and 1. Example: da = 1 and db =
            // -3 give s = 0.25.
            double s = da / (da - db);
            id = _w.Add(P[a] + (P[b] - P[a]) * s);
            _cache.Add((a, b, -2 - j), id);
            return id;
        }

        void addPoint(int i, int p)
        {
            // A triangle's own corners are never recorded as extra points.
            if (!_t[i].Contains(p)) _pts[i].Add(p);
        }

        void addSeg(int i, Seg s)
        {
            if (s.A == s.B) addPoint(i, s.A);
            else _segs[i].Add(s);
        }

        void coplanar(int i, int j)
        {
            // Both triangles are projected into the frame of i's normal, giving 2D coordinates in
            // a common plane.
            _n[i].Frame(out var u, out var v);
            var a = _t[i].Select(p => (u.Dot(P[p]), v.Dot(P[p]))).ToArray();
            var b = _t[j].Select(p => (u.Dot(P[p]), v.Dot(P[p]))).ToArray();
            // Interiors overlap only if neither triangle's edge lines separate the other. The pair
            // is then merged into one group, its root being the smaller root index.
            if (overlap(a, b) && overlap(b, a))
            {
                int ri = find(i), rj = find(j);
                if (ri != rj) _uf[Math.Max(ri, rj)] = Math.Min(ri, rj);
                return;
            }
            // Triangles that only touch exchange the vertices lying inside one of the other's
            // edges, so that edge is split there.
            for (int k = 0; k < 3; k++)
            {
                if (onBoundary(a, b[k])) addPoint(i, _t[j][k]);
                if (onBoundary(b, a[k])) addPoint(j, _t[i][k]);
            }
        }

        /// <summary>False when an edge line of a separates b from it (b on or beyond the line).</summary>
        bool overlap((double, double)[] a, (double, double)[] b)
        {
            // s makes the test independent of winding, so "outside" is always the positive side
            // times s.
            double s = Math.Sign(orient(a[0], a[1], a[2]));
            for (int k = 0; k < 3; k++)
            {
                var p = a[k]; var q = a[(k + 1) % 3];
                // Points within tol beyond the line count as outside, so triangles that only touch
                // along an edge are not overlapping.
                if (b.All(c => s * dist(p, q, c) <= _tol)) return false;
            }
            return true;
        }

        bool onBoundary((double, double)[] a, (double, double) c)
        {
            for (int k = 0; k < 3; k++)
                if (onSeg(a[k], a[(k + 1) % 3], c)) return true;
            return false;
        }

        int find(int i)
        {
            while (_uf[i] != i) i = _uf[i] = _uf[_uf[i]];
            return i;
        }
        #endregion

        #region 2D helpers
        /// <summary>
        /// Twice the signed area, positive when a, b, c turn counterclockwise.
        /// </summary>
        static double orient((double x, double y) a, (double x, double y) b, (double x, double y) c) =>
            (b.x - a.x) * (c.y - a.y) - (b.y - a.y) * (c.x - a.x);

        static double dist((double x, double y) a, (double x, double y) b, (double x, double y) c)
        {
            double l = Math.Sqrt((b.x - a.x) * (b.x - a.x) + (b.y - a.y) * (b.y - a.y));
            // A zero-length segment gives MaxValue, so it never counts as near or as separating.
            return l > 0 ? orient(a, b, c) / l : double.MaxValue;
        }

        /// <summary>
        /// The projection parameter of c onto ab: 0 at a and 1 at b.
        /// </summary>
        static double param((double x, double y) a, (double x, double y) b, (double x, double y) c) =>
            ((c.x - a.x) * (b.x - a.x) + (c.y - a.y) * (b.y - a.y)) / ((b.x - a.x) * (b.x - a.x) + (b.y - a.y) * (b.y - a.y));

        /// <summary>True when c lies within the tolerance of segment ab, away from its ends.</summary>
        bool onSeg((double x, double y) a, (double x, double y) b, (double x, double y) c)
        {
            if (Math.Abs(dist(a, b, c)) > _tol) return false;
            double t = param(a, b, c), l = Math.Sqrt((b.x - a.x) * (b.x - a.x) + (b.y - a.y) * (b.y - a.y));
            // t·l is the distance along from a; c must be more than tol from both ends.
            return t * l > _tol && (1 - t) * l > _tol;
        }
        #endregion

        #region per-triangle triangulation
        void collectEdgePoints()
        {
            _edgePts = new Dictionary<(int, int), List<int>>();
            for (int i = 0; i < _t.Length; i++)
            {
                if (_t[i] == null) continue;
                // The candidates are every extra point and segment end on triangle i that is not
                // one of its corners.
                var cand = _pts[i].Concat(_segs[i].SelectMany(s => new[] { s.A, s.B })).Distinct().Where(p => !_t[i].Contains(p));
                foreach (var p in cand)
                    for (int k = 0; k < 3; k++)
                    {
                        int a = _t[i][k], b = _t[i][(k + 1) % 3];
                        V3 ab = P[b] - P[a];
                        double s = (P[p] - P[a]).Dot(ab) / ab.Dot(ab);
                        // The point must be within tol of the edge line and more than tol from
                        // both ends.
                        if ((P[a] + ab * s - P[p]).Length <= _tol && s * ab.Length > _tol && (1 - s) * ab.Length > _tol)
                        {
                            // The points are stored under the undirected edge, so a neighbour
                            // sharing that edge picks them up in triangulate even if its own
                            // intersections never produced them.
                            var key = (Math.Min(a, b), Math.Max(a, b));
                            if (!_edgePts.TryGetValue(key, out var l)) _edgePts.Add(key, l = new List<int>());
                            if (!l.Contains(p)) l.Add(p);
                        }
                    }
            }
        }

        IEnumerable<int> edgePoints(int a, int b) =>
            _edgePts.TryGetValue((Math.Min(a, b), Math.Max(a, b)), out var l) ? l : Enumerable.Empty<int>();

        IEnumerable<(int[], int[])> triangulate(List<int> members)
        {
            int r = members[0];
            // A lone triangle with no points, segments or edge points is returned unchanged, as
            // its own parent.
            bool plain = members.Count == 1 && _pts[r].Count == 0 && _segs[r].Count == 0 &&
                !Enumerable.Range(0, 3).Any(k => edgePoints(_t[r][k], _t[r][(k + 1) % 3]).Any());
            if (plain)
                return new[] { (_t[r], new[] { r }) };
            Cut += members.Count;

            // One frame serves the whole group, since its members are coplanar.
            _n[r].Frame(out var u, out var v);
            var ids = new List<int>();
            var xy = new List<(double x, double y)>();
            var local = new Dictionary<int, int>();
            // add gives each global point id one local index with its 2D position, so points
            // shared by members appear once.
            int add(int id)
            {
                if (local.TryGetValue(id, out var l)) return l;
                local.Add(id, ids.Count);
                ids.Add(id);
                xy.Add((u.Dot(P[id]), v.Dot(P[id])));
                return ids.Count - 1;
            }
            // Corners are added first, so local indices below nCorners are corners; corners shared
            // between members count once.
            var corners = members.Select(m => _t[m].Select(add).ToArray()).ToList();
            int nCorners = ids.Count;
            var segs = new List<(int a, int b, Seg c)>();
            foreach (var m in members)
            {
                for (int k = 0; k < 3; k++)
                {
                    int a = _t[m][k], b = _t[m][(k + 1) % 3];
                    // Boundary edges carry their endpoints in C1 and C2, which crossing uses for
                    // exact edge–plane points.
                    segs.Add((add(a), add(b), new Seg { C1 = Math.Min(a, b), C2 = Math.Max(a, b) }));
                    foreach (var p in edgePoints(a, b)) add(p);
                }
                foreach (var p in _pts[m]) add(p);
                foreach (var s in _segs[m]) segs.Add((add(s.A), add(s.B), s));
            }

            // Points outside every member are dropped; points at a member's border go onto it.
            var dropped = new HashSet<int>();
            for (int p = nCorners; p < ids.Count; p++)
            {
                double best = double.MinValue; int bm = -1;
                for (int m = 0; m < members.Count; m++)
                {
                    var c = corners[m];
                    double s = Math.Sign(orient(xy[c[0]], xy[c[1]], xy[c[2]]));
                    // inside is the smallest signed distance to the member's edges: positive
                    // inside, negative outside. The member where it is largest is the best fit.
                    double inside = Enumerable.Range(0, 3).Min(k => s * dist(xy[c[k]], xy[c[(k + 1) % 3]], xy[p]));
                    if (inside > best) { best = inside; bm = m; }
                }
                // A point more than tol outside every member is dropped.
                if (best < -_tol) { dropped.Add(p); continue; }
                if (best < _tol)
                {
                    var c = corners[bm];
                    int k = Enumerable.Range(0, 3).OrderBy(e => Math.Abs(dist(xy[c[e]], xy[c[(e + 1) % 3]], xy[p]))).First();
                    var a = xy[c[k]]; var b = xy[c[(k + 1) % 3]];
                    // A point within tol of the best member's border is moved onto the nearest
                    // edge, clamped between its ends.
                    double t = Math.Max(0, Math.Min(1, param(a, b, xy[p])));
                    xy[p] = (a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t);
                }
            }
            segs.RemoveAll(s => dropped.Contains(s.a) || dropped.Contains(s.b) || s.a == s.b);

            // Split segments at the points on them and at their crossings until none cross.
            for (int pass = 0; pass < 8; pass++)
            {
                var split = new List<(int a, int b, Seg c)>();
                foreach (var s in segs)
                {
                    var on = Enumerable.Range(0, ids.Count).Where(p => p != s.a && p != s.b && !dropped.Contains(p) && onSeg(xy[s.a], xy[s.b], xy[p]))
                        .OrderBy(p => param(xy[s.a], xy[s.b], xy[p])).ToList();
                    int prev = s.a;
                    foreach (var p in on.Append(s.b)) { split.Add((prev, p, s.c)); prev = p; }
                }
                segs = split.GroupBy(s => (Math.Min(s.a, s.b), Math.Max(s.a, s.b))).Select(g => g.First()).ToList();
                bool crossed = false;
                for (int x = 0; x < segs.Count; x++)
                    for (int y = x + 1; y < segs.Count; y++)
                    {
                        var s1 = segs[x]; var s2 = segs[y];
                        if (s1.a == s2.a || s1.a == s2.b || s1.b == s2.a || s1.b == s2.b) continue;
                        var a = xy[s1.a]; var b = xy[s1.b]; var c = xy[s2.a]; var d = xy[s2.b];
                        double o1 = dist(a, b, c), o2 = dist(a, b, d), o3 = dist(c, d, a), o4 = dist(c, d, b);
                        // Only proper crossings count: the ends of each segment lie on opposite
                        // sides of the other, and all four are more than tol from the other line.
                        if (!(o1 * o2 < 0 && o3 * o4 < 0) || Math.Min(Math.Min(Math.Abs(o1), Math.Abs(o2)), Math.Min(Math.Abs(o3), Math.Abs(o4))) <= _tol) continue;
                        // o3 and o4 are the distances of a and b to line cd, so this is where s1
                        // meets it. Example: o3 = 1 and o4 = -3 give t = 0.25.
                        double t = o3 / (o3 - o4);
                        int id = crossing(r, s1.c, s2.c, ids[s1.a], ids[s1.b], t);
                        int before = ids.Count, l = add(id);
                        // Only a new point takes the computed 2D crossing; a point already present
                        // keeps its position.
                        if (l >= before) xy[l] = (a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t);
                        crossed = true;
                    }
                if (!crossed) break;
            }

            // The Cdt's bounding triangle is sized from the kept points only.
            var cdt = new Cdt(xy.Where((p, i) => !dropped.Contains(i)), _tol);
            var toCdt = new int[ids.Count];
            var fromCdt = new Dictionary<int, int>();
            for (int p = 0; p < ids.Count; p++)
            {
                if (dropped.Contains(p)) continue;
                // Insert may return an existing vertex within tol, so two local points can share
                // one Cdt vertex; fromCdt keeps the first one's global id.
                toCdt[p] = cdt.Insert(xy[p].x, xy[p].y);
                if (!fromCdt.ContainsKey(toCdt[p])) fromCdt.Add(toCdt[p], ids[p]);
            }
            foreach (var s in segs)
                if (!cdt.Enforce(toCdt[s.a], toCdt[s.b])) Failures++;

            var result = new List<(int[], int[])>();
            foreach (var t in cdt.T)
            {
                // Triangles touching Cdt vertices 0–2, the bounding triangle, lie outside the
                // group.
                if (t.Any(k => k < 3)) continue;
                var c = ((cdt.X[t[0]] + cdt.X[t[1]] + cdt.X[t[2]]) / 3, (cdt.Y[t[0]] + cdt.Y[t[1]] + cdt.Y[t[2]]) / 3);
                var parents = new List<int>();
                int sign = 0;
                for (int m = 0; m < members.Count; m++)
                {
                    var cm = corners[m];
                    double s = Math.Sign(orient(xy[cm[0]], xy[cm[1]], xy[cm[2]]));
                    // The centroid must lie strictly inside a member for that member to be a
                    // parent; a triangle with no parent is left out.
                    if (Enumerable.Range(0, 3).All(k => s * orient(xy[cm[k]], xy[cm[(k + 1) % 3]], c) > 0))
                    {
                        if (sign == 0) sign = (int)s;
                        parents.Add(members[m]);
                    }
                }
                if (parents.Count == 0) continue;
                var g = t.Select(k => fromCdt[k]).ToArray();
                // A triangle whose corners became one global point is skipped.
                if (g[0] == g[1] || g[1] == g[2] || g[2] == g[0]) continue;
                // Cdt triangles turn counterclockwise, so reversing for a clockwise first parent
                // winds each piece like that parent.
                result.Add((sign > 0 ? g : new[] { g[0], g[2], g[1] }, parents.OrderBy(x => x).ToArray()));
            }
            return result;
        }

        /// <summary>
        /// The point where two carriers cross inside the plane of triangle r: three planes, an edge
        /// and a plane, or else the point at parameter t along the first segment.
        /// </summary>
        int crossing(int r, Seg c1, Seg c2, int a1, int b1, double t)
        {
            // When both carriers are planes, the point is where they meet the plane of r. The
            // sorted triple key returns the same id to every group computing it.
            if (c1.C2 == -1 && c2.C2 == -1 && c1.C1 >= 0 && c2.C1 >= 0)
            {
                var k = new[] { r, c1.C1, c2.C1 }.OrderBy(x => x).ToArray();
                if (_cache.TryGetValue((k[0], k[1], k[2]), out var id)) return id;
                V3 n0 = _n[k[0]], n1 = _n[k[1]], n2 = _n[k[2]];
                var c12 = n1.Cross(n2);
                double det = n0.Dot(c12);
                // A near-zero determinant means the three planes share a line or are parallel, and
                // the code falls through to the other cases.
                if (Math.Abs(det) > 1e-9)
                {
                    // This is Cramer's rule for n_k·p = d_k over the three planes.
                    var p = (c12 * _d[k[0]] + n2.Cross(n0) * _d[k[1]] + n0.Cross(n1) * _d[k[2]]) * (1 / det);
                    id = _w.Add(p);
                    _cache.Add((k[0], k[1], k[2]), id);
                    return id;
                }
            }
            // When one carrier is a boundary edge whose ends lie strictly on opposite sides of the
            // other's plane, edgePlane gives the same point the cut step made.
            foreach (var (e, pl) in new[] { (c1, c2), (c2, c1) })
                if (e.C2 >= 0 && pl.C2 == -1 && pl.C1 >= 0)
                {
                    double da = _n[pl.C1].Dot(P[e.C1]) - _d[pl.C1], db = _n[pl.C1].Dot(P[e.C2]) - _d[pl.C1];
                    if (da * db < 0) return edgePlane(e.C1, e.C2, pl.C1);
                }
            // Otherwise the point is interpolated in 3D at t along the first segment's ends.
            return _w.Add(P[a1] + (P[b1] - P[a1]) * t);
        }
        #endregion
    }

    /// <summary>
    /// A 2D triangulation built by point insertion inside a bounding triangle; constraint edges are
    /// recovered by flipping the edges that cross them.
    /// </summary>
    internal class Cdt
    {
        /// <summary>
        /// X and Y hold the vertex coordinates, and indices 0–2 are the bounding triangle.
        /// </summary>
        public readonly List<double> X = new List<double>(), Y = new List<double>();
        public readonly List<int[]> T = new List<int[]>();
        /// <summary>
        /// Maps each directed edge to the triangle holding it; the opposite direction finds the
        /// neighbour.
        /// </summary>
        readonly Dictionary<(int, int), int> _edges = new Dictionary<(int, int), int>();
        readonly double _tol;

        public Cdt(IEnumerable<(double x, double y)> pts, double tol)
        {
            _tol = tol;
            double x0 = pts.Min(p => p.x), x1 = pts.Max(p => p.x), y0 = pts.Min(p => p.y), y1 = pts.Max(p => p.y);
            // r is ten times the larger extent plus tol. Example: points spanning [0,1]² give
            // centre (0.5, 0.5) and r = 10·(1+tol), far outside every point.
            double cx = (x0 + x1) / 2, cy = (y0 + y1) / 2, r = 10 * (Math.Max(x1 - x0, y1 - y0) + tol);
            X.AddRange(new[] { cx - 2 * r, cx + 2 * r, cx });
            Y.AddRange(new[] { cy - r, cy - r, cy + 2 * r });
            set(-1, 0, 1, 2);
        }

        /// <summary>Puts triangle (a, b, c) at index i (a new one when i is -1), keeping the edge map.</summary>
        void set(int i, int a, int b, int c)
        {
            // An old edge is unmapped only if it still points to i, since another triangle may
            // already have taken it.
            if (i < 0) { i = T.Count; T.Add(null); }
            else
                for (int k = 0; k < 3; k++)
                    if (_edges.TryGetValue((T[i][k], T[i][(k + 1) % 3]), out var j) && j == i) _edges.Remove((T[i][k], T[i][(k + 1) % 3]));
            T[i] = new[] { a, b, c };
            _edges[(a, b)] = i; _edges[(b, c)] = i; _edges[(c, a)] = i;
        }

        double orient(int a, int b, int c) => (X[b] - X[a]) * (Y[c] - Y[a]) - (Y[b] - Y[a]) * (X[c] - X[a]);

        double dist(int a, int b, double x, double y)
        {
            double dx = X[b] - X[a], dy = Y[b] - Y[a];
            // Positive when (x, y) lies left of a→b.
            return (dx * (y - Y[a]) - dy * (x - X[a])) / Math.Sqrt(dx * dx + dy * dy);
        }

        public int Insert(double x, double y)
        {
            int best = -1; double bestMin = double.MinValue;
            // A linear scan picks the triangle whose smallest edge distance is largest: the one
            // containing the point, or the nearest one if none does.
            for (int i = 0; i < T.Count; i++)
            {
                var t = T[i];
                double m = Math.Min(dist(t[0], t[1], x, y), Math.Min(dist(t[1], t[2], x, y), dist(t[2], t[0], x, y)));
                if (m > bestMin) { bestMin = m; best = i; }
            }
            var tb = T[best];
            // A point within tol of a corner of that triangle returns the corner instead of adding
            // a vertex.
            foreach (var k in tb)
                if ((X[k] - x) * (X[k] - x) + (Y[k] - y) * (Y[k] - y) <= _tol * _tol) return k;
            int p = X.Count;
            X.Add(x); Y.Add(y);
            int e = Enumerable.Range(0, 3).OrderBy(k => Math.Abs(dist(tb[k], tb[(k + 1) % 3], x, y))).First();
            int a = tb[e], b = tb[(e + 1) % 3], c = tb[(e + 2) % 3];
            double len = Math.Sqrt((X[b] - X[a]) * (X[b] - X[a]) + (Y[b] - Y[a]) * (Y[b] - Y[a]));
            double along = ((x - X[a]) * (X[b] - X[a]) + (y - Y[a]) * (Y[b] - Y[a])) / len;
            // On the interior of the nearest edge, when a triangle lies across it, the point is
            // snapped onto the edge and both triangles are split into two. Otherwise the triangle
            // is split into three around the point.
            if (Math.Abs(dist(a, b, x, y)) <= _tol && along > _tol && along < len - _tol && _edges.TryGetValue((b, a), out var nb))
            {
                X[p] = X[a] + (X[b] - X[a]) * along / len;
                Y[p] = Y[a] + (Y[b] - Y[a]) * along / len;
                int d = T[nb].First(k => k != a && k != b);
                set(best, c, a, p);
                set(-1, c, p, b);
                set(nb, d, b, p);
                set(-1, d, p, a);
            }
            else
            {
                set(best, a, b, p);
                set(-1, b, c, p);
                set(-1, c, a, p);
            }
            return p;
        }

        /// <summary>
        /// A proper crossing: no shared endpoint, and each segment's ends lie strictly on opposite
        /// sides of the other.
        /// </summary>
        bool crosses(int a, int b, int u, int v) =>
            u != a && u != b && v != a && v != b && orient(a, b, u) * orient(a, b, v) < 0 && orient(u, v, a) * orient(u, v, b) < 0;

        public bool Enforce(int a, int b)
        {
            // An edge that already exists in either direction needs no work.
            if (a == b || _edges.ContainsKey((a, b)) || _edges.ContainsKey((b, a))) return true;
            // Each undirected edge crossing a→b is queued once, by taking only keys with the
            // smaller end first.
            var queue = new Queue<(int, int)>(_edges.Keys.Where(e => e.Item1 < e.Item2 && crosses(a, b, e.Item1, e.Item2)));
            if (queue.Count == 0)
            {
                // Nothing crosses a→b, so a point lies on it: the constraint goes through that point.
                for (int w = 3; w < X.Count; w++)
                {
                    if (w == a || w == b || Math.Abs(dist(a, b, X[w], Y[w])) > _tol) continue;
                    double t = ((X[w] - X[a]) * (X[b] - X[a]) + (Y[w] - Y[a]) * (Y[b] - Y[a])) /
                        ((X[b] - X[a]) * (X[b] - X[a]) + (Y[b] - Y[a]) * (Y[b] - Y[a]));
                    // The constraint is split at the first vertex lying strictly inside it, and
                    // each part is enforced in turn.
                    if (t > 0 && t < 1) return Enforce(a, w) && Enforce(w, b);
                }
                return false;
            }
            for (int guard = 0; queue.Count > 0 && guard < 100000; guard++)
            {
                var (u, v) = queue.Dequeue();
                // Entries whose edge was removed by an earlier flip are skipped.
                if (!_edges.TryGetValue((u, v), out var i) || !_edges.TryGetValue((v, u), out var n)) continue;
                int p = T[i].First(x => x != u && x != v), q = T[n].First(x => x != u && x != v);
                double ou = orient(p, q, u), ov = orient(p, q, v), e = 1e-10 * ((X[q] - X[p]) * (X[q] - X[p]) + (Y[q] - Y[p]) * (Y[q] - Y[p]));
                // A quadrilateral that is not strictly convex cannot be flipped yet, so its edge
                // goes back to the end of the queue.
                if (!(ou * ov < 0 && Math.Abs(ou) > e && Math.Abs(ov) > e))
                {
                    queue.Enqueue((u, v));
                    continue;
                }
                set(i, u, q, p);
                set(n, q, v, p);
                // A new diagonal that still crosses a→b is queued again.
                if (crosses(a, b, p, q)) queue.Enqueue((p, q));
            }
            // The loop can end at the guard with crossings left, so success is judged by whether
            // the edge now exists.
            return _edges.ContainsKey((a, b)) || _edges.ContainsKey((b, a));
        }
    }
}
