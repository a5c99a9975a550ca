// Stand-in for devDept.Geometry.Utility of the Eyeshot CAD component (not served): the geometry
// helpers the project calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace devDept.Geometry
{
    public static class Utility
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

        /// <summary>The points without exact repeats, in first-seen order.</summary>
        public static List<Point3D> GetUniqueVertices(IList<Point3D> pts) => pts.Distinct().ToList();
    }
}
