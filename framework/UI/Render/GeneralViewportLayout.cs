// The maker's viewport wrappers over the Eyeshot stand-in: WinForms controls that hold a
// devDept.Eyeshot.ViewportLayout (its entities) and its viewports, and draw nothing.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Geometry;

namespace Render
{
    /// <summary>The buttons of a viewport's toolbar.</summary>
    [Flags]
    public enum ButtonType
    {
        None = 0,
        Save = 1 << 0,
        PrintPreview = 1 << 1,
        AutoFit = 1 << 2,
        Zoom = 1 << 3,
        Pan = 1 << 4,
        Rotate = 1 << 5,
        BasicFaceViews = 1 << 6,
        IsometricViews = 1 << 7,
        All = Save | PrintPreview | AutoFit | Zoom | Pan | Rotate | BasicFaceViews | IsometricViews
    }

    /// <summary>How the viewports are placed: a grid of rows × columns; each viewport takes a cell span.</summary>
    public class GridLayout
    {
        public GridLayout(int rows, int columns)
        {
            Rows = rows;
            Columns = columns;
        }

        public int Rows { get; }
        public int Columns { get; }

        /// <summary>The cell (row, column, row span, column span) of each viewport by index.</summary>
        public Dictionary<int, (int row, int column, int rowSpan, int columnSpan)> Items { get; } = new Dictionary<int, (int, int, int, int)>();

        public void set_item(int viewportIndex, int row, int column, int rowSpan, int columnSpan)
        {
            Items[viewportIndex] = (row, column, rowSpan, columnSpan);
        }
    }

    /// <summary>A 3D viewport of a layout: its projection, facing and toolbar buttons.</summary>
    public class Viewport3D : Viewport
    {
        public bool IsOrthographic { get; private set; }
        public bool IsRotatable { get; private set; } = true;

        /// <summary>The direction the viewport looks along (towards the scene).</summary>
        public Vector3D ViewDirection { get; private set; } = new Vector3D(-1, -1, -1);

        public ButtonType toolbar { get; set; } = ButtonType.All;

        public Viewport3D as_nonrotatable_orthographic()
        {
            IsOrthographic = true;
            IsRotatable = false;
            return this;
        }

        /// <summary>Looks down onto the XY plane.</summary>
        public void face_xy_plane()
        {
            ViewDirection = new Vector3D(0, 0, -1);
        }
    }

    /// <summary>A WinForms control holding a viewport layout and its viewports; draws nothing.</summary>
    public partial class GeneralViewportLayout : BaseViewportLayout
    {
        private readonly List<Viewport3D> _viewports = new List<Viewport3D>();

        public List<Entity> Entities => ViewportLayout.Entities;

        public IEnumerable<Viewport> Viewports => _viewports;

        public override GridLayout Layout { get; set; } = new GridLayout(1, 1);

        public override Viewport3D add_viewport3d()
        {
            var vp = new Viewport3D();
            _viewports.Add(vp);
            return vp;
        }

        public void ZoomFit() => Invalidate();

        public void ZoomOut(int percent) => Invalidate();

        /// <summary>The index of the label under the cursor, -1 for none (nothing is drawn, so no label is ever under it).</summary>
        public int GetLabelUnderMouseCursor(System.Drawing.Point mousePosition, bool selectable) => -1;
    }
}

namespace Eyeshot3DView
{
    /// <summary>The CAD document's viewport layout.</summary>
    public class RFCViewportLayout : Render.GeneralViewportLayout
    {
        public RFCViewportLayout()
        {
            add_viewport3d();
        }

        public string DefaultLayerName { get; set; } = "Default";

        /// <summary>
        /// The point of the plane under the screen point: the ray through it along the view (the stand-in's
        /// camera is the identity, screen x,y = world x,y, looking along -Z); null when the ray is parallel to the plane.
        /// </summary>
        public bool ScreenToPlane(System.Drawing.Point mousePosition, Plane plane, out Point3D point)
        {
            point = null;
            var origin = new Point3D(mousePosition.X, mousePosition.Y, 0);
            var dir = new Vector3D(0, 0, -1);
            double denom = Vector3D.Dot(dir, plane.AxisZ);
            if (Math.Abs(denom) < 1e-12)
                return false;
            double t = -plane.DistanceTo(origin) / denom;
            point = origin + dir * t;
            return true;
        }
    }
}
