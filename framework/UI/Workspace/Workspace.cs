using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace RFC
{
    /// <summary>
    /// The application's workspace: the open document's view (ActiveDocumentView) and the modeless windows
    /// opened for each project, closed together when the project closes. Workspace.This is the one the
    /// application created.
    /// </summary>
    public class Workspace
    {
        private readonly Dictionary<object, List<Window>> _modelessWindows = new Dictionary<object, List<Window>>();

        public Workspace()
        {
            This = this;
        }

        public static Workspace This { get; private set; }

        /// <summary>The view model of the document shown (a CAD document view model in the CAD workspace).</summary>
        public object ActiveDocumentView { get; set; }

        /// <summary>Keeps a modeless window with its project until the window closes.</summary>
        public void AddModelessWindow(object project, Window window)
        {
            if (!_modelessWindows.TryGetValue(project, out List<Window> windows))
                _modelessWindows[project] = windows = new List<Window>();
            windows.Add(window);
            window.Closed += (s, e) => windows.Remove(window);
        }

        /// <summary>The modeless windows open for the project.</summary>
        public IReadOnlyList<Window> GetModelessWindows(object project) =>
            _modelessWindows.TryGetValue(project, out List<Window> windows) ? windows.ToList() : new List<Window>();

        /// <summary>Closes the project's modeless windows (when the project closes).</summary>
        public void CloseModelessWindows(object project)
        {
            foreach (Window w in GetModelessWindows(project))
                w.Close();
            _modelessWindows.Remove(project);
        }
    }

    /// <summary>
    /// A group of menu commands working in a workspace. Done and Cancel of the running interactive command
    /// are announced through the static events (the host's Done/Cancel menu items raise them).
    /// </summary>
    public abstract class CommandList
    {
        protected CommandList(Workspace ws)
        {
            WorkspaceContext = ws;
        }

        public Workspace WorkspaceContext { get; }

        public static event EventHandler DoneMenuEventHandler;
        public static event EventHandler CancelMenuEventHandler;

        public static void RaiseDoneMenu(object sender) => DoneMenuEventHandler?.Invoke(sender, EventArgs.Empty);

        public static void RaiseCancelMenu(object sender) => CancelMenuEventHandler?.Invoke(sender, EventArgs.Empty);
    }

    /// <summary>The command list of the load commands: sorts the selected geometry into faces, edges, vertices and their nodes.</summary>
    public abstract partial class CADLoadCommands : CommandList
    {
        protected CADLoadCommands(Workspace ws) : base(ws) { }

        /// <summary>
        /// Splits the selection (entity pieces; anything else is skipped) by level: faces (faces, surfaces and
        /// surface regions), edges and vertices; nodes are the geometry nodes the pieces belong to.
        /// </summary>
        public void GetSelectedEntities(IEnumerable<object> selected, out List<EntityPiece> faces, out List<EntityPiece> edges,
            out List<EntityPiece> vertices, out HashSet<GeometryNode> nodes)
        {
            faces = new List<EntityPiece>();
            edges = new List<EntityPiece>();
            vertices = new List<EntityPiece>();
            nodes = new HashSet<GeometryNode>();
            foreach (EntityPiece piece in selected.OfType<EntityPiece>())
            {
                switch (piece.EntityLevel)
                {
                    case EntityLevel.Face:
                    case EntityLevel.Surface:
                    case EntityLevel.SurfaceRegion:
                        faces.Add(piece);
                        break;
                    case EntityLevel.Edge:
                    case EntityLevel.Polyline:
                        edges.Add(piece);
                        break;
                    case EntityLevel.Vertex:
                        vertices.Add(piece);
                        break;
                    default:
                        continue;
                }
                if (piece.Node != null)
                    nodes.Add(piece.Node);
            }
        }
    }
}
