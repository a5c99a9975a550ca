using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using RFC;
using Rocscience.RTree;

namespace KinematicEngine.RTree
{
    /// <summary>A triangle surface indexed by an R-tree of the triangles' boxes.</summary>
    public class RTreeSurface3D
    {
        protected IList<IndexTriangle> m_mts;
        protected IList<Point3D> m_pts;
        private Rocscience.RTree.RTree<int> _tree;
        private double[][] _boxes;
        private double[] _min, _max;

        public void BuildRTree(IList<IndexTriangle> triangles, IList<Point3D> points)
        {
            m_mts = triangles;
            m_pts = points;
            _tree = new Rocscience.RTree.RTree<int>();
            _boxes = new double[triangles.Count][];
            _min = new[] { double.MaxValue, double.MaxValue, double.MaxValue };
            _max = new[] { double.MinValue, double.MinValue, double.MinValue };
            for (int i = 0; i < triangles.Count; i++)
            {
                var t = triangles[i];
                var b = new double[6];
                for (int d = 0; d < 3; d++)
                {
                    double a = points[t.V1][d], c = points[t.V2][d], e = points[t.V3][d];
                    b[d] = Math.Min(a, Math.Min(c, e));
                    b[d + 3] = Math.Max(a, Math.Max(c, e));
                    _min[d] = Math.Min(_min[d], b[d]);
                    _max[d] = Math.Max(_max[d], b[d + 3]);
                }
                _boxes[i] = b;
                _tree.Add(new Rectangle(b[0], b[1], b[3], b[4], b[2], b[5]), i);
            }
        }

        public int[] GetRTreeHitsBox(Rectangle box) => _tree.Intersects(box).ToArray();

        /// <summary>The triangles whose boxes the ray from start along direction passes through.</summary>
        public IEnumerable<int> GetRTreeHitsAlongRay(Point3D start, Vector3D direction)
        {
            if (m_mts == null || m_mts.Count == 0 || !Clip(start, direction, _min, _max, out double t0, out double t1))
                return new int[0];
            Point3D a = start + direction * t0, b = start + direction * t1;
            var box = new Rectangle(Math.Min(a.X, b.X), Math.Min(a.Y, b.Y), Math.Max(a.X, b.X), Math.Max(a.Y, b.Y), Math.Min(a.Z, b.Z), Math.Max(a.Z, b.Z));
            return _tree.Intersects(box).Where(i => Clip(start, direction, _boxes[i], out _, out _));
        }

        /// <summary>Where the ray crosses the surface: distances t ≥ 0 along the unit direction and a triangle there, nearest first.</summary>
        internal List<(double t, int tri)> RayHits(Point3D start, Vector3D direction)
        {
            var hits = new List<(double, int)>();
            foreach (int i in GetRTreeHitsAlongRay(start, direction))
            {
                var tri = m_mts[i];
                var hit = default(Vector3);
                if (RFCIntersection.ray_triangle(start.to_vector3(), direction.to_vector3(), m_pts[tri.V1].to_vector3(),
                        m_pts[tri.V2].to_vector3(), m_pts[tri.V3].to_vector3(), ref hit))
                    hits.Add((Vector3D.Dot(hit.to_point3d() - start, direction), i));
            }
            // A line through an edge or a corner meets each triangle there: those hits are one crossing.
            var crossings = new List<(double t, int tri)>();
            foreach (var h in hits.OrderBy(h => h.Item1))
                if (crossings.Count == 0 || h.Item1 - crossings[crossings.Count - 1].t > 1e-9 * (1 + Math.Abs(h.Item1)))
                    crossings.Add(h);
            return crossings;
        }

        /// <summary>How much of the ray from start along the unit direction, up to length, lies inside the closed surface; inside: whether start does.</summary>
        internal double LengthInside(Point3D start, Vector3D direction, double length, out bool inside)
        {
            var ts = RayHits(start, direction).Select(h => h.t).ToList();
            inside = ts.Count % 2 == 1;
            bool isIn = inside;
            double sum = 0, from = 0;
            foreach (double t in ts.Concat(new[] { double.MaxValue }))
            {
                if (isIn)
                    sum += Math.Max(0, Math.Min(t, length) - Math.Min(from, length));
                isIn = !isIn;
                from = t;
            }
            return sum;
        }

        /// <summary>
        /// The triangle that holds point p within distance tol, with p's barycentric weights on its vertices.
        /// </summary>
        internal bool TryLocate(Point3D p, double tol, out int triangle, out double w1, out double w2, out double w3)
        {
            triangle = -1; w1 = w2 = w3 = 0;
            if (_tree == null)
                return false;
            foreach (int i in _tree.Intersects(new Rectangle(p.X - tol, p.Y - tol, p.X + tol, p.Y + tol, p.Z - tol, p.Z + tol)))
            {
                var t = m_mts[i];
                Point3D a = m_pts[t.V1], b = m_pts[t.V2], c = m_pts[t.V3];
                var n = Vector3D.Cross(b - a, c - a);
                double area2 = n.Length;
                if (area2 == 0 || Math.Abs(Vector3D.Dot(p - a, n)) / area2 > tol)
                    continue;
                double u = Vector3D.Dot(Vector3D.Cross(c - b, p - b), n) / (area2 * area2);
                double v = Vector3D.Dot(Vector3D.Cross(a - c, p - c), n) / (area2 * area2);
                double w = 1 - u - v;
                double slack = tol / Math.Sqrt(area2);
                if (u >= -slack && v >= -slack && w >= -slack)
                {
                    triangle = i; w1 = u; w2 = v; w3 = w;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Sums a quantity over where the mesh overlaps the surface: each mesh triangle clipped in its plane against each
        /// surface triangle that lies in that plane, the overlap fanned into triangles, each given by the surface triangle,
        /// the weights of its centroid on that triangle's vertices and its area vector (wound as the mesh).
        /// </summary>
        internal Vector3D SumOverlap(Mesh mesh, Func<IndexTriangle, double, double, double, Vector3D, Vector3D> piece)
        {
            var sum = new Vector3D(0, 0, 0);
            double tol = Tolerance();
            foreach (var t in _tree == null ? new IndexTriangle[0] : mesh.Triangles)
            {
                Point3D[] p = { mesh.Vertices[t.V1], mesh.Vertices[t.V2], mesh.Vertices[t.V3] };
                foreach (int i in _tree.Intersects(new Rectangle(p.Min(q => q.X) - tol, p.Min(q => q.Y) - tol, p.Max(q => q.X) + tol, p.Max(q => q.Y) + tol, p.Min(q => q.Z) - tol, p.Max(q => q.Z) + tol)))
                {
                    var s = m_mts[i];
                    Point3D[] l = { m_pts[s.V1], m_pts[s.V2], m_pts[s.V3] };
                    var n = Vector3D.Cross(l[1] - l[0], l[2] - l[0]);
                    double area2 = n.Length;
                    if (area2 == 0 || p.Any(q => Math.Abs(Vector3D.Dot(q - l[0], n)) / area2 > tol))
                        continue;
                    var overlap = p.ToList();
                    for (int k = 0; k < 3; k++)
                        overlap = ClipInside(overlap, l[k], Vector3D.Cross(n, l[(k + 1) % 3] - l[k]));
                    for (int k = 1; k + 1 < overlap.Count; k++)
                    {
                        var c = (overlap[0] + overlap[k] + overlap[k + 1]) / 3;
                        double u = Vector3D.Dot(Vector3D.Cross(l[2] - l[1], c - l[1]), n) / (area2 * area2), v = Vector3D.Dot(Vector3D.Cross(l[0] - l[2], c - l[2]), n) / (area2 * area2);
                        sum += piece(s, u, v, 1 - u - v, JointFace.TriangleAreaVector(overlap[0], overlap[k], overlap[k + 1]));
                    }
                }
            }
            return sum;
        }

        /// <summary>The part of a flat polygon on the inward side of the plane through a along the inward normal.</summary>
        private static List<Point3D> ClipInside(List<Point3D> polygon, Point3D a, Vector3D inward)
        {
            var kept = new List<Point3D>();
            for (int k = 0; k < polygon.Count; k++)
            {
                Point3D p = polygon[k], q = polygon[(k + 1) % polygon.Count];
                double dp = Vector3D.Dot(p - a, inward), dq = Vector3D.Dot(q - a, inward);
                if (dp >= 0)
                    kept.Add(p);
                if (dp * dq < 0)
                    kept.Add(p + dp / (dp - dq) * (q - p));
            }
            return kept;
        }

        /// <summary>A tolerance for coincidence tests: a small fraction of the surface's extent.</summary>
        internal double Tolerance() => m_mts == null || m_mts.Count == 0 ? 0 :
            1e-4 * Math.Sqrt(Enumerable.Range(0, 3).Sum(d => (_max[d] - _min[d]) * (_max[d] - _min[d])));

        private static bool Clip(Point3D o, Vector3D d, double[] box, out double t0, out double t1) =>
            Clip(o, d, box, box.Skip(3).ToArray(), out t0, out t1);

        /// <summary>Slab test: the part t0 .. t1 (t ≥ 0) of the ray inside the box, if any.</summary>
        private static bool Clip(Point3D o, Vector3D d, double[] min, double[] max, out double t0, out double t1)
        {
            t0 = 0; t1 = double.MaxValue;
            for (int k = 0; k < 3; k++)
            {
                double pad = 1e-9 * (1 + Math.Abs(min[k]) + Math.Abs(max[k]));
                if (Math.Abs(d[k]) < 1e-300)
                {
                    if (o[k] < min[k] - pad || o[k] > max[k] + pad) return false;
                    continue;
                }
                double a = (min[k] - pad - o[k]) / d[k], b = (max[k] + pad - o[k]) / d[k];
                t0 = Math.Max(t0, Math.Min(a, b));
                t1 = Math.Min(t1, Math.Max(a, b));
                if (t0 > t1) return false;
            }
            return true;
        }
    }
}
