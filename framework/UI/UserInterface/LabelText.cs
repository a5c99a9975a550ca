using System.Globalization;
using devDept.Geometry;

namespace RFC.UserInterface
{
    /// <summary>The text of a point as the user reads it.</summary>
    public static class Guide
    {
        /// <summary>"x, y, z" of the point moved by offset (model to shown coordinates), rounded to decimals places.</summary>
        public static string ParsePoint(Point3D p, Vector3D offset, int decimals)
        {
            Vector3D o = offset ?? new Vector3D(0, 0, 0);
            return string.Format(CultureInfo.CurrentCulture, "{0}, {1}, {2}",
                System.Math.Round(p.X + o.X, decimals), System.Math.Round(p.Y + o.Y, decimals), System.Math.Round(p.Z + o.Z, decimals));
        }
    }

    /// <summary>Changes to label anchors made in place (the label keeps its anchor object).</summary>
    public static class Custom
    {
        public static void UpdateCoordinates(Point3D target, Point3D source)
        {
            target.X = source.X;
            target.Y = source.Y;
            target.Z = source.Z;
        }
    }
}
