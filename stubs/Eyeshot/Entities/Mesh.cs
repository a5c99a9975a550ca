// Stand-in for devDept.Eyeshot.Entities.Mesh of the Eyeshot CAD component (not served): a
// triangle mesh with its geometry operations, written from the project's calls. It draws nothing.
using System.Collections.Generic;
using System.Linq;
using devDept.Geometry;

namespace devDept.Eyeshot.Entities
{
    public abstract class Entity
    {
    }

    public class Mesh : Entity
    {
        public enum natureType { Plain, Smooth, ColorPlain, ColorSmooth, MulticolorPlain, MulticolorSmooth }

        public Point3D[] Vertices { get; set; }
        public IndexTriangle[] Triangles { get; set; }
        public Vector3D[] Normals { get; set; }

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

        public void Translate(double dx, double dy, double dz)
        {
            foreach (var v in Vertices) { v.X += dx; v.Y += dy; v.Z += dz; }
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
