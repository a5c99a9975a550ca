using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Geometry;

namespace CM2Util
{
    /// <summary>
    /// Finds the artificial boundary of a model's closed skin: the triangles on its outer hull that
    /// stand vertical or face down (within angleTol radians), as opposed to the terrain above.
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
            indices = new List<int>();
            for (int i = 0; i < _ts.Count; i++)
            {
                V3 a = p[_ts[i].V1], n = (p[_ts[i].V2] - a).Cross(p[_ts[i].V3] - a).Unit() * sign;
                bool wall = Math.Abs(n.Z) <= Math.Sin(_angleTol), floor = n.Z <= -Math.Cos(_angleTol);
                if ((wall || floor) && p.All(v => (v - a).Dot(n) <= tol)) indices.Add(i);
            }
            return true;
        }
    }
}
