// Stand-in for devDept.Eyeshot.Entities.Mesh of the Eyeshot CAD component (not served): a
// triangle mesh with its geometry operations, written from the project's calls. It draws nothing.
using System.Collections.Generic;
using System.Linq;
using devDept.Geometry;

namespace devDept.Eyeshot.Entities
{
    public class Mesh : Entity
    {
        public enum natureType { Plain, Smooth, ColorPlain, ColorSmooth, MulticolorPlain, MulticolorSmooth }

        public Point3D[] Vertices { get; set; }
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

        protected override IList<Point3D> BoxPoints => Vertices;

        /// <summary>A copy with its own vertices and triangles.</summary>
        public override object Clone()
        {
            var m = (Mesh)MemberwiseClone();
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
        public void Rotate(double angle, Vector3D axis)
        {
            var k = new Vector3D(axis.X, axis.Y, axis.Z);
            k.Normalize();
            double c = System.Math.Cos(angle), s = System.Math.Sin(angle);
            foreach (var v in Vertices)
            {
                var p = new Vector3D(v.X, v.Y, v.Z);
                var r = p * c + Vector3D.Cross(k, p) * s + k * (Vector3D.Dot(k, p) * (1 - c));
                v.X = r.X; v.Y = r.Y; v.Z = r.Z;
            }
        }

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
