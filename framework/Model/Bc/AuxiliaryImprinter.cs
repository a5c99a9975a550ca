using System;
using System.Collections.Generic;
using System.Linq;
using CM2Util;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using EntityOperators.Map;

namespace RFC
{
    /// <summary>A node's geometry with the outline of a wizard's shape imprinted on it (its first parent is the node).</summary>
    public class SurfaceImprintGeometryNode : GeometryNode
    {
        public SurfaceImprintGeometryNode(string uid, string name, Mesh imprinted, GeometryNode imprintedNode, CAD3DGraph graph)
            : base(uid, name, imprinted, graph, true, false)
        {
            Role = imprintedNode.Role;
            addParent(imprintedNode);
        }
    }

    /// <summary>The flat faces of an imprinted node: groups of triangles, each in a component (0: inside the imprinting shape, 1: outside).</summary>
    public partial class SubEntityList
    {
        public GeometryNode Owner { get; set; }
        public List<List<int>> Faces { get; set; } = new List<List<int>>();
        public Dictionary<int, int> FaceToComponentMap { get; set; } = new Dictionary<int, int>();

        /// <summary>One face piece per face, in face order, each holding the mesh of its face's triangles.</summary>
        public List<EntityPiece> GetFaceEntityPieces() =>
            Faces.Select(f => new EntityPiece(Owner, Owner?.CleanEntity is Mesh m ? AuxiliaryImprinter.compact(f.Select(i => m.Triangles[i]), m.Vertices) : null, EntityLevel.Face)).ToList();
    }

    public partial class EntityPiece
    {
        /// <summary>The piece's triangles (all of the mesh's for a whole body) and the mesh's vertices.</summary>
        public Tuple<List<IndexTriangle>, IList<Point3D>> GetUnfilteredFace()
        {
            var mesh = Entity as Mesh;
            if (mesh == null)
                return Tuple.Create(new List<IndexTriangle>(), (IList<Point3D>)new List<Point3D>());
            var tris = Indices.Count > 0 ? Indices.Select(i => mesh.Triangles[i]).ToList() : mesh.Triangles.ToList();
            return Tuple.Create(tris, (IList<Point3D>)mesh.Vertices);
        }
    }

    public partial class Geometer
    {
        /// <summary>A flat face's plane, its boundary loops (closed polylines) and the region they bound.</summary>
        public static void getFaceGeometry(EntityPiece face, ref Plane plane, ref List<ICurve> curves, ref Region region)
        {
            var f = face.GetUnfilteredFace();
            var pts = f.Item2;
            curves = boundaryLoops(f.Item1, pts).Cast<ICurve>().ToList();
            var normal = face.GetNormal() ?? new Vector3D(0, 0, 1);
            plane = new Plane(f.Item1.Count > 0 ? pts[f.Item1[0].V1] : new Point3D(0, 0, 0), normal);
            region = new Region(curves, plane);
        }
    }

    public partial class Geometer
    {
        /// <summary>The boundary loops (closed polylines) of triangles: their edges used by one triangle, in the triangles' direction.</summary>
        internal static List<LinearPath> boundaryLoops(IList<IndexTriangle> tris, IList<Point3D> pts)
        {
            var count = new Dictionary<(int, int), int>();
            foreach (var t in tris)
                foreach (var e in new[] { (t.V1, t.V2), (t.V2, t.V3), (t.V3, t.V1) })
                {
                    var k = e.Item1 < e.Item2 ? e : (e.Item2, e.Item1);
                    count[k] = count.TryGetValue(k, out int c) ? c + 1 : 1;
                }
            var next = new Dictionary<int, int>();
            foreach (var t in tris)
                foreach (var e in new[] { (t.V1, t.V2), (t.V2, t.V3), (t.V3, t.V1) })
                    if (count[e.Item1 < e.Item2 ? e : (e.Item2, e.Item1)] == 1)
                        next[e.Item1] = e.Item2;
            var loops = new List<LinearPath>();
            while (next.Count > 0)
            {
                int start = next.Keys.First(), v = start;
                var loop = new List<Point3D>();
                while (next.TryGetValue(v, out int w))
                {
                    loop.Add(pts[v]);
                    next.Remove(v);
                    v = w;
                }
                loop.Add(pts[start]);
                loops.Add(new LinearPath(loop));
            }
            return loops;
        }
    }

    /// <summary>Imprints a closed shape on a node's mesh: the node's faces are split along the shape's surface.</summary>
    public static class AuxiliaryImprinter
    {
        /// <summary>
        /// The target's mesh split where the primitive's surface crosses it, as a new imprint node (not added to
        /// the graph) whose faces (flat, edge-connected, on one side of the shape) lie in component 0 inside the
        /// primitive and 1 outside; indices gets the faces of component 0. Item2 is the primitive, Item3 the
        /// part of the target's surface inside it. All null when the shape does not reach the target's surface.
        /// </summary>
        public static Tuple<GeometryNode, GeometryNode, Mesh> DoImprint(CAD3DGraph graph, GeometryNode primitive, GeometryNode target, ref List<int> indices)
        {
            indices = new List<int>();
            var none = new Tuple<GeometryNode, GeometryNode, Mesh>(null, null, null);
            var prim = primitive?.CleanEntity as Mesh ?? Geometer.ConvertToMesh(primitive?.CleanEntity);
            var mesh = target?.CleanEntity as Mesh ?? Geometer.ConvertToMesh(target?.CleanEntity);
            if (prim == null || mesh == null || prim.Triangles.Length == 0 || mesh.Triangles.Length == 0)
                return none;

            // Colour 0: the primitive's triangles; colour j + 1: the target's triangle j.
            int np = prim.Triangles.Length;
            var tris = prim.Triangles.Concat(mesh.Triangles.Select(t => new IndexTriangle(t.V1 + prim.Vertices.Length, t.V2 + prim.Vertices.Length, t.V3 + prim.Vertices.Length))).ToList();
            var pts = prim.Vertices.Concat(mesh.Vertices).ToList();
            var idx2colr = new KeyedHashset<int, int>();
            for (int i = 0; i < tris.Count; i++)
                idx2colr.Add(i, i < np ? 0 : i - np + 1);
            if (!Intersect.RunIGL(tris, out var omts, pts, out var opts, idx2colr, out var colr2idx))
                return none;

            // The target's pieces, turned as their source triangle.
            var pieces = new List<IndexTriangle>();
            var pieceNormal = new List<Vector3D>();
            for (int j = 0; j < mesh.Triangles.Length; j++)
            {
                if (!colr2idx.TryGetValue(j + 1, out var outs))
                    continue;
                var n = normal(mesh.Vertices, mesh.Triangles[j]);
                foreach (int o in outs.OrderBy(o => o))
                {
                    var t = omts[o];
                    if (Vector3D.Dot(normal(opts, t), n) < 0)
                        t = new IndexTriangle(t.V1, t.V3, t.V2);
                    pieces.Add(t);
                    pieceNormal.Add(n);
                }
            }
            var inside = pieces.Select(t => windingNumber(prim, (opts[t.V1] + opts[t.V2] + opts[t.V3]) / 3) > 0.5).ToList();
            if (!inside.Contains(true))
                return none;

            // Faces: edge-connected triangles in one plane on one side of the shape.
            var byEdge = new Dictionary<(int, int), List<int>>();
            for (int i = 0; i < pieces.Count; i++)
                foreach (var e in new[] { (pieces[i].V1, pieces[i].V2), (pieces[i].V2, pieces[i].V3), (pieces[i].V3, pieces[i].V1) })
                {
                    var k = e.Item1 < e.Item2 ? e : (e.Item2, e.Item1);
                    if (!byEdge.TryGetValue(k, out var l))
                        byEdge.Add(k, l = new List<int>());
                    l.Add(i);
                }
            var faceOf = Enumerable.Repeat(-1, pieces.Count).ToArray();
            var faces = new List<List<int>>();
            for (int s = 0; s < pieces.Count; s++)
            {
                if (faceOf[s] >= 0)
                    continue;
                var face = new List<int> { s };
                faceOf[s] = faces.Count;
                for (int q = 0; q < face.Count; q++)
                {
                    var t = pieces[face[q]];
                    foreach (var e in new[] { (t.V1, t.V2), (t.V2, t.V3), (t.V3, t.V1) })
                        foreach (int u in byEdge[e.Item1 < e.Item2 ? e : (e.Item2, e.Item1)])
                            if (faceOf[u] < 0 && inside[u] == inside[s] && Vector3D.Dot(pieceNormal[u], pieceNormal[s]) > 1 - 1e-9
                                && Math.Abs(Vector3D.Dot(opts[pieces[u].V1] - opts[t.V1], pieceNormal[s])) < 1e-9 * (1 + opts[t.V1].DistanceTo(opts[pieces[u].V1])))
                            {
                                faceOf[u] = faces.Count;
                                face.Add(u);
                            }
                }
                faces.Add(face);
            }

            // The pieces in face order, so that each face is a run of triangles.
            var order = faces.SelectMany(f => f).ToList();
            var imprinted = compact(order.Select(i => pieces[i]), opts);
            var node = new SurfaceImprintGeometryNode(Guid.NewGuid().ToString(), target.Name + " imprint", imprinted, target, graph);
            node.Sub = new SubEntityList { Owner = node };
            int at = 0;
            for (int f = 0; f < faces.Count; f++)
            {
                node.Sub.Faces.Add(Enumerable.Range(at, faces[f].Count).ToList());
                at += faces[f].Count;
                node.Sub.FaceToComponentMap[f] = inside[faces[f][0]] ? 0 : 1;
                if (inside[faces[f][0]])
                    indices.Add(f);
            }
            var within = compact(order.Where(i => inside[i]).Select(i => pieces[i]), opts);
            return Tuple.Create((GeometryNode)node, primitive, within);
        }

        static Vector3D normal(IList<Point3D> p, IndexTriangle t)
        {
            var n = Vector3D.Cross(p[t.V2] - p[t.V1], p[t.V3] - p[t.V1]);
            if (n.Length > 0)
                n.Normalize();
            return n;
        }

        internal static Mesh compact(IEnumerable<IndexTriangle> tris, IList<Point3D> pts)
        {
            var map = new Dictionary<int, int>();
            var vs = new List<Point3D>();
            int id(int v)
            {
                if (!map.TryGetValue(v, out int n))
                {
                    map.Add(v, n = vs.Count);
                    vs.Add((Point3D)pts[v].Clone());
                }
                return n;
            }
            var ts = tris.Select(t => new IndexTriangle(id(t.V1), id(t.V2), id(t.V3))).ToList();
            return new Mesh(vs, ts);
        }

        /// <summary>The winding number of a closed mesh about a point (1 inside, 0 outside, 1/2 on its surface).</summary>
        static double windingNumber(Mesh m, Point3D p)
        {
            double sum = 0;
            foreach (var t in m.Triangles)
            {
                Vector3D a = m.Vertices[t.V1] - p, b = m.Vertices[t.V2] - p, c = m.Vertices[t.V3] - p;
                double la = a.Length, lb = b.Length, lc = c.Length;
                double det = Vector3D.Dot(a, Vector3D.Cross(b, c));
                double div = la * lb * lc + Vector3D.Dot(a, b) * lc + Vector3D.Dot(b, c) * la + Vector3D.Dot(c, a) * lb;
                sum += 2 * Math.Atan2(det, div);
            }
            return sum / (4 * Math.PI);
        }
    }
}
