// The maker's SurfaceReconstruction library (a voxel/implicit surface reconstruction) is not here
// and no package does it. This is a plain stand-in that still makes a mesh from the points:
// OpenSurface thins the points to one mean point per cell of a density x density grid on their
// best-fit plane and triangulates them (Delaunay) on that plane; ClosedSurface gives the convex
// hull of the points. Normals and buffer voxels are taken but not used.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using devDept.Geometry;
using g4;

namespace SurfaceReconstruction
{
    public static class Utility
    {
        /// <summary>The mesh of the given vertices and triangles, in their order.</summary>
        public static DMesh3 Create(IEnumerable<(double x, double y, double z)> vertices, IEnumerable<(int a, int b, int c)> triangleIndices)
        {
            var mesh = new DMesh3();
            foreach (var v in vertices)
                mesh.AppendVertex(new Vector3d(v.x, v.y, v.z));
            foreach (var t in triangleIndices)
                mesh.AppendTriangle(new Index3i(t.a, t.b, t.c));
            return mesh;
        }
    }

    public static class OpenSurface
    {
        /// <summary>
        /// Only the mesh's vertex positions are used; its triangles are dropped and the points are
        /// rebuilt into a new surface, with no normals passed on.
        /// </summary>
        public static DMesh3 Create(DMesh3 mesh, int density, int numBufferPartitions, CancellationToken cancelationToken) =>
            Create(mesh.Vertices().Select(v => (v.x, v.y, v.z)), Enumerable.Empty<(float x, float y, float z)>(), density, numBufferPartitions, cancelationToken);

        public static DMesh3 Create(IEnumerable<(double x, double y, double z)> points, IEnumerable<(float x, float y, float z)> normals,
            int density, int numBufferPartitions, CancellationToken cancelationToken)
        {
            var pts = points.Select(p => new Point3D(p.x, p.y, p.z)).ToList();
            var result = new DMesh3();
            // Fewer than three points cannot span a plane, so an empty mesh is returned.
            if (pts.Count < 3)
                return result;
            var plane = devDept.Geometry.Utility.FitPlane(pts);
            var uv = pts.Select(plane.Project).ToList();
            double minU = uv.Min(p => p.X), minV = uv.Min(p => p.Y);
            // The larger of the two extents in the plane is split into density cells, and a
            // density below 1 counts as 1. For example, extents of 10 by 4 with density 5 give
            // cells of 2, about 5 by 2 of them.
            double cell = Math.Max(uv.Max(p => p.X) - minU, uv.Max(p => p.Y) - minV) / Math.Max(1, density);
            var cells = new Dictionary<(long, long), List<Point3D>>();
            for (int i = 0; i < pts.Count; i++)
            {
                cancelationToken.ThrowIfCancellationRequested();
                // When every point projects to one spot, the cell size is 0 and all points share
                // cell (0,0), which avoids dividing by zero. Otherwise an offset of 3.1 with cells
                // of 2 falls in column 1.
                var key = cell > 0 ? ((long)Math.Floor((uv[i].X - minU) / cell), (long)Math.Floor((uv[i].Y - minV) / cell)) : (0L, 0L);
                if (!cells.TryGetValue(key, out var list)) cells[key] = list = new List<Point3D>();
                list.Add(pts[i]);
            }
            // Each occupied cell becomes the mean of its 3D points, so the mesh has at most one
            // vertex per cell.
            var means = cells.Values.Select(c => new Point3D(c.Average(p => p.X), c.Average(p => p.Y), c.Average(p => p.Z))).ToList();
            // Triangulated in the plane's frame: X, Y along the plane, Z off it.
            var local = means.Select(p => { var q = plane.Project(p); return new Point3D(q.X, q.Y, plane.DistanceTo(p)); }).ToList();
            var tin = UtilityEx.Triangulate(local, devDept.Eyeshot.Entities.Mesh.natureType.Plain);
            // When triangulation yields nothing, the empty mesh is returned.
            if (tin == null)
                return result;
            foreach (var v in tin.Vertices)
            {
                // Each vertex goes back to world space as the plane point at its (X, Y) plus its Z
                // along the plane's normal axis, which undoes the local frame built above.
                var w = plane.PointAt(new Point2D(v.X, v.Y)) + plane.AxisZ * v.Z;
                result.AppendVertex(new Vector3d(w.X, w.Y, w.Z));
            }
            foreach (var t in tin.Triangles)
                result.AppendTriangle(new Index3i(t.V1, t.V2, t.V3));
            return result;
        }
    }

    public static class ClosedSurface
    {
        /// <summary>The convex hull of the mesh's vertices, its triangles wound outwards.</summary>
        public static DMesh3 Create(DMesh3 mesh, int density, int numBufferPartitions, CancellationToken cancelationToken)
        {
            // Duplicate positions are dropped so the hull tests never compare a point with its
            // copy. Fewer than four distinct points cannot enclose a volume.
            var pts = mesh.Vertices().Select(v => new Point3D(v.x, v.y, v.z)).Distinct().ToList();
            var result = new DMesh3();
            if (pts.Count < 4)
                return result;
            // The tolerance grows with the coordinates: a largest |x|+|y|+|z| of 999 gives a scale
            // of 1000 and an eps of 1e-7.
            double scale = pts.Max(p => Math.Abs(p.X) + Math.Abs(p.Y) + Math.Abs(p.Z)) + 1, eps = 1e-10 * scale;
            // A starting tetrahedron from four points not on one plane.
            int a = 0, b = Enumerable.Range(1, pts.Count - 1).OrderByDescending(i => pts[i].DistanceTo(pts[a])).First();
            // b is the point farthest from a, c the point farthest from the line ab, and d below
            // the point farthest from the plane abc.
            int c = Enumerable.Range(0, pts.Count).OrderByDescending(i => Vector3D.Cross(pts[b] - pts[a], pts[i] - pts[a]).Length).First();
            var n0 = Vector3D.Cross(pts[b] - pts[a], pts[c] - pts[a]);
            int d = Enumerable.Range(0, pts.Count).OrderByDescending(i => Math.Abs(Vector3D.Dot(n0, pts[i] - pts[a]))).First();
            // If even d lies within eps of the plane abc, all points are coplanar and no hull is
            // built.
            if (Math.Abs(Vector3D.Dot(n0, pts[d] - pts[a])) <= eps * n0.Length)
                return result;
            var faces = new List<(int, int, int)>();
            void AddOutward(int i, int j, int k, int inside)
            {
                var n = Vector3D.Cross(pts[j] - pts[i], pts[k] - pts[i]);
                // A negative dot product means the normal of (i,j,k) already points away from the
                // inside point; otherwise swapping j and k turns the face outward.
                faces.Add(Vector3D.Dot(n, pts[inside] - pts[i]) < 0 ? (i, j, k) : (i, k, j));
            }
            AddOutward(a, b, c, d); AddOutward(a, b, d, c); AddOutward(a, c, d, b); AddOutward(b, c, d, a);
            bool Sees((int, int, int) f, Point3D p)
            {
                var n = Vector3D.Cross(pts[f.Item2] - pts[f.Item1], pts[f.Item3] - pts[f.Item1]);
                // The eps margin stops points lying on a face's plane from counting as beyond it.
                return Vector3D.Dot(n, p - pts[f.Item1]) > eps * n.Length;
            }
            // Points inside or on the current hull see no face and are skipped, and this includes
            // the four starting points.
            for (int p = 0; p < pts.Count; p++)
            {
                cancelationToken.ThrowIfCancellationRequested();
                var visible = faces.Where(f => Sees(f, pts[p])).ToList();
                if (visible.Count == 0) continue;
                var edges = visible.SelectMany(f => new[] { (f.Item1, f.Item2), (f.Item2, f.Item3), (f.Item3, f.Item1) }).ToList();
                // An edge whose reverse belongs to no other visible face lies on the border of the
                // visible region. It keeps its winding, so each new face (edge, p) faces outward.
                var horizon = edges.Where(e => !edges.Contains((e.Item2, e.Item1))).ToList();
                faces.RemoveAll(visible.Contains);
                faces.AddRange(horizon.Select(e => (e.Item1, e.Item2, p)));
            }
            // Only points left on the hull become vertices, renumbered from 0 in the order they
            // are first met.
            var used = faces.SelectMany(f => new[] { f.Item1, f.Item2, f.Item3 }).Distinct().ToList();
            var map = used.Select((v, i) => (v, i)).ToDictionary(x => x.v, x => x.i);
            foreach (var v in used)
                result.AppendVertex(new Vector3d(pts[v].X, pts[v].Y, pts[v].Z));
            foreach (var f in faces)
                result.AppendTriangle(new Index3i(map[f.Item1], map[f.Item2], map[f.Item3]));
            return result;
        }
    }
}
