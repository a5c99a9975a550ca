using System;
using System.Collections.Generic;
using System.Windows.Forms;
using devDept.Geometry;
using Eyeshot3DView;

namespace RFC
{
    /// <summary>The workspace of the CAD program: it also has the commands offered while a polyline is drawn.</summary>
    public class CAD3DWorkspace : Workspace
    {
        public CAD3DWorkspace()
        {
            PolylineCommandList = new PolylineCommandList(this);
        }

        public PolylineCommandList PolylineCommandList { get; }
    }

    /// <summary>The commands of polyline drawing (Done and Cancel through CommandList's menu events).</summary>
    public class PolylineCommandList : CommandList
    {
        public PolylineCommandList(Workspace ws) : base(ws) { }
    }

    public enum PolylineTypeEnum { Polyline, RoundSpline }

    /// <summary>The view of a CAD document: its viewport layout, where the user clicks.</summary>
    public class CADViewContext
    {
        public CADViewContext(RFCViewportLayout viewportLayout)
        {
            ViewportLayout = viewportLayout;
        }

        public RFCViewportLayout ViewportLayout { get; }
    }

    /// <summary>
    /// Collects the points of a polyline clicked in the view, on the world XY plane: each left click adds a
    /// point; the Done menu finishes, the Cancel menu (or a view without a viewport) cancels.
    /// </summary>
    public class PolylineEditor
    {
        private readonly CADViewContext _viewContext;
        private Action<List<Point3D>, bool> _finished;

        public PolylineEditor(Workspace ws, PolylineCommandList commands, CADViewContext viewContext)
        {
            Workspace = ws;
            Commands = commands;
            _viewContext = viewContext;
        }

        public Workspace Workspace { get; }
        public PolylineCommandList Commands { get; }
        public List<Point3D> Points { get; } = new List<Point3D>();

        /// <summary>Starts collecting; finished gets the points and whether the drawing was cancelled.</summary>
        public void Start(Action<List<Point3D>, bool> finished)
        {
            _finished = finished;
            Points.Clear();
            if (_viewContext?.ViewportLayout == null)
            {
                End(true);
                return;
            }
            _viewContext.ViewportLayout.MouseClick += OnMouseClick;
            CommandList.DoneMenuEventHandler += OnDone;
            CommandList.CancelMenuEventHandler += OnCancel;
        }

        /// <summary>A left click on the view adds its point; one on the view's list (a line picked) adds none.</summary>
        private void OnMouseClick(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left && _viewContext.ViewportLayout.GetChildAtPoint(e.Location) == null && _viewContext.ViewportLayout.ScreenToPlane(e.Location, new Plane(new Point3D(0, 0, 0), new Vector3D(0, 0, 1)), out Point3D p))
                Points.Add(p);
        }

        private void OnDone(object sender, EventArgs e) => End(false);

        private void OnCancel(object sender, EventArgs e) => End(true);

        private void End(bool cancelled)
        {
            if (_viewContext?.ViewportLayout != null)
                _viewContext.ViewportLayout.MouseClick -= OnMouseClick;
            CommandList.DoneMenuEventHandler -= OnDone;
            CommandList.CancelMenuEventHandler -= OnCancel;
            _finished?.Invoke(new List<Point3D>(Points), cancelled);
        }
    }

    /// <summary>Draws a polyline through an editor and hands its points (or the cancel) to the handler given.</summary>
    public class DrawPolylineVM
    {
        private readonly EventHandler _finished;

        public DrawPolylineVM(EventHandler finished)
        {
            _finished = finished;
        }

        public bool editorCanceled { get; private set; }

        public IList<Point3D> polylinePoints { get; private set; }

        public PolylineTypeEnum PolylineType { get; private set; }

        /// <summary>The role the drawn polyline is meant for in the model's graph.</summary>
        public string Role { get; private set; }

        /// <param name="closed">the polyline closes on its first point</param>
        /// <param name="snapToGeometry">clicks snap to the model's geometry (the stand-in's view has none to snap to)</param>
        public void StartDrawPolyline(IStagedProject project, PolylineEditor editor, PolylineTypeEnum type, string role, bool closed, bool snapToGeometry)
        {
            PolylineType = type;
            Role = role;
            editor.Start((points, cancelled) =>
            {
                editorCanceled = cancelled;
                if (!cancelled && closed && points.Count > 2)
                    points.Add((Point3D)points[0].Clone());
                polylinePoints = cancelled ? null : points;
                _finished?.Invoke(this, EventArgs.Empty);
            });
        }
    }
}
