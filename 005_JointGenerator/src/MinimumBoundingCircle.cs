/*
 * Finds the smallest circle around a set of points by brute force. It first returns any circle
 * whose diameter joins two unique points and that contains every point. Otherwise it tries the
 * circumcircle of every triplet and keeps the smallest one that contains all points. Circle is a
 * mutable pair of center and radius, and every containment test allows a small tolerance. A
 * degenerate triplet, or no result at all, gives a zero-radius circle at the origin.
 */
using devDept.Geometry;
using RFC;
using System.Collections.Generic;
using System.Linq;
namespace JointGenerator
{
    public class Circle
    {
        public Point3D center;
        public double radius;
        public Circle(Point3D c, double r)
        {
            center = c;
            radius = r;
        }
    }

    public static class MinimumBoundingCircle
    {
        /// <summary>
        /// eps widens the radius so that points lying on the boundary still count as inside after
        /// rounding.
        /// </summary>
        public static bool IsInside(Circle circle, Point3D p, double eps = 1e-9)
        {
            return circle.center.DistanceTo(p) <= circle.radius + eps;
        }

        public static Circle FitCircleWithThreePoints(Point3D p1, Point3D p2, Point3D p3)
        {
            // Reference: https://mathworld.wolfram.com/Circumcircle.html

            // Compute vectors
            Vector3D v1 = new Vector3D(p1, p2);
            Vector3D v2 = new Vector3D(p1, p3);

            double v1Dv1 = Vector3D.Dot(v1, v1);
            double v2Dv2 = Vector3D.Dot(v2, v2);
            double v1Dv2 = Vector3D.Dot(v1, v2);

            // Compute t1, t2, and cc
            double t = 1 / (2 * (v1Dv1 * v2Dv2 - v1Dv2 * v1Dv2));
            // With p1=(0,0,0), p2=(2,0,0), p3=(0,2,0): v1Dv1=4, v2Dv2=4, v1Dv2=0, t=1/32,
            // t1=t2=0.5, so cc=(1,1,0) and the radius is √2. Collinear points make the denominator
            // zero.
            double t1 = t * v2Dv2 * (v1Dv1 - v1Dv2);
            double t2 = t * v1Dv1 * (v2Dv2 - v1Dv2);
            Point3D cc = p1 + t1 * v1 + t2 * v2;

            // Taking the largest of the three distances lets all three points pass IsInside
            // despite rounding.
            double radius = System.Math.Max(System.Math.Max(cc.DistanceTo(p1), cc.DistanceTo(p2)), cc.DistanceTo(p3));

            // This catches the infinite or NaN center that collinear or coincident points produce.
            if (!cc.IsValid() || radius.IsNaN())
            {
                return new Circle(new Point3D(0, 0, 0), 0);
            }
            else
            {
                return new Circle(cc, radius);
            }
        }

        public static Circle FitCircleWithTwoPoints(Point3D p1, Point3D p2)
        {
            Point3D cc = (p1 + p2) / 2;
            double radius = p1.DistanceTo(p2) / 2;

            return new Circle(cc, radius);
        }

        private static bool IsValidCircle(Circle c, List<Point3D> pts)
        {
            foreach (Point3D pt in pts)
            {
                if (!IsInside(c, pt)) return false;
            }
            return true;
        }

        public static Circle GetMinimumBoundingCircle(List<Point3D> pts)
        {
            // Removing duplicates stops zero-length pairs. An empty list or a single point has no
            // pairs or triplets, so it falls through to the origin circle.
            var uniqueVerts = devDept.Geometry.Utility.GetUniqueVertices(pts);

            //Try all pair of points
            for (int i = 0; i < uniqueVerts.Count; i++)
            {
                for (int j = i + 1; j < uniqueVerts.Count; j++)
                {
                    Circle c = FitCircleWithTwoPoints(uniqueVerts[i], uniqueVerts[j]);
                    // Any enclosing circle must hold both points, so its radius is at least half
                    // their distance. A diameter circle that passes is therefore already minimal.
                    if (IsValidCircle(c, uniqueVerts)) return c;
                }
            }

            //Try all triplet of points
            Circle best = null;
            for (int i = 0; i < uniqueVerts.Count; i++)
            {
                for (int j = i + 1; j < uniqueVerts.Count; j++)
                {
                    for (int k = j + 1; k < uniqueVerts.Count; k++)
                    {
                        Circle c = FitCircleWithThreePoints(uniqueVerts[i], uniqueVerts[j], uniqueVerts[k]);
                        // Each triplet is checked against every point, so this step costs O(n⁴).
                        if (IsValidCircle(c, uniqueVerts) && (best == null || c.radius < best.radius)) best = c;
                    }
                }
            }
            if (best != null) return best;

            //Failed
            return new Circle(new Point3D(0, 0, 0), 0);
        }
    }
}
