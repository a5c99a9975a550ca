using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using EntityOperators.Map;
using IGLUtil;

namespace CM2Util
{
    /// <summary>Boolean operations on closed meshes, through the cells of their arrangement.</summary>
    public static class Boolean
    {
        /// <summary>Inside a closed volume: a winding number of magnitude above one half, whichever way the volume faces.</summary>
        public class IsInsideVolumeCheck : WindingNumberBase
        {
            protected override Side classify(double windingNumber) => Math.Abs(windingNumber) > 0.5 ? Side.INSIDE : Side.OUTSIDE;
        }

        /// <summary>The union of the volumes, one mesh per connected piece.</summary>
        public static List<Mesh> Union(IEnumerable<Mesh> meshes, VolumeSkin.PartitionSettings pset = null) =>
            apply(meshes.ToList(), pset, ins => ins.Any(x => x));

        /// <summary>The volume a less the volumes bs, one mesh per connected piece.</summary>
        public static List<Mesh> Difference(Mesh a, IEnumerable<Mesh> bs, VolumeSkin.PartitionSettings pset = null) =>
            apply(new[] { a }.Concat(bs).ToList(), pset, ins => ins[0] && !ins.Skip(1).Any(x => x));

        /// <summary>
        /// The volume cut by the surfaces: one closed mesh per cell of their arrangement that lies inside the
        /// volume. A surface that cuts nothing leaves the volume whole.
        /// </summary>
        public static List<Mesh> Divide(Mesh volume, IEnumerable<Mesh> surfaces, VolumeSkin.PartitionSettings pset = null)
        {
            var cells = arrange(new[] { volume }.Concat(surfaces).ToList(), pset, out var aps);
            if (cells == null) return null;
            var pieces = new List<Mesh>();
            foreach (var c in cells)
            {
                var cm = Boundary.compact(c.Faces.Select(f => new IndexTriangle(f[0], f[1], f[2])), aps);
                var p = Boundary.interiorPoint(cm.Triangles, cm.Vertices, cm);
                if (p != null && Boundary.inside(volume, new[] { p })[0])
                    pieces.Add(cm);
            }
            return pieces;
        }

        /// <summary>The closed cells of the meshes' arrangement, over its points aps; null where a mesh is empty or the arrangement fails.</summary>
        static List<Cell> arrange(List<Mesh> ms, VolumeSkin.PartitionSettings pset, out List<Point3D> aps)
        {
            aps = null;
            if (ms.Any(m => m?.Vertices == null || m.Triangles == null)) return null;
            Misc.Concat(ms, out var ts, out var ps);
            if (!Intersect.Run(ts, out var ats, ps, out aps, null, out _, pset?.ISet ?? new IntersectSettings(), out _, out _, out _)) return null;
            var o = Geo.V(Misc.GetBoundingBoxCentre(aps));
            var v = aps.Select(p => Geo.V(p) - o).ToList();
            double size = Geo.Diagonal(aps);
            return CellFinder.Find(Geo.Tris(ats), v, 1e-12 * size * size * size);
        }

        /// <summary>The outward boundary of the cells of the meshes' arrangement whose inside-ness (per mesh) passes keep.</summary>
        static List<Mesh> apply(List<Mesh> ms, VolumeSkin.PartitionSettings pset, Func<bool[], bool> keep)
        {
            var cells = arrange(ms, pset, out var aps);
            if (cells == null) return null;
            var faces = new List<(int[] f, int src)>();
            foreach (var c in cells)
            {
                var cm = Boundary.compact(c.Faces.Select(f => new IndexTriangle(f[0], f[1], f[2])), aps);
                var p = Boundary.interiorPoint(cm.Triangles, cm.Vertices, cm);
                if (p == null || !keep(ms.Select(m => Boundary.inside(m, new[] { p })[0]).ToArray())) continue;
                for (int i = 0; i < c.Faces.Count; i++) faces.Add((c.Faces[i], c.Source[i]));
            }
            var shared = new HashSet<int>(faces.GroupBy(x => x.src).Where(g => g.Count() > 1).Select(g => g.Key));
            var kept = faces.Where(x => !shared.Contains(x.src)).Select(x => new IndexTriangle(x.f[0], x.f[1], x.f[2])).ToList();
            return Boundary.components(kept, aps.Count).Select(g => Boundary.compact(g.Select(i => kept[i]), aps)).ToList();
        }

        /// <summary>Volumes that already meet in shared triangles (conformal).</summary>
        public static class Conformal
        {
            /// <summary>Joins the volumes: triangles they share are dropped, and each connected piece becomes one mesh.</summary>
            public static List<Mesh> Merge(IEnumerable<Mesh> meshes, bool verbose = false)
            {
                if (meshes == null) return null;
                Misc.Concat(meshes, out var ts, out var ps);
                KeyedHashset<int, int> c2i = null;
                if (!Repair.BasicCleanUp(ts, ref ts, ps, ref ps, null, ref c2i, null, true, true, false)) return null;
                var once = ts.GroupBy(t => string.Join(",", new[] { t.V1, t.V2, t.V3 }.OrderBy(x => x))).Where(g => g.Count() == 1).Select(g => g.First()).ToList();
                return Boundary.components(once, ps.Count).Select(g => Boundary.compact(g.Select(i => once[i]), ps)).ToList();
            }

            /// <summary>The outer boundary of conformal volumes, one mesh per connected piece.</summary>
            public static List<Mesh> Union(IEnumerable<Mesh> meshes, bool verbose = false) => Merge(meshes, verbose);
        }
    }
}
