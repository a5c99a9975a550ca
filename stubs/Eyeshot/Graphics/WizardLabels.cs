// Stand-in for members of the Eyeshot CAD component (not served) that 002's load wizard calls: the
// principal planes, a plain text label, label and entity selectability, picked items. Nothing is drawn.
using System.Drawing;
using devDept.Geometry;

namespace devDept.Geometry
{
    public partial class Plane
    {
        // The first letter names the plane's X axis, the second its Y axis; the normal is X x Y.
        public static Plane XY => new Plane(new Point3D(0, 0, 0), new Vector3D(0, 0, 1));
        public static Plane YX => new Plane(new Point3D(0, 0, 0), new Vector3D(0, 0, -1));
        public static Plane XZ => new Plane(new Point3D(0, 0, 0), new Vector3D(0, -1, 0));
        public static Plane ZX => new Plane(new Point3D(0, 0, 0), new Vector3D(0, 1, 0));
        public static Plane YZ => new Plane(new Point3D(0, 0, 0), new Vector3D(1, 0, 0));
        public static Plane ZY => new Plane(new Point3D(0, 0, 0), new Vector3D(-1, 0, 0));
    }
}

namespace devDept.Eyeshot.Labels
{
    /// <summary>A text at its anchor.</summary>
    public class TextOnly : Label
    {
        public TextOnly(Point3D anchorPoint, string text, Font font, Color textColor) : base(anchorPoint)
        {
            Text = text; Font = font; TextColor = textColor;
        }

        public string Text { get; set; }
        public Font Font { get; set; }
        public Color TextColor { get; set; }
    }

    public partial class TextLabelWithOffset
    {
        public Color Color { get; set; } = Color.Black;
    }

    public partial class LeaderAndText
    {
        public LeaderAndText(Point3D anchorPoint, string text, Font font, Color textColor, int offsetX, int offsetY) : base(anchorPoint)
        {
            Text = text; Font = font; TextColor = textColor; Offset = new Vector2D(offsetX, offsetY);
        }
    }
}

namespace devDept.Eyeshot.Entities
{
    public abstract partial class Entity
    {
        public bool Selectable { get; set; } = true;
    }
}

namespace devDept.Eyeshot.Environment
{
    /// <summary>A picked item (an entity or a label).</summary>
    public class SelectedItem
    {
        public SelectedItem(object item)
        {
            Item = item;
        }

        public object Item { get; }
    }
}
