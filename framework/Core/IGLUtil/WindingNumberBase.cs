using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using EntityOperators.Map;
using IGL_Interop;

namespace IGLUtil
{
    /// <summary>
    /// Generalized winding number of a triangle mesh at query points: the sum of the solid angles
    /// its triangles subtend, over 4π. Results are kept until the next Run, so an instance is not
    /// for use by two threads at once.
    /// </summary>
    public abstract class WindingNumberBase
    {
        public enum Side { INSIDE, OUTSIDE }

        /// <summary>The search structure asked for; every one gives the exact sum here.</summary>
        public enum Topology { GLOBAL_AABB, LARGE, edges }

        double[] _xyz;
        int[] _tris;
        double[] _wn;

        internal bool Set(Mesh mesh)
        {
            if (mesh?.Vertices == null || mesh.Triangles == null || mesh.Triangles.Length == 0) return false;
            _xyz = mesh.Vertices.SelectMany(p => new[] { p.X, p.Y, p.Z }).ToArray();
            _tris = mesh.Triangles.SelectMany(t => new[] { t.V1, t.V2, t.V3 }).ToArray();
            return true;
        }

        public bool Run(QueryDataInterop qd)
        {
            if (_tris == null || qd?.XYZ == null) return false;
            var q = qd.XYZ;
            _wn = new double[qd.Count];
            for (int i = 0; i < _wn.Length; i++)
            {
                double sum = 0;
                for (int t = 0; t < _tris.Length; t += 3)
                {
                    int a = 3 * _tris[t], b = 3 * _tris[t + 1], c = 3 * _tris[t + 2];
                    double ax = _xyz[a] - q[3 * i], ay = _xyz[a + 1] - q[3 * i + 1], az = _xyz[a + 2] - q[3 * i + 2];
                    double bx = _xyz[b] - q[3 * i], by = _xyz[b + 1] - q[3 * i + 1], bz = _xyz[b + 2] - q[3 * i + 2];
                    double cx = _xyz[c] - q[3 * i], cy = _xyz[c + 1] - q[3 * i + 1], cz = _xyz[c + 2] - q[3 * i + 2];
                    double la = Math.Sqrt(ax * ax + ay * ay + az * az), lb = Math.Sqrt(bx * bx + by * by + bz * bz), lc = Math.Sqrt(cx * cx + cy * cy + cz * cz);
                    double det = ax * (by * cz - bz * cy) - ay * (bx * cz - bz * cx) + az * (bx * cy - by * cx);
                    double den = la * lb * lc + (ax * bx + ay * by + az * bz) * lc + (bx * cx + by * cy + bz * cz) * la + (cx * ax + cy * ay + cz * az) * lb;
                    sum += 2 * Math.Atan2(det, den);
                }
                _wn[i] = sum / (4 * Math.PI);
            }
            return true;
        }

        protected abstract Side classify(double windingNumber);

        /// <summary>The indices of the last run's query points that lie on the given side.</summary>
        public bool QueryPointsOf(Side side, out List<int> indices)
        {
            indices = null;
            if (_wn == null) return false;
            indices = Enumerable.Range(0, _wn.Length).Where(i => classify(_wn[i]) == side).ToList();
            return true;
        }
    }

    public static class WindingNumberBaseExtension
    {
        /// <summary>One winding-number check of type T per named mesh, keyed by name.</summary>
        public static bool UID2WN<T>(this IEnumerable<Tuple<Mesh, string>> meshes, out KeyedList<string, WindingNumberBase> uid2wn,
            WindingNumberBase.Topology topology) where T : WindingNumberBase, new()
        {
            uid2wn = null;
            if (meshes == null) return false;
            var r = new KeyedList<string, WindingNumberBase>();
            foreach (var m in meshes)
            {
                var wn = new T();
                if (m?.Item2 == null || !wn.Set(m.Item1)) return false;
                r.Add(m.Item2, wn);
            }
            uid2wn = r;
            return true;
        }

        public static bool Convert<T>(this Mesh mesh, ref T wn) where T : WindingNumberBase, new()
        {
            var w = new T();
            if (!w.Set(mesh)) return false;
            wn = w;
            return true;
        }

        public static bool CreateQueryData(this IList<Point3D> pts, out QueryDataInterop qd)
        {
            qd = null;
            if (pts == null || pts.Count == 0 || pts.Any(p => p == null)) return false;
            qd = new QueryDataInterop(pts.SelectMany(p => new[] { p.X, p.Y, p.Z }).ToArray());
            return true;
        }

        /// <summary>One point per group of triangles: the centroid of the group's largest triangle.</summary>
        public static bool DetermineQueryPoints(IList<List<int>> groups, IList<IndexTriangle> mts, IList<Point3D> pts, out Point3D[] qPts)
        {
            qPts = null;
            if (groups == null || mts == null || pts == null || groups.Any(g => g == null || g.Count == 0)) return false;
            qPts = groups.Select(g => g.Select(i => mts[i]).OrderByDescending(t => Vector3D.Cross(pts[t.V2] - pts[t.V1], pts[t.V3] - pts[t.V1]).Length)
                .Select(t => (pts[t.V1] + pts[t.V2] + pts[t.V3]) / 3).First()).ToArray();
            return true;
        }
    }
}
