/*
 * Wraps the cells of a TetraMesh as numbered domains. Create walks tm.Cells in order, so domain d
 * is cell d, and stores its volume and a Boundary whose mesh comes from CellMesh and whose
 * triangles, in global point ids, are grouped by the colours of their source triangles. CellMesh
 * and Volume read the Cells, Pts and Idx2Colr that Create stores.
 */
using System.Collections.Generic;
using System.Linq;
using devDept.Geometry;
using EntityOperators.Map;

namespace CM2Util
{
    public static class Domain
    {
        /// <summary>The closed cells (domains) found by a TetraMesh: their boundaries and volumes.</summary>
        public class Info
        {
            public Dictionary<int, Boundary> D2Bs { get; } = new Dictionary<int, Boundary>();
            public Dictionary<int, double> D2Vol { get; } = new Dictionary<int, double>();
            /// <summary>The source UIDs of each domain; the arrangement knows colours only, so this stays empty.</summary>
            public Dictionary<int, HashSet<string>> Dom2UIDs { get; } = new Dictionary<int, HashSet<string>>();

            internal List<Cell> Cells { get; private set; }
            internal IList<Point3D> Pts { get; private set; }
            internal KeyedHashset<int, int> Idx2Colr { get; private set; }

            public static Info Create(TetraMesh tm)
            {
                // A missing mesh, cell list or point list gives null rather than an empty Info.
                if (tm?.Cells == null || tm.OPts == null) return null;
                var di = new Info { Cells = tm.Cells, Pts = tm.OPts, Idx2Colr = tm.Idx2Colr };
                for (int d = 0; d < tm.Cells.Count; d++)
                {
                    var c = tm.Cells[d];
                    di.D2Vol.Add(d, c.Volume);
                    // Mesh is renumbered by CellMesh, while Colr2GlobalMTs keeps the cell's own
                    // point ids into Pts.
                    var b = new Boundary { ID = d, Mesh = di.CellMesh(new[] { d }), Colr2GlobalMTs = new Dictionary<int, List<IndexTriangle>>() };
                    // A face whose source triangle has several colours is listed under each of
                    // them; a face with no colour entry appears only in Mesh.
                    for (int f = 0; f < c.Faces.Count; f++)
                        if (di.Idx2Colr.TryGetValue(c.Source[f], out var cs))
                            foreach (var colr in cs)
                            {
                                if (!b.Colr2GlobalMTs.TryGetValue(colr, out var l)) b.Colr2GlobalMTs.Add(colr, l = new List<IndexTriangle>());
                                l.Add(new IndexTriangle(c.Faces[f][0], c.Faces[f][1], c.Faces[f][2]));
                            }
                    di.D2Bs.Add(d, b);
                }
                return di;
            }

            /// <summary>
            /// Unknown domain ids and a null Info add 0, so domains {0, 7} with only cell 0
            /// recorded give cell 0's volume.
            /// </summary>
            public static double Volume(Info di, IEnumerable<int> domains) =>
                domains.Sum(d => di?.D2Vol != null && di.D2Vol.TryGetValue(d, out var v) ? v : 0);

            /// <summary>
            /// The outward boundary of the union of the given cells, its triangles coloured like their
            /// sources; faces between two of the cells are left out.
            /// </summary>
            internal ColouredMesh CellMesh(IEnumerable<int> domains)
            {
                var faces = new List<(int[] f, int src)>();
                foreach (var d in domains)
                    for (int i = 0; i < Cells[d].Faces.Count; i++) faces.Add((Cells[d].Faces[i], Cells[d].Source[i]));
                // A triangle gives one face to each of the two cells it separates, so a source
                // seen twice lies between two selected cells and both its faces are dropped; cells
                // 0 and 1 sharing triangle 5 keep neither copy.
                var shared = new HashSet<int>(faces.GroupBy(x => x.src).Where(g => g.Count() > 1).Select(g => g.Key));
                faces.RemoveAll(x => shared.Contains(x.src));
                var map = new Dictionary<int, int>();
                var pts = new List<Point3D>();
                var ts = new List<IndexTriangle>();
                var idx2colr = new KeyedHashset<int, int>();
                foreach (var (f, src) in faces)
                {
                    var v = f.Select(i =>
                    {
                        // Points are copied and renumbered in order of first use, so the mesh
                        // holds only the points its faces use.
                        if (!map.TryGetValue(i, out var j)) { map.Add(i, j = pts.Count); pts.Add(new Point3D(Pts[i].X, Pts[i].Y, Pts[i].Z)); }
                        return j;
                    }).ToArray();
                    // Colours are keyed by the new triangle index, which is ts.Count before the
                    // add.
                    if (Idx2Colr.TryGetValue(src, out var cs)) idx2colr.Add(ts.Count, cs);
                    ts.Add(new IndexTriangle(v[0], v[1], v[2]));
                }
                // The volume is the sum of the cells' recorded volumes, not one measured from the
                // kept faces.
                return ColouredMesh.Create(ts, pts, idx2colr, Volume(this, domains));
            }
        }
    }
}
