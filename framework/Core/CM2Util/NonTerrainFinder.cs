using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Geometry;

namespace CM2Util
{
    /// <summary>
    /// Finds the artificial boundary of a model's closed skin: the triangles on its outer hull that
    /// stand vertical or face down (within angleTol radians), as opposed to the terrain above. Only what
    /// stands beyond a triangle's plane off its face (such as a lower bench) takes it off the hull; a
    /// tunnel drawn through the face, longer than the model, stands over the face and leaves it on.
    /// </summary>
    public class NonTerrainFinder
    {
        readonly IList<IndexTriangle> _ts;
        readonly IList<Point3D> _vs;
        readonly double _angleTol;

        public NonTerrainFinder(IList<IndexTriangle> ts, IList<Point3D> vs, double angleTol)
        {
            _ts = ts; _vs = vs; _angleTol = angleTol;
        }

        public bool GetTriangleIndices(out List<int> indices)
        {
            indices = null;
            if (_ts == null || _vs == null || _ts.Count == 0) return false;
            var p = _vs.Select(Geo.V).ToList();
            var o = p[0];
            double sign = Math.Sign(Geo.Volume6(_ts.Select(t => new[] { t.V1, t.V2, t.V3 }), p, o));
            double tol = 1e-6 * Geo.Diagonal(_vs);
            var ns = _ts.Select(t => (p[t.V2] - p[t.V1]).Cross(p[t.V3] - p[t.V1]).Unit() * sign).ToList();
            indices = new List<int>();
            for (int i = 0; i < _ts.Count; i++)
            {
                V3 a = p[_ts[i].V1], n = ns[i];
                bool wall = Math.Abs(n.Z) <= Math.Sin(_angleTol), floor = n.Z <= -Math.Cos(_angleTol);
                // The face: the skin's triangles in this plane facing this way; a vertex beyond the plane
                // counts only where its foot on the plane falls off the face's bounding box.
                List<V3> face = null;
                if ((wall || floor) && p.All(v => (v - a).Dot(n) <= tol || Within(face ??= Enumerable.Range(0, _ts.Count)
                    .Where(j => ns[j].Dot(n) > 1 - 1e-9 && Math.Abs((p[_ts[j].V1] - a).Dot(n)) <= tol)
                    .SelectMany(j => new[] { p[_ts[j].V1], p[_ts[j].V2], p[_ts[j].V3] }).ToList(), v - n * (v - a).Dot(n), tol))) indices.Add(i);
            }
            return true;
        }

        /// <summary>Whether q lies in the bounding box of pts, grown by tol.</summary>
        static bool Within(List<V3> pts, V3 q, double tol) => new Func<V3, double>[] { w => w.X, w => w.Y, w => w.Z }
            .All(c => pts.Min(c) - tol <= c(q) && c(q) <= pts.Max(c) + tol);
    }
}
