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
            // A pick in the view becomes the selection the commands read.
            viewContext.ViewportLayout.ViewportLayout.SelectionChanged += project.GeomGraph.GeometryDisplayControl.OnViewSelectionChanged;
        }

        public CAD3DProject CADProj { get; }

        public CADProjectViewContext CADProjectViewContext { get; }

        /// <summary>Whether the view zooms to fit whenever the graph changes.</summary>
        public bool ZoomFitOnGraphUpdate { get; set; } = true;
    }
}
