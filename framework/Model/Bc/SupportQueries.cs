using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Eyeshot.Entities;
using devDept.Geometry;

namespace RFC
{
    public partial class CAD3DGraph
    {
        /// <summary>True for the roles of the model's geometry (geology and excavation volumes) that supports are laid on.</summary>
        public static bool IsActiveGeometryRole(string role) => role == GEOLOGY_ROLE || role == EXCAVATION_ROLE;
    }

    /// <summary>Nodes are the same node when their UIDs are.</summary>
    public class CAD3DNodeEqualityComparer : IEqualityComparer<CAD3DNode>
    {
        public bool Equals(CAD3DNode a, CAD3DNode b) => ReferenceEquals(a, b) || (a != null && b != null && a.UID == b.UID);

        public int GetHashCode(CAD3DNode node) => node?.UID?.GetHashCode() ?? 0;
    }

    public static partial class Geometer
    {
        /// <summary>
        /// The face pieces gathered into continuous patches (pieces sharing an edge, by vertex position): per patch
        /// one mesh of its triangles, its level (Face) and the indices of its pieces in the list given.
        /// </summary>
        public static List<Tuple<Entity, EntityLevel, List<int>>> getEntityFromEntityPieces(List<EntityPiece> pieces)
        {
            var parent = Enumerable.Range(0, pieces.Count).ToArray();
            int Find(int i) => parent[i] == i ? i : (parent[i] = Find(parent[i]));
            var edgeOwner = new Dictionary<((long, long, long), (long, long, long)), int>();
            (long, long, long) Key(Point3D p) => ((long)Math.Round(p.X * 1e6), (long)Math.Round(p.Y * 1e6), (long)Math.Round(p.Z * 1e6));
            for (int i = 0; i < pieces.Count; i++)
            {
                var f = pieces[i].GetUnfilteredFace();
                foreach (var t in f.Item1)
                    foreach (var (a, b) in new[] { (t.V1, t.V2), (t.V2, t.V3), (t.V3, t.V1) })
                    {
                        var ka = Key(f.Item2[a]);
                        var kb = Key(f.Item2[b]);
                        var edge = ka.CompareTo(kb) < 0 ? (ka, kb) : (kb, ka);
                        if (edgeOwner.TryGetValue(edge, out int j))
                            parent[Find(i)] = Find(j);
                        else
                            edgeOwner[edge] = i;
                    }
            }
            var groups = new List<Tuple<Entity, EntityLevel, List<int>>>();
            foreach (var g in Enumerable.Range(0, pieces.Count).GroupBy(Find))
            {
                var vertices = new List<Point3D>();
                var triangles = new List<IndexTriangle>();
                foreach (int i in g)
                {
                    var f = pieces[i].GetUnfilteredFace();
                    int offset = vertices.Count;
                    vertices.AddRange(f.Item2.Select(p => (Point3D)p.Clone()));
                    triangles.AddRange(f.Item1.Select(t => new IndexTriangle(t.V1 + offset, t.V2 + offset, t.V3 + offset)));
                }
                groups.Add(Tuple.Create((Entity)new Mesh(vertices, triangles), EntityLevel.Face, g.ToList()));
            }
            return groups;
        }
    }
}
