// Stand-in for the viewport furniture of the Eyeshot CAD component (not served): labels, the
// coordinate-system and view-cube icons, the toolbar, view and display settings, entity
// surrogates and the block/layer tables. They hold their settings and draw nothing.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using devDept.Eyeshot.Entities;
using devDept.Eyeshot.Labels;
using devDept.Geometry;

namespace devDept.Geometry
{
    public class Vector2D
    {
        public double X { get; set; }
        public double Y { get; set; }

        public Vector2D(double x, double y)
        {
            X = x; Y = y;
        }
    }
}

namespace devDept.Eyeshot.Labels
{
    /// <summary>A label anchored at a point of the model.</summary>
    public abstract class Label
    {
        protected Label(Point3D anchorPoint)
        {
            AnchorPoint = anchorPoint;
        }

        public Point3D AnchorPoint { get; set; }
        public ContentAlignment Alignment { get; set; } = ContentAlignment.BottomLeft;
        public bool Selectable { get; set; } = true;
        public bool Selected { get; set; }
        public bool Visible { get; set; } = true;
    }

    /// <summary>A text with a leader line from the anchor, offset on the screen.</summary>
    public partial class LeaderAndText : Label
    {
        public LeaderAndText(Point3D anchorPoint, string text, string fontMaterialName, Color textColor, int offsetX, int offsetY) : base(anchorPoint)
        {
            Text = text; TextColor = textColor; Offset = new Vector2D(offsetX, offsetY);
        }

        public LeaderAndText(Point3D anchorPoint, string text, Font font, Color textColor, Vector2D offset) : base(anchorPoint)
        {
            Text = text; Font = font; TextColor = textColor; Offset = offset;
        }

        public string Text { get; set; }
        public Font Font { get; set; }
        public Color TextColor { get; set; }
        public Vector2D Offset { get; set; }
        /// <summary>The leader's colour and the text box's fill.</summary>
        public Color Color { get; set; } = Color.Black;
        public Color FillColor { get; set; } = Color.White;
    }

    /// <summary>A text drawn at an offset from its anchor, with an outline colour.</summary>
    public partial class TextLabelWithOffset : TextOnly
    {
        public TextLabelWithOffset(Point3D anchorPoint, string text, Font font, Color textColor, Color outlineColor, Point2D offset) : base(anchorPoint, text, font, textColor)
        {
            OutlineColor = outlineColor; Offset = offset;
        }

        public Color OutlineColor { get; set; }
        public Point2D Offset { get; set; }
    }

    /// <summary>An image at its anchor.</summary>
    public class ImageOnly : Label
    {
        public ImageOnly(Point3D anchorPoint, Bitmap image) : base(anchorPoint)
        {
            Image = image;
        }

        public Bitmap Image { get; set; }
    }

    public class LabelCollection : List<Label>
    {
        /// <summary>Rebuilds the labels' drawing data: nothing to do, nothing is drawn.</summary>
        public void Regen() { }
    }
}

namespace devDept.Eyeshot.Environment
{
    /// <summary>Which items a selection change added and removed.</summary>
    public class SelectionChangedEventArgs : EventArgs
    {
        public SelectionChangedEventArgs(IList<object> addedItems, IList<object> removedItems)
        {
            AddedItems = addedItems?.Select(i => new SelectedItem(i)).ToList() ?? new List<SelectedItem>();
            RemovedItems = removedItems?.Select(i => new SelectedItem(i)).ToList() ?? new List<SelectedItem>();
        }

        public List<SelectedItem> AddedItems { get; }
        public List<SelectedItem> RemovedItems { get; }
    }
}

namespace devDept.Serialization
{
    /// <summary>The form an entity is saved in: here the entity itself.</summary>
    public class EntitySurrogate
    {
        public EntitySurrogate(Entity entity)
        {
            Entity = entity;
        }

        public Entity Entity { get; }
    }
}

namespace devDept.Eyeshot
{
    public enum viewType { Top, Bottom, Front, Rear, Left, Right, Isometric, Trimetric, Dimetric }
    public enum displayType { Wireframe, Shaded, Rendered, Flat, HiddenLines }
    public enum rotationType { Trackball, Turntable }

    public class CoordinateSystemIcon
    {
        public bool Visible { get; set; }
        public int Size { get; set; } = 64;
        public string LabelAxisX { get; set; } = "X";
        public string LabelAxisY { get; set; } = "Y";
        public string LabelAxisZ { get; set; } = "Z";
        public Color ArrowColorZ { get; set; } = Color.Blue;
    }

    public class ViewCubeIcon
    {
        public bool Visible { get; set; } = true;
    }

    public class ToolBar
    {
        public enum positionType { HorizontalTopLeft, HorizontalTopCenter, HorizontalTopRight, HorizontalBottomLeft, HorizontalBottomCenter, HorizontalBottomRight, VerticalTopLeft, VerticalTopRight, VerticalMiddleLeft, VerticalMiddleRight, VerticalBottomLeft, VerticalBottomRight }

        public positionType Position { get; set; } = positionType.HorizontalTopCenter;
    }

    public class RotateSettings
    {
        public bool Enabled { get; set; } = true;
        public rotationType RotationMode { get; set; } = rotationType.Trackball;
    }

    /// <summary>The blocks of a model (named groups of entities).</summary>
    public class BlockKeyedCollection : List<object> { }

    /// <summary>The layers of a model.</summary>
    public class LayerKeyedCollection : List<object> { }

    public partial class Viewport
    {
        public LabelCollection Labels { get; } = new LabelCollection();
        public CoordinateSystemIcon CoordinateSystemIcon { get; } = new CoordinateSystemIcon();
        public ViewCubeIcon ViewCubeIcon { get; } = new ViewCubeIcon();
        public ToolBar ToolBar { get; } = new ToolBar();
        public viewType InitialView { get; set; } = viewType.Trimetric;
        public displayType DisplayMode { get; set; } = displayType.Shaded;

        /// <summary>Raised when the user picks labels; nothing is picked in the stand-in.</summary>
        public event EventHandler<Environment.SelectionChangedEventArgs> LabelSelectionChanged;
    }

    public partial class ViewportLayout
    {
        public RotateSettings Rotate { get; } = new RotateSettings();
    }
}

namespace devDept.Eyeshot.Entities
{
    /// <summary>Several polylines as one entity.</summary>
    public class MultiLinearPath : Entity
    {
        public MultiLinearPath(IEnumerable<LinearPath> paths)
        {
            Paths = paths.ToList();
        }

        public List<LinearPath> Paths { get; }

        protected override IList<Point3D> BoxPoints => Paths.SelectMany(p => p.Vertices).ToList();

        public override object Clone() => new MultiLinearPath(Paths.Select(p => (LinearPath)p.Clone())) { Color = Color };
    }
}
