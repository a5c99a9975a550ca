using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using EntityOperators.Map;

namespace CM2Util
{
    /// <summary>
    /// Concatenation of meshes and the colour maps that go with them. A colour map is either
    /// idx2colr (triangle index → colours) or colr2idx (colour → triangle indices).
    /// </summary>
    public static class Misc
    {
        /// <summary>Reports progress; returns true when the caller asked to stop.</summary>
        public delegate bool UpdateProgressCallBack(int percent, string message);

        public static bool Abort(UpdateProgressCallBack pcb, int percent, string message = null) =>
            pcb?.Invoke(percent, message) == true;

        /// <summary>Joins the meshes into one triangle and point list; null meshes add nothing.</summary>
        public static void Concat(IEnumerable<Mesh> meshes, out List<IndexTriangle> tris, out List<Point3D> pts) =>
            Concat(meshes, out tris, out pts, out _);

        /// <summary>
        /// Joins the meshes and colours each triangle with its mesh's position in the sequence plus
        /// firstColour (idx2colr); triangle keys start at firstIndex. A null mesh still takes a colour.
        /// </summary>
        public static void Concat(IEnumerable<Mesh> meshes, out List<IndexTriangle> tris, out List<Point3D> pts,
            out KeyedHashset<int, int> idx2colr, int firstColour = 0, int firstIndex = 0)
        {
            tris = new List<IndexTriangle>();
            pts = new List<Point3D>();
            idx2colr = new KeyedHashset<int, int>();
            int colr = firstColour;
            foreach (var m in meshes ?? Enumerable.Empty<Mesh>())
            {
                if (m?.Vertices != null && m.Triangles != null)
                {
                    int off = pts.Count;
                    foreach (var t in m.Triangles)
                    {
                        idx2colr.Add(firstIndex + tris.Count, colr);
                        tris.Add(new IndexTriangle(t.V1 + off, t.V2 + off, t.V3 + off));
                    }
                    pts.AddRange(m.Vertices.Select(p => new Point3D(p.X, p.Y, p.Z)));
                }
                colr++;
            }
        }

        /// <summary>
        /// Joins the meshes, welds their points and merges repeated triangles; idx2colr gives, for
        /// each triangle left, the positions of the meshes that hold it.
        /// </summary>
        public static bool CleanConcat(IEnumerable<Mesh> meshes, out List<IndexTriangle> tris, out List<Point3D> pts,
            out KeyedHashset<int, int> idx2colr)
        {
            Concat(meshes, out tris, out pts, out var colrs);
            KeyedHashset<int, int> colr2idx = null;
            if (!Repair.BasicCleanUp(tris, ref tris, pts, ref pts, colrs, ref colr2idx))
            {
                idx2colr = null;
                return false;
            }
            idx2colr = IdxToColour(colr2idx);
            return tris.Count > 0;
        }

        /// <summary>Turns a colour → triangles map into a triangle → colours map.</summary>
        public static KeyedHashset<int, int> IdxToColour(this KeyedHashset<int, int> colr2idx) => Invert(colr2idx);

        internal static KeyedHashset<int, int> Invert(KeyedHashset<int, int> map)
        {
            if (map == null) return null;
            var r = new KeyedHashset<int, int>();
            foreach (var kv in map)
                foreach (var v in kv.Value)
                    r.Add(v, kv.Key);
            return r;
        }

        /// <summary>
        /// The triangles that carry any of the given colours, renumbered from 0, with all their
        /// colours (colr2idx) and the map from old to new triangle index.
        /// </summary>
        public static bool SubSet(IList<IndexTriangle> imts, out List<IndexTriangle> omts, KeyedHashset<int, int> colr2idx_in,
            out KeyedHashset<int, int> colr2idx_out, IEnumerable<int> colrs, out Dictionary<int, int> old2new)
        {
            omts = null; colr2idx_out = null; old2new = null;
            if (imts == null || colr2idx_in == null || colrs == null) return false;
            var picked = new SortedSet<int>();
            foreach (var c in colrs)
                if (colr2idx_in.TryGetValue(c, out var ids)) picked.UnionWith(ids.Where(i => i >= 0 && i < imts.Count));
            old2new = new Dictionary<int, int>(picked.Count);
            omts = new List<IndexTriangle>(picked.Count);
            foreach (var i in picked)
            {
                old2new.Add(i, omts.Count);
                omts.Add(imts[i]);
            }
            colr2idx_out = new KeyedHashset<int, int>();
            foreach (var kv in colr2idx_in)
                foreach (var i in kv.Value)
                    if (old2new.TryGetValue(i, out var n)) colr2idx_out.Add(kv.Key, n);
            return true;
        }

        public static Point3D GetBoundingBoxCentre(this IEnumerable<Point3D> pts)
        {
            if (pts == null || !pts.Any(p => p != null)) return null;
            var l = pts.Where(p => p != null).ToList();
            return new Point3D((l.Min(p => p.X) + l.Max(p => p.X)) / 2, (l.Min(p => p.Y) + l.Max(p => p.Y)) / 2, (l.Min(p => p.Z) + l.Max(p => p.Z)) / 2);
        }

        public static void DefaultOutput(out List<IndexTriangle> omts, out List<Point3D> opts, out KeyedHashset<int, int> ofcs,
            out int count1, out int count2)
        {
            omts = null; opts = null; ofcs = null; count1 = 0; count2 = 0;
        }
    }
}
