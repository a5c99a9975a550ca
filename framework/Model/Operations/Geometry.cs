using System.Collections.Generic;
using System.Linq;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using EntityOperators;

namespace RFC
{
    /// <summary>Flat geometry of meshes.</summary>
    public partial class Geometer
    {
        /// <summary>
        /// The plane of a flat mesh (best fit through its vertices), its boundary loops (edges used
        /// by one triangle only, chained into closed polylines, the longest loop first) and the
        /// region they bound. False when the mesh has no triangles or no closed boundary.
        /// </summary>
        public static bool getFlatGeometry(Mesh mesh, out Plane plane, out List<ICurve> boundaries, out Region region)
        {
            plane = null;
            boundaries = new List<ICurve>();
            region = null;
            if (mesh?.Triangles == null || mesh.Triangles.Length == 0)
                return false;
            plane = Utility.FitPlane(mesh.Vertices);
            MeshUtility.Edge.GetContourEdges(mesh.Triangles, out var contour);
            // Boundary edges kept in their triangle's direction, so each loop runs one way.
            var next = new Dictionary<int, int>();
            foreach (var t in mesh.Triangles)
                foreach (var (a, b) in new[] { (t.V1, t.V2), (t.V2, t.V3), (t.V3, t.V1) })
                    if (contour.Contains(MeshUtility.Edge.Ordered(a, b)))
                        next[a] = b;
            var loops = new List<List<Point3D>>();
            while (next.Count > 0)
            {
                int start = next.Keys.First(), v = start;
                var loop = new List<Point3D>();
                while (next.TryGetValue(v, out int w))
                {
                    loop.Add((Point3D)mesh.Vertices[v].Clone());
                    next.Remove(v);
                    v = w;
                }
                if (v == start && loop.Count > 2)
                {
                    loop.Add((Point3D)loop[0].Clone());
                    loops.Add(loop);
                }
            }
            if (loops.Count == 0)
                return false;
            boundaries = loops.Select(l => new LinearPath(l)).OrderByDescending(l => l.Length()).Cast<ICurve>().ToList();
            region = new Region(boundaries, plane);
            return true;
        }
    }

    public static class RFCExtrude
    {
        /// <summary>
        /// The closed volume between an open surface and the plane through origin normal to
        /// direction: the surface on top, its projection onto the plane at the bottom, and walls
        /// along its boundary. The surface is taken to lie wholly on the side of the plane that
        /// direction points away from, so nothing of it needs cutting: mapForNotCutTriangles maps
        /// each surface triangle to the same triangle of the volume. The volume is wound outwards
        /// when orientOutwards is set.
        /// </summary>
        public static bool ExtrudeSurfaceAndCut(Mesh surface, Point3D origin, Vector3D direction, out Mesh extrudeMeshCutupper,
            out Dictionary<int, int> mapForNotCutTriangles, bool orientOutwards)
        {
            extrudeMeshCutupper = null;
            mapForNotCutTriangles = new Dictionary<int, int>();
            if (surface?.Triangles == null || surface.Triangles.Length == 0)
                return false;
            var d = new Vector3D(direction.X, direction.Y, direction.Z);
            d.Normalize();
            int n = surface.Vertices.Length;
            var pts = surface.Vertices.Select(v => (Point3D)v.Clone()).ToList();
            pts.AddRange(surface.Vertices.Select(v => v + d * Vector3D.Dot(origin - v, d)));
            var tris = surface.Triangles.Select(t => new IndexTriangle(t.V1, t.V2, t.V3)).ToList();
            for (int i = 0; i < tris.Count; i++)
                mapForNotCutTriangles[i] = i;
            tris.AddRange(surface.Triangles.Select(t => new IndexTriangle(t.V1 + n, t.V3 + n, t.V2 + n)));
            MeshUtility.Edge.GetContourEdges(surface.Triangles, out var contour);
            foreach (var t in surface.Triangles)
                foreach (var (a, b) in new[] { (t.V1, t.V2), (t.V2, t.V3), (t.V3, t.V1) })
                    if (contour.Contains(MeshUtility.Edge.Ordered(a, b)))
                    {
                        tris.Add(new IndexTriangle(b, a, a + n));
                        tris.Add(new IndexTriangle(b, a + n, b + n));
                    }
            extrudeMeshCutupper = new Mesh(pts, tris);
            if (orientOutwards)
            {
                Point3D centroid = null;
                if (extrudeMeshCutupper.GetVolume(ref centroid) < 0)
                    foreach (var t in extrudeMeshCutupper.Triangles)
                    {
                        int v = t.V2; t.V2 = t.V3; t.V3 = v;
                    }
            }
            extrudeMeshCutupper.UpdateBoundingBox(null);
            return true;
        }
    }

    /// <summary>Points equal when each coordinate differs by no more than the tolerance (hashed on a grid of that size).</summary>
    public class PointEqualityComparer : IEqualityComparer<Point3D>
    {
        private readonly double _tol;

        public PointEqualityComparer(double tol)
        {
            _tol = tol;
        }

        public bool Equals(Point3D a, Point3D b) =>
            ReferenceEquals(a, b) || (a != null && b != null && System.Math.Abs(a.X - b.X) <= _tol && System.Math.Abs(a.Y - b.Y) <= _tol && System.Math.Abs(a.Z - b.Z) <= _tol);

        /// <summary>Only the point's grid cell in Z is hashed, so points within tolerance across an X or Y cell edge still meet; across a Z cell edge they may not.</summary>
        public int GetHashCode(Point3D p) => System.Math.Round(p.Z / (2 * _tol)).GetHashCode();
    }

    public static class CollectionUtil
    {
        /// <summary>Adds the items to the list, in order.</summary>
        public static void AddRange(System.Collections.IList list, System.Collections.IEnumerable items)
        {
            foreach (var item in items)
                list.Add(item);
        }

        /// <summary>A copy of the list with each item cloned.</summary>
        public static T DeepCopyClone<T>(T list) where T : System.Collections.IEnumerable
        {
            var elementType = typeof(T).IsGenericType ? typeof(T).GetGenericArguments()[0] : typeof(object);
            var result = (System.Collections.IList)System.Activator.CreateInstance(typeof(List<>).MakeGenericType(elementType));
            foreach (var i in list.Cast<System.ICloneable>())
                result.Add(i?.Clone());
            return (T)result;
        }
    }
}
