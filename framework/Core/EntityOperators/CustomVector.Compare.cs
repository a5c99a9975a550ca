using devDept.Geometry;

namespace EntityOperators
{
    public static partial class CustomVector
    {
        /// <summary>True when the points coincide (within 1e-9).</summary>
        public static bool AreTheSame(Point3D a, Point3D b) => a.DistanceTo(b) <= 1e-9;
    }
}
