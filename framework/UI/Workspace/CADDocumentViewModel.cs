using RFC.GenericViewModel;

namespace RFC
{
    /// <summary>The open CAD document: its project and the view context showing it.</summary>
    public partial class CADDocumentViewModel : ViewModelBase
    {
        public CADDocumentViewModel(CAD3DProject project, CADProjectViewContext viewContext)
        {
            CADProj = project;
            CADProjectViewContext = viewContext;
            // The view lists the graph, and a pick in it becomes the selection the commands read.
            project.GeomGraph.GeometryDisplayControl.ShowIn(viewContext.ViewportLayout.ViewportLayout, project.GeomGraph, project.UndoRedoManager);
        }

        public CAD3DProject CADProj { get; }

        public CADProjectViewContext CADProjectViewContext { get; }

        /// <summary>Whether the view zooms to fit whenever the graph changes.</summary>
        public bool ZoomFitOnGraphUpdate { get; set; } = true;
    }
}
