// Stand-in for devDept.Geometry.PointRGB of the Eyeshot CAD component (not served): a point with
// a colour.
namespace devDept.Geometry
{
    public class PointRGB : Point3D
    {
        public byte R { get; set; }
        public byte G { get; set; }
        public byte B { get; set; }

        public PointRGB(double x, double y, double z, byte red, byte green, byte blue) : base(x, y, z)
        {
            R = red; G = green; B = blue;
        }

        public PointRGB(double x, double y, double z, System.Drawing.Color color) : this(x, y, z, color.R, color.G, color.B) { }

        public override object Clone() => new PointRGB(X, Y, Z, R, G, B);
    }
}
