using System;

namespace RFC
{
    /// <summary>Ray, point and triangle tests; epsilon is a distance unless stated otherwise.</summary>
    public static class RFCIntersection
    {
        public enum RayTriangleIntersectionType
        {
            None,
            /// <summary>The ray crosses the triangle's plane inside the triangle.</summary>
            IntersectionWithTriangle,
            /// <summary>The ray origin lies in the triangle.</summary>
            CoplanarIntersection,
            /// <summary>The ray lies in the triangle's plane and reaches the triangle.</summary>
            CollinearIntersection
        }

        /// <summary>
        /// Möller–Trumbore: true when the ray origin + t·direction, t ≥ 0, crosses the triangle; the
        /// point is then set. A ray parallel to the plane (|det| &lt; epsilon) gives false.
        /// </summary>
        public static bool ray_triangle(Vector3 origin, Vector3 direction_normalized, Vector3 v0, Vector3 v1, Vector3 v2,
            ref Vector3 point_of_intersection, double epsilon = 1e-9)
        {
            Vector3 e1 = v1 - v0, e2 = v2 - v0;
            Vector3 p = direction_normalized.cross(e2);
            double det = e1.dot(p);
            if (Math.Abs(det) < epsilon)
                return false;
            Vector3 s = origin - v0;
            double u = s.dot(p) / det;
            if (u < -epsilon || u > 1 + epsilon)
                return false;
            Vector3 q = s.cross(e1);
            double v = direction_normalized.dot(q) / det;
            if (v < -epsilon || u + v > 1 + epsilon)
                return false;
            double t = e2.dot(q) / det;
            if (t < 0)
                return false;
            point_of_intersection = origin + t * direction_normalized;
            return true;
        }

        /// <summary>True when point lies within epsilon of the plane through point_on_plane with the given (any length) normal.</summary>
        public static bool point_plane(Vector3 point, Vector3 normal, Vector3 point_on_plane, double epsilon = 1e-9)
        {
            double l = normal.length();
            return l > 0 && Math.Abs(normal.dot(point - point_on_plane)) / l <= epsilon;
        }

        /// <summary>For a point in the triangle's plane: true when it is inside the triangle or within epsilon of its edges.</summary>
        public static bool point_triangle_assume_coplanar(Vector3 point, Vector3 v0, Vector3 v1, Vector3 v2, double epsilon = 1e-9)
        {
            Vector3 n = (v1 - v0).cross(v2 - v0);
            Vector3[] v = { v0, v1, v2 };
            bool inside = n.length_squared() > 0;
            for (int i = 0; i < 3 && inside; i++)
                inside = (v[(i + 1) % 3] - v[i]).cross(point - v[i]).dot(n) >= 0;
            if (inside)
                return true;
            for (int i = 0; i < 3; i++)
                if (DistanceToSegment(point, v[i], v[(i + 1) % 3]) <= epsilon)
                    return true;
            return false;
        }

        /// <summary>
        /// For a ray whose origin lies in the triangle's plane: true when the ray runs in that plane
        /// (within epsilon) and reaches an edge; the point is set to the nearest such edge point.
        /// </summary>
        public static bool ray_triangle_assume_collinear(Vector3 origin, Vector3 direction_normalized, Vector3 v0, Vector3 v1, Vector3 v2,
            ref Vector3 point_of_intersection, double epsilon = 1e-9)
        {
            Vector3 n = (v1 - v0).cross(v2 - v0).normalized();
            Vector3 d = direction_normalized;
            if (n.length_squared() == 0 || Math.Abs(d.dot(n)) > epsilon * d.length())
                return false;

            Vector3[] v = { v0, v1, v2 };
            double best = double.MaxValue;
            for (int i = 0; i < 3; i++)
            {
                Vector3 a = v[i], e = v[(i + 1) % 3] - a, w = a - origin;
                double denom = d.cross(e).dot(n);
                if (Math.Abs(denom) <= epsilon * d.length() * e.length())
                {
                    // Parallel edge: it is reached only when it lies on the ray's line.
                    if (Math.Abs(w.cross(d).dot(n)) > epsilon * d.length())
                        continue;
                    foreach (var end in new[] { a, a + e })
                    {
                        double te = (end - origin).dot(d) / d.length_squared();
                        if (te >= 0 && te < best) best = te;
                    }
                    continue;
                }
                double t = w.cross(e).dot(n) / denom, s = w.cross(d).dot(n) / denom;
                double tol = epsilon / Math.Max(e.length(), double.Epsilon);
                if (t >= 0 && s >= -tol && s <= 1 + tol && t < best)
                    best = t;
            }
            if (best == double.MaxValue)
                return false;
            point_of_intersection = origin + best * d;
            return true;
        }

        /// <summary>
        /// ray_triangle, else, for an origin in the triangle's plane, the origin itself when it lies in
        /// the triangle, or the in-plane ray's first edge point.
        /// </summary>
        public static bool ray_triangle_and_collinear(Vector3 origin, Vector3 direction_normalized, Vector3 v0, Vector3 v1, Vector3 v2,
            ref Vector3 point_of_intersection, double epsilon = 1e-9)
        {
            if (ray_triangle(origin, direction_normalized, v0, v1, v2, ref point_of_intersection, epsilon))
                return true;
            if (!point_plane(origin, (v1 - v0).cross(v2 - v0), v0, epsilon))
                return false;
            if (point_triangle_assume_coplanar(origin, v0, v1, v2, epsilon))
            {
                point_of_intersection = origin;
                return true;
            }
            return ray_triangle_assume_collinear(origin, direction_normalized, v0, v1, v2, ref point_of_intersection, epsilon);
        }

        private static double DistanceToSegment(Vector3 p, Vector3 a, Vector3 b)
        {
            Vector3 e = b - a;
            double l2 = e.length_squared();
            double t = l2 > 0 ? Math.Max(0, Math.Min(1, (p - a).dot(e) / l2)) : 0;
            return (p - (a + t * e)).length();
        }
    }
}
