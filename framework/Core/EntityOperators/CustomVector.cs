/*
 * Gives the centroid of the points by adding them all, starting from the origin, and dividing the
 * total by their count.
 */
using devDept.Geometry;

namespace EntityOperators
{
    public static partial class CustomVector
    {
        /// <summary>The centroid of the points.</summary>
        public static Point3D Average(params Point3D[] pts)
        {
            var sum = new Point3D(0, 0, 0);
            foreach (var p in pts)
                sum = sum + p;
            // For example, (0,0,0) and (2,4,6) sum to (2,4,6), and halving gives (1,2,3).
            return sum / pts.Length;
        }
    }
}
