using System.Collections.Generic;
using System.Linq;
using devDept.Geometry;
using EntityOperators.Map;

namespace CM2Util
{
    /// <summary>What a conformity check found.</summary>
    public class Stats
    {
        public int Triangles { get; set; }
        public int IntersectingPairs { get; set; }
        /// <summary>Triangles that another one crosses, overlaps or touches away from their shared vertices.</summary>
        public int NonConformal { get; set; }
    }

    public static class Geometer
    {
        /// <summary>
        /// True when the triangles (after welding, with repeated ones taken once) meet only in whole
        /// shared edges and vertices, so that their arrangement splits nothing.
        /// </summary>
        public static bool CheckConformity(IList<IndexTriangle> tris, IList<Point3D> pts, out Stats stats)
        {
            stats = null;
            List<IndexTriangle> ts = null; List<Point3D> ps = null; KeyedHashset<int, int> c2i = null;
            if (!Repair.BasicCleanUp(tris, ref ts, pts, ref ps, null, ref c2i) || ts.Count == 0) return false;
            var o = Geo.V(Misc.GetBoundingBoxCentre(ps));
            var a = new Arrangement(ps.Select(p => Geo.V(p) - o).ToList(), Geo.Tris(ts), new IntersectSettings().Absolute(Geo.Diagonal(ps)));
            a.Run();
            stats = new Stats { Triangles = ts.Count, IntersectingPairs = a.Pairs, NonConformal = a.Cut };
            return a.Cut == 0;
        }
    }
}
