/*
 * For each query point, tries every triangle and keeps the nearest candidate, so the cost is
 * points times triangles; false on missing mesh data, no triangles, or any null point.
 */
using System.Collections.Generic;
using System.Linq;
using devDept.Eyeshot.Entities;
using devDept.Geometry;

namespace IGLUtil
{
    public static class ClosestPointsUtility
    {
        /// <summary>For each point, the nearest point on the mesh's triangles.</summary>
        public static bool FindClosestPoints(Mesh mesh, IList<Point3D> pts, out IList<Point3D> closest)
        {
            closest = null;
            if (mesh?.Vertices == null || mesh.Triangles == null || mesh.Triangles.Length == 0 || pts == null || pts.Any(p => p == null)) return false;
            var v = mesh.Vertices;
            // Squared distance orders candidates the same as distance, without a square root.
            closest = pts.Select(p => mesh.Triangles.Select(t => OnTriangle(p, v[t.V1], v[t.V2], v[t.V3]))
                .OrderBy(c => Point3D.DistanceSquared(c, p)).First()).ToList();
            return true;
        }

        /// <summary>The point of triangle abc nearest to p, by the region of the triangle p projects into.</summary>
        static Point3D OnTriangle(Point3D p, Point3D a, Point3D b, Point3D c)
        {
            Vector3D ab = b - a, ac = c - a, ap = p - a;
            double d1 = Vector3D.Dot(ab, ap), d2 = Vector3D.Dot(ac, ap);
            // p is behind a along both edges, so a is nearest; for a=(0,0,0), b=(1,0,0),
            // c=(0,1,0), p=(-1,-1,0), d1=d2=-1.
            if (d1 <= 0 && d2 <= 0) return a;
            Vector3D bp = p - b;
            double d3 = Vector3D.Dot(ab, bp), d4 = Vector3D.Dot(ac, bp);
            if (d3 >= 0 && d4 <= d3) return b;
            double vc = d1 * d4 - d3 * d2;
            // vc at most zero puts p's projection outside across ab, and d1/(d1-d3) is its clamped
            // position along ab.
            if (vc <= 0 && d1 >= 0 && d3 <= 0) return a + ab * (d1 / (d1 - d3));
            Vector3D cp = p - c;
            double d5 = Vector3D.Dot(ab, cp), d6 = Vector3D.Dot(ac, cp);
            if (d6 >= 0 && d5 <= d6) return c;
            double vb = d5 * d2 - d1 * d6;
            if (vb <= 0 && d2 >= 0 && d6 <= 0) return a + ac * (d2 / (d2 - d6));
            double va = d3 * d6 - d5 * d4;
            if (va <= 0 && d4 - d3 >= 0 && d5 - d6 >= 0) return b + (c - b) * ((d4 - d3) / ((d4 - d3) + (d5 - d6)));
            // p projects inside, so vb and vc, divided by their sum with va, give its barycentric
            // weights on ac and ab.
            double den = 1 / (va + vb + vc);
            return a + ab * (vb * den) + ac * (vc * den);
        }
    }
}
