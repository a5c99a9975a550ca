// Stand-in for devDept.Geometry.Utility of the Eyeshot CAD component (not served): the geometry
// helpers the project calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace devDept.Geometry
{
    public static partial class Utility
    {
        /// <summary>The axis-aligned box of the points; min and max are null when there are none.</summary>
        public static void BoundingBox(IList<Point3D> pts, out Point3D min, out Point3D max)
        {
            min = max = null;
            foreach (var p in pts)
            {
                if (p == null) continue;
                if (min == null) { min = new Point3D(p.X, p.Y, p.Z); max = new Point3D(p.X, p.Y, p.Z); continue; }
                min.X = Math.Min(min.X, p.X); min.Y = Math.Min(min.Y, p.Y); min.Z = Math.Min(min.Z, p.Z);
                max.X = Math.Max(max.X, p.X); max.Y = Math.Max(max.Y, p.Y); max.Z = Math.Max(max.Z, p.Z);
            }
        }

        /// <summary>Where the line through a and b meets the plane; false when they are parallel.</summary>
        public static bool LinePlaneIntersection(Point3D a, Point3D b, PlaneEquation plane, out Point3D point)
        {
            point = null;
            double da = plane.SignedDistanceTo(a), db = plane.SignedDistanceTo(b);
            if (da == db)
                return false;
            point = a + (b - a) * (da / (da - db));
            return true;
        }

        /// <summary>
        /// The least-squares plane of the points: through their centroid, its normal the direction
        /// of least spread (smallest eigenvector of the covariance), turned to point up (+Z) when
        /// it has a Z part.
        /// </summary>
        public static Plane FitPlane(IList<Point3D> pts)
        {
            double cx = pts.Average(p => p.X), cy = pts.Average(p => p.Y), cz = pts.Average(p => p.Z);
            var a = new double[3, 3];
            foreach (var p in pts)
            {
                var d = new[] { p.X - cx, p.Y - cy, p.Z - cz };
                for (int i = 0; i < 3; i++)
                    for (int j = 0; j < 3; j++)
                        a[i, j] += d[i] * d[j];
            }
            var v = new double[3, 3] { { 1, 0, 0 }, { 0, 1, 0 }, { 0, 0, 1 } };
            for (int sweep = 0; sweep < 50; sweep++)
            {
                double off = Math.Abs(a[0, 1]) + Math.Abs(a[0, 2]) + Math.Abs(a[1, 2]);
                if (off < 1e-300) break;
                for (int p = 0; p < 2; p++)
                    for (int q = p + 1; q < 3; q++)
                    {
                        if (a[p, q] == 0) continue;
                        double theta = (a[q, q] - a[p, p]) / (2 * a[p, q]);
                        double t = Math.Sign(theta == 0 ? 1 : theta) / (Math.Abs(theta) + Math.Sqrt(theta * theta + 1));
                        double c = 1 / Math.Sqrt(t * t + 1), s = t * c;
                        for (int k = 0; k < 3; k++)
                        {
                            double akp = a[k, p], akq = a[k, q];
                            a[k, p] = c * akp - s * akq; a[k, q] = s * akp + c * akq;
                        }
                        for (int k = 0; k < 3; k++)
                        {
                            double apk = a[p, k], aqk = a[q, k];
                            a[p, k] = c * apk - s * aqk; a[q, k] = s * apk + c * aqk;
                        }
                        for (int k = 0; k < 3; k++)
                        {
                            double vkp = v[k, p], vkq = v[k, q];
                            v[k, p] = c * vkp - s * vkq; v[k, q] = s * vkp + c * vkq;
                        }
                    }
            }
            int m = 0;
            for (int i = 1; i < 3; i++)
                if (a[i, i] < a[m, m]) m = i;
            var n = new Vector3D(v[0, m], v[1, m], v[2, m]);
            if (n.Z < 0) n.Negate();
            return new Plane(new Point3D(cx, cy, cz), n);
        }

        /// <summary>True when (x, y) lies inside or on the triangle (x1, y1), (x2, y2), (x3, y3).</summary>
        public static bool PointInTriangle(double x, double y, double x1, double y1, double x2, double y2, double x3, double y3)
        {
            double d1 = (x - x2) * (y1 - y2) - (x1 - x2) * (y - y2);
            double d2 = (x - x3) * (y2 - y3) - (x2 - x3) * (y - y3);
            double d3 = (x - x1) * (y3 - y1) - (x3 - x1) * (y - y1);
            bool neg = d1 < 0 || d2 < 0 || d3 < 0, pos = d1 > 0 || d2 > 0 || d3 > 0;
            return !(neg && pos);
        }

        /// <summary>True when p lies within tol of the segment a-b.</summary>
        public static bool IsPointOnSegment(Point2D p, Point2D a, Point2D b, double tol)
        {
            double dx = b.X - a.X, dy = b.Y - a.Y, l2 = dx * dx + dy * dy;
            double t = l2 == 0 ? 0 : Math.Max(0, Math.Min(1, ((p.X - a.X) * dx + (p.Y - a.Y) * dy) / l2));
            return new Point2D(a.X + t * dx, a.Y + t * dy).DistanceTo(p) <= tol;
        }

        /// <summary>The points without exact repeats, in first-seen order.</summary>
        public static List<Point3D> GetUniqueVertices(IList<Point3D> pts) => pts.Distinct().ToList();
    }
}
