// Stand-in for devDept.Eyeshot.Entities.Mesh of the Eyeshot CAD component (not served): a
// triangle mesh with its geometry operations, written from the project's calls. It draws nothing.
using System.Collections.Generic;
using System.Linq;
using devDept.Geometry;

namespace devDept.Eyeshot.Entities
{
    public partial class Mesh : Entity
    {
        public enum natureType { Plain, Smooth, ColorPlain, ColorSmooth, MulticolorPlain, MulticolorSmooth }
        public enum edgeStyleType { None, Free, Sharp }

        public IndexTriangle[] Triangles { get; set; }
        public Vector3D[] Normals { get; set; }

        /// <summary>The enclosed volume as last given to UpdateVolume; NaN before.</summary>
        public double Volume { get; private set; } = double.NaN;

        public void UpdateVolume(double volume) => Volume = volume;

        public Mesh()
        {
            Vertices = new Point3D[0];
            Triangles = new IndexTriangle[0];
        }

        public Mesh(IList<Point3D> vertices, IList<IndexTriangle> triangles)
        {
            Vertices = vertices.ToArray();
            Triangles = triangles.ToArray();
        }

        /// <summary>
        /// Triangulates a planar convex polygon (a repeated closing point is dropped) as a fan from its
        /// first point, wound as the polygon; null when fewer than three points remain.
        /// </summary>
        public static Mesh CreatePlanar(IList<Point3D> polygon, natureType meshNature)
        {
            var pts = polygon.Select(p => new Point3D(p.X, p.Y, p.Z)).ToList();
            if (pts.Count > 1 && pts[0] == pts[pts.Count - 1])
                pts.RemoveAt(pts.Count - 1);
            if (pts.Count < 3)
                return null;
            return new Mesh(pts, Enumerable.Range(1, pts.Count - 2).Select(i => new IndexTriangle(0, i, i + 1)).ToList());
        }

        /// <summary>The box [0, width] x [0, depth] x [0, height], its triangles wound outwards.</summary>
        public static Mesh CreateBox(double width, double depth, double height, natureType meshNature)
        {
            var pts = Enumerable.Range(0, 8).Select(i => new Point3D((i & 1) * width, (i >> 1 & 1) * depth, (i >> 2) * height)).ToList();
            var quads = new[] { (0, 2, 3, 1), (4, 5, 7, 6), (0, 1, 5, 4), (2, 6, 7, 3), (0, 4, 6, 2), (1, 3, 7, 5) };
            return new Mesh(pts, quads.SelectMany(q => new[] { new IndexTriangle(q.Item1, q.Item2, q.Item3), new IndexTriangle(q.Item1, q.Item3, q.Item4) }).ToList());
        }

        /// <summary>A copy with its own vertices and triangles, not picked.</summary>
        public override object Clone()
        {
            var m = (Mesh)MemberwiseClone();
            m.Selected = false;
            m.Vertices = Vertices.Select(v => (Point3D)v.Clone()).ToArray();
            m.Triangles = Triangles.Select(t => (IndexTriangle)t.Clone()).ToArray();
            return m;
        }

        public override Mesh ConvertToMesh(Model model = null, bool weld = false) => (Mesh)Clone();

        /// <summary>
        /// The parts of the mesh that share no vertex with one another, each with only its own
        /// vertices; a connected mesh gives one part.
        /// </summary>
        public Mesh[] SplitDisjoint()
        {
            var root = Enumerable.Range(0, Vertices.Length).ToArray();
            int Find(int i) { while (root[i] != i) i = root[i] = root[root[i]]; return i; }
            foreach (var t in Triangles)
            {
                root[Find(t.V2)] = Find(t.V1);
                root[Find(t.V3)] = Find(t.V1);
            }
            var parts = new List<Mesh>();
            foreach (var group in Triangles.GroupBy(t => Find(t.V1)))
            {
                var map = new Dictionary<int, int>();
                var pts = new List<Point3D>();
                int Map(int v)
                {
                    if (!map.TryGetValue(v, out var n)) { n = map[v] = pts.Count; pts.Add((Point3D)Vertices[v].Clone()); }
                    return n;
                }
                var tris = group.Select(t => new IndexTriangle(Map(t.V1), Map(t.V2), Map(t.V3))).ToList();
                parts.Add(new Mesh(pts, tris) { Color = Color });
            }
            return parts.ToArray();
        }

        /// <summary>
        /// The closed frustum (cone when a radius is 0) from p1 (radius r1) to p2 (radius r2), with
        /// slices sides; its triangles wind outwards.
        /// </summary>
        public static Mesh CreateCone(double r1, double r2, Point3D p1, Point3D p2, int slices)
        {
            var axis = new Vector3D(p1, p2);
            var frame = new Plane(p1, axis);
            var pts = new List<Point3D>();
            var tris = new List<IndexTriangle>();
            int Ring(Point3D c, double r)
            {
                int start = pts.Count;
                for (int i = 0; i < slices; i++)
                {
                    double a = 2 * System.Math.PI * i / slices;
                    pts.Add(c + frame.AxisX * (r * System.Math.Cos(a)) + frame.AxisY * (r * System.Math.Sin(a)));
                }
                return start;
            }
            int b = Ring(p1, r1), t = Ring(p2, r2);
            int cb = pts.Count; pts.Add((Point3D)p1.Clone());
            int ct = pts.Count; pts.Add((Point3D)p2.Clone());
            for (int i = 0; i < slices; i++)
            {
                int j = (i + 1) % slices;
                if (r1 > 0) tris.Add(new IndexTriangle(cb, b + j, b + i));
                if (r2 > 0) tris.Add(new IndexTriangle(ct, t + i, t + j));
                if (r1 > 0) tris.Add(new IndexTriangle(b + i, b + j, r2 > 0 ? t + j : ct));
                if (r2 > 0) tris.Add(new IndexTriangle(r1 > 0 ? b + i : cb, t + j, t + i));
            }
            var used = tris.SelectMany(x => new[] { x.V1, x.V2, x.V3 }).Distinct().OrderBy(v => v).ToList();
            var map = used.Select((v, k) => (v, k)).ToDictionary(x => x.v, x => x.k);
            return new Mesh(used.Select(v => pts[v]).ToList(), tris.Select(x => new IndexTriangle(map[x.V1], map[x.V2], map[x.V3])).ToList());
        }

        /// <summary>An arrow from origin along direction: a stem (cylinder) then a head (cone), both closed.</summary>
        public static Mesh CreateArrow(Point3D origin, Vector3D direction, double stemRadius, double stemLength, double headRadius, double headLength,
            int slices, natureType meshNature, edgeStyleType edgeStyle)
        {
            var d = new Vector3D(direction.X, direction.Y, direction.Z);
            d.Normalize();
            var stemEnd = origin + d * stemLength;
            var stem = CreateCone(stemRadius, stemRadius, origin, stemEnd, slices);
            var head = CreateCone(headRadius, 0, stemEnd, stemEnd + d * headLength, slices);
            int n = stem.Vertices.Length;
            return new Mesh(stem.Vertices.Concat(head.Vertices).ToList(),
                stem.Triangles.Concat(head.Triangles.Select(x => new IndexTriangle(x.V1 + n, x.V2 + n, x.V3 + n))).ToList());
        }

        /// <summary>The sphere of the radius about the origin, in slices around and stacks from pole to pole; its triangles wind outwards.</summary>
        public static Mesh CreateSphere(double radius, int slices, int stacks)
        {
            var pts = new List<Point3D> { new Point3D(0, 0, radius) };
            for (int s = 1; s < stacks; s++)
            {
                double phi = System.Math.PI * s / stacks;
                for (int i = 0; i < slices; i++)
                {
                    double a = 2 * System.Math.PI * i / slices;
                    pts.Add(new Point3D(radius * System.Math.Sin(phi) * System.Math.Cos(a), radius * System.Math.Sin(phi) * System.Math.Sin(a), radius * System.Math.Cos(phi)));
                }
            }
            pts.Add(new Point3D(0, 0, -radius));
            int south = pts.Count - 1;
            int V(int s, int i) => 1 + (s - 1) * slices + (i % slices);
            var tris = new List<IndexTriangle>();
            for (int i = 0; i < slices; i++)
            {
                tris.Add(new IndexTriangle(0, V(1, i), V(1, i + 1)));
                for (int s = 1; s < stacks - 1; s++)
                {
                    tris.Add(new IndexTriangle(V(s, i), V(s + 1, i), V(s + 1, i + 1)));
                    tris.Add(new IndexTriangle(V(s, i), V(s + 1, i + 1), V(s, i + 1)));
                }
                tris.Add(new IndexTriangle(south, V(stacks - 1, i + 1), V(stacks - 1, i)));
            }
            return new Mesh(pts, tris);
        }

        public void TransformBy(Transformation transformation)
        {
            Vertices = Vertices.Select(transformation.Apply).ToArray();
        }

        /// <summary>Scales the vertices about the centre.</summary>
        public void Scale(Point3D center, double factor)
        {
            Vertices = Vertices.Select(v => center + (v - center) * factor).ToArray();
        }

        /// <summary>Holds no graphics resources, so there is nothing to free.</summary>
        public void Dispose()
        {
        }

        /// <summary>Turns the vertices by angle radians about the axis through the origin (right-handed).</summary>
        public void Rotate(double angle, Vector3D axis) => base.Rotate(angle, axis, Point3D.Origin);

        /// <summary>Scales the vertices about the origin.</summary>
        public void Scale(double factor)
        {
            foreach (var v in Vertices) { v.X *= factor; v.Y *= factor; v.Z *= factor; }
        }


        /// <summary>The enclosed volume of a closed mesh (positive when its triangles wind outwards); its centroid goes into centroid.</summary>
        public double GetVolume(ref Point3D centroid)
        {
            double volume = 0, cx = 0, cy = 0, cz = 0;
            foreach (var t in Triangles)
            {
                Point3D a = Vertices[t.V1], b = Vertices[t.V2], c = Vertices[t.V3];
                double v = Vector3D.Dot(a, Vector3D.Cross(b, c)) / 6;
                volume += v;
                cx += v * (a.X + b.X + c.X) / 4; cy += v * (a.Y + b.Y + c.Y) / 4; cz += v * (a.Z + b.Z + c.Z) / 4;
            }
            if (volume != 0)
                centroid = new Point3D(cx / volume, cy / volume, cz / volume);
            return volume;
        }

        /// <summary>One unit normal per triangle.</summary>
        public void UpdateNormals()
        {
            Normals = Triangles.Select(t => new Vector3D(Vertices[t.V1], Vertices[t.V2], Vertices[t.V3])).ToArray();
        }
    }
}
