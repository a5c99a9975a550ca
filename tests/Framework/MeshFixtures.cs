/*
 * Builds small test meshes and measures them: an axis-aligned box, an L-shaped prism, a regular
 * polygon disc, triangle areas and enclosed volume. The box and prism are wound so that triangle
 * normals point outward. Volume takes an absolute value, so it gives the same result for either
 * winding.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Eyeshot.Entities;
using devDept.Geometry;

namespace Tests.Framework
{
    static class MeshFixtures
    {
        /// <summary>An axis-aligned box, triangles facing outward.</summary>
        public static Mesh Box(double x0, double y0, double z0, double x1, double y1, double z1)
        {
            var p = new List<Point3D>();
            // Bits 0, 1 and 2 of the corner index choose x1, y1 and z1. For example, corner 5
            // (binary 101) is (x1, y0, z1).
            for (int i = 0; i < 8; i++)
                p.Add(new Point3D((i & 1) == 0 ? x0 : x1, (i & 2) == 0 ? y0 : y1, (i & 4) == 0 ? z0 : z1));
            // Each row lists one face's four corners counter-clockwise as seen from outside. For
            // example, 0,2,3,1 gives the z0 face a normal of −dx·dy in z, which points down.
            int[][] q = { new[] { 0, 2, 3, 1 }, new[] { 4, 5, 7, 6 }, new[] { 0, 1, 5, 4 }, new[] { 2, 6, 7, 3 }, new[] { 0, 4, 6, 2 }, new[] { 1, 3, 7, 5 } };
            // Each quad is split along its f[0]–f[2] diagonal into two triangles with the same
            // winding, which gives 12 triangles.
            return new Mesh(p, q.SelectMany(f => new[] { new IndexTriangle(f[0], f[1], f[2]), new IndexTriangle(f[0], f[2], f[3]) }).ToList());
        }

        /// <summary>
        /// A prism over the L-shaped outline (0,0) (2,0) (2,1) (1,1) (1,2) (0,2), from z0 to z1,
        /// triangles facing outward: a closed non-convex volume of 3·(z1 − z0).
        /// </summary>
        public static Mesh LPrism(double z0, double z1)
        {
            double[,] xy = { { 0, 0 }, { 2, 0 }, { 2, 1 }, { 1, 1 }, { 1, 2 }, { 0, 2 } };
            var p = new List<Point3D>();
            // Indices 0–5 are the outline at z0 and 6–11 are the same outline at z1.
            for (int i = 0; i < 12; i++) p.Add(new Point3D(xy[i % 6, 0], xy[i % 6, 1], i < 6 ? z0 : z1));
            var t = new List<IndexTriangle>();
            // The caps fan from vertex 3, the reflex corner (1,1), so no triangle crosses the
            // notch. The bottom uses reversed order so its normal points down, and the top adds 6
            // and keeps forward order.
            foreach (var (a, b) in new[] { (5, 0), (0, 1), (1, 2) })
            {
                t.Add(new IndexTriangle(3, b, a));
                t.Add(new IndexTriangle(9, 6 + a, 6 + b));
            }
            // The four cap triangles have areas 1, 1, 0.5 and 0.5, which give the outline's area
            // of 3.
            t.Add(new IndexTriangle(3, 5, 4)); t.Add(new IndexTriangle(9, 10, 11));
            for (int i = 0; i < 6; i++)
            {
                // The modulo makes edge 5→0 close the side wall.
                int j = (i + 1) % 6;
                t.Add(new IndexTriangle(i, j, 6 + j));
                t.Add(new IndexTriangle(i, 6 + j, 6 + i));
            }
            return new Mesh(p, t);
        }

        /// <summary>A regular n-gon disc of radius r about c, normal n.</summary>
        public static Mesh Disc(Point3D c, Vector3D n, double r, int sides = 12)
        {
            n = new Vector3D(n.X, n.Y, n.Z); n.Normalize();
            // Crossing with the X axis, or with Y when n is near X (|n.X| ≥ 0.6), keeps u away
            // from zero length. Then v = n × u completes a unit basis of the disc's plane.
            var u = Vector3D.Cross(Math.Abs(n.X) < 0.6 ? Vector3D.AxisX : Vector3D.AxisY, n); u.Normalize();
            var v = Vector3D.Cross(n, u);
            var pts = new List<Point3D> { c };
            for (int i = 0; i < sides; i++)
            {
                double a = 2 * Math.PI * i / sides;
                pts.Add(c + u * (r * Math.Cos(a)) + v * (r * Math.Sin(a)));
            }
            // Triangles fan from the centre (index 0) to consecutive rim points, and the modulo
            // joins the last rim point back to point 1.
            return new Mesh(pts, Enumerable.Range(0, sides).Select(i => new IndexTriangle(0, 1 + i, 1 + (i + 1) % sides)).ToList());
        }

        public static double Area(Point3D a, Point3D b, Point3D c) => Vector3D.Cross(b - a, c - a).Length / 2;

        public static double Area(IList<IndexTriangle> ts, IList<Point3D> ps) => ts.Sum(t => Area(ps[t.V1], ps[t.V2], ps[t.V3]));

        /// <summary>The volume a closed mesh encloses.</summary>
        public static double Volume(Mesh m) => Math.Abs(m.Triangles.Sum(t =>
        {
            Point3D p = m.Vertices[t.V1], q = m.Vertices[t.V2], r = m.Vertices[t.V3];
            // p·(q×r) is six times the signed volume of the tetrahedron from the origin to the
            // triangle. Over a closed mesh these sum to the enclosed volume, whatever the origin.
            return p.X * (q.Y * r.Z - q.Z * r.Y) - p.Y * (q.X * r.Z - q.Z * r.X) + p.Z * (q.X * r.Y - q.Y * r.X);
        }) / 6);
    }
}
