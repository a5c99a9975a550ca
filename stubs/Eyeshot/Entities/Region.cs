// Stand-in for devDept.Eyeshot.Entities.Region of the Eyeshot CAD component (not served): a flat
// area bounded by closed contours (the first is the outer one, the rest are holes), with the
// point tests and the conversion to a mesh that the project calls.
using System.Collections.Generic;
using System.Linq;
using devDept.Geometry;

namespace devDept.Eyeshot.Entities
{
    public partial class Region : Entity
    {
        public List<ICurve> ContourList { get; }
        public Plane Plane { get; }

        public Region(IEnumerable<ICurve> contours, Plane plane)
        {
            ContourList = contours.ToList();
            Plane = plane;
        }

        protected override IList<Point3D> BoxPoints => Loops().SelectMany(l => l).ToList();

        IEnumerable<Point3D[]> Loops() => ContourList.OfType<LinearPath>().Select(l => l.IsClosed ? l.Vertices.Take(l.Vertices.Length - 1).ToArray() : l.Vertices);

        /// <summary>True when the point, projected onto the region's plane, lies inside (even-odd over all contours).</summary>
        public bool IsPointInside(Point3D p)
        {
            var q = Plane.Project(p);
            bool inside = false;
            foreach (var loop in Loops().Select(l => l.Select(Plane.Project).ToList()))
                for (int i = 0, j = loop.Count - 1; i < loop.Count; j = i++)
                    if ((loop[i].Y > q.Y) != (loop[j].Y > q.Y) &&
                        q.X < (loop[j].X - loop[i].X) * (q.Y - loop[i].Y) / (loop[j].Y - loop[i].Y) + loop[i].X)
                        inside = !inside;
            return inside;
        }

        /// <summary>True when the point lies within tol of a contour segment.</summary>
        public bool IsPointOnContour(Point3D p, double tol)
        {
            foreach (var loop in Loops())
                for (int i = 0; i < loop.Length; i++)
                {
                    Point3D a = loop[i], b = loop[(i + 1) % loop.Length];
                    var ab = b - a;
                    double l2 = Vector3D.Dot(ab, ab);
                    double t = l2 == 0 ? 0 : System.Math.Max(0, System.Math.Min(1, Vector3D.Dot(p - a, ab) / l2));
                    if ((a + ab * t).DistanceTo(p) <= tol)
                        return true;
                }
            return false;
        }

        /// <summary>
        /// The region as a mesh: the outer contour cut into triangles by ear clipping in the
        /// region's plane; triangles whose centre falls in a hole are left out.
        /// </summary>
        public Mesh ConvertToMesh(double tol, Mesh.natureType meshNature)
        {
            var outer = Loops().FirstOrDefault();
            if (outer == null || outer.Length < 3)
                return null;
            var pts = outer.Select(v => (Point3D)v.Clone()).ToList();
            var uv = pts.Select(Plane.Project).ToList();
            double area = 0;
            for (int i = 0; i < uv.Count; i++)
                area += uv[i].X * uv[(i + 1) % uv.Count].Y - uv[(i + 1) % uv.Count].X * uv[i].Y;
            var idx = Enumerable.Range(0, pts.Count).ToList();
            if (area < 0) idx.Reverse();
            var tris = new List<IndexTriangle>();
            int guard = 0;
            while (idx.Count > 3 && guard++ < 10000)
            {
                bool cut = false;
                for (int k = 0; k < idx.Count && !cut; k++)
                {
                    int a = idx[(k + idx.Count - 1) % idx.Count], b = idx[k], c = idx[(k + 1) % idx.Count];
                    if ((uv[b].X - uv[a].X) * (uv[c].Y - uv[a].Y) - (uv[b].Y - uv[a].Y) * (uv[c].X - uv[a].X) <= 0)
                        continue;
                    if (idx.Any(o => o != a && o != b && o != c && Utility.PointInTriangle(uv[o].X, uv[o].Y, uv[a].X, uv[a].Y, uv[b].X, uv[b].Y, uv[c].X, uv[c].Y)))
                        continue;
                    tris.Add(new IndexTriangle(a, b, c));
                    idx.RemoveAt(k);
                    cut = true;
                }
                if (!cut) break;
            }
            if (idx.Count == 3)
                tris.Add(new IndexTriangle(idx[0], idx[1], idx[2]));
            var holes = ContourList.Skip(1).Select(h => new Region(new[] { h }, Plane)).ToList();
            tris = tris.Where(t => !holes.Any(h => h.IsPointInside((pts[t.V1] + pts[t.V2] + pts[t.V3]) / 3))).ToList();
            return new Mesh(pts, tris);
        }
    }
}
