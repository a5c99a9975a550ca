// Stand-in for the OBJ reader of devDept.Eyeshot.Translators (Eyeshot CAD component, not served):
// reads the vertices ("v x y z") and faces ("f a b c ...", polygons split as fans, negative
// indices counted from the end) of a Wavefront OBJ file into one mesh per object or group.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using devDept.Eyeshot.Entities;
using devDept.Geometry;

namespace devDept.Eyeshot.Translators
{
    public class ReadOBJ
    {
        private readonly string m_fileName;

        public ReadOBJ(string fileName)
        {
            m_fileName = fileName;
        }

        public Entity[] Entities { get; private set; } = new Entity[0];

        public void DoWork()
        {
            var points = new List<Point3D>();
            var groups = new List<List<(int, int, int)>> { new List<(int, int, int)>() };
            foreach (var raw in File.ReadLines(m_fileName))
            {
                var f = raw.Split(new[] { ' ', '\t' }, System.StringSplitOptions.RemoveEmptyEntries);
                if (f.Length == 0) continue;
                if (f[0] == "v" && f.Length >= 4)
                    points.Add(new Point3D(Num(f[1]), Num(f[2]), Num(f[3])));
                else if ((f[0] == "o" || f[0] == "g") && groups.Last().Count > 0)
                    groups.Add(new List<(int, int, int)>());
                else if (f[0] == "f" && f.Length >= 4)
                {
                    var idx = f.Skip(1).Select(s => int.Parse(s.Split('/')[0], CultureInfo.InvariantCulture))
                        .Select(i => i < 0 ? points.Count + i : i - 1).ToList();
                    for (int i = 1; i + 1 < idx.Count; i++)
                        groups.Last().Add((idx[0], idx[i], idx[i + 1]));
                }
            }
            Entities = groups.Where(g => g.Count > 0).Select(g => (Entity)MakeMesh(points, g)).ToArray();
        }

        static double Num(string s) => double.Parse(s, CultureInfo.InvariantCulture);

        /// <summary>The group's triangles over only the vertices they use.</summary>
        static Mesh MakeMesh(List<Point3D> points, List<(int, int, int)> tris)
        {
            var map = new Dictionary<int, int>();
            var pts = new List<Point3D>();
            int Map(int v)
            {
                if (!map.TryGetValue(v, out var n)) { n = map[v] = pts.Count; pts.Add((Point3D)points[v].Clone()); }
                return n;
            }
            return new Mesh(pts, tris.Select(t => new IndexTriangle(Map(t.Item1), Map(t.Item2), Map(t.Item3))).ToList());
        }
    }
}
