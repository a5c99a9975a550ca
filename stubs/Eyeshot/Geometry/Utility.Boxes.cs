// Stand-in for devDept.Geometry.Utility of the Eyeshot CAD component (not served): axis-aligned box tests.
namespace devDept.Geometry
{
    public static partial class Utility
    {
        /// <summary>True when the boxes (min1, max1) and (min2, max2) meet (touching counts).</summary>
        public static bool DoOverlap(Point3D min1, Point3D max1, Point3D min2, Point3D max2) =>
            min1.X <= max2.X && min2.X <= max1.X && min1.Y <= max2.Y && min2.Y <= max1.Y && min1.Z <= max2.Z && min2.Z <= max1.Z;

    }
}
