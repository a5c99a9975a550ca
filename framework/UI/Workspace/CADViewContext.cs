using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using devDept.Eyeshot.Entities;
using Eyeshot3DView;

namespace RFC
{
    /// <summary>What a CAD document's view shows: its viewport layout and the stage shown.</summary>
    public class CADProjectViewContext : INotifyPropertyChanged
    {
        private Stage _currentStage;

        public CADProjectViewContext(RFCViewportLayout viewportLayout)
        {
            ViewportLayout = viewportLayout;
            CADViewContext = new CADViewContext(viewportLayout);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public RFCViewportLayout ViewportLayout { get; }

        public CADViewContext CADViewContext { get; }

        /// <summary>The view of each geometry node shown.</summary>
        public System.Collections.Generic.Dictionary<GeometryNode, GeometryNodeView> GeometryToViewedGeometry { get; } = new System.Collections.Generic.Dictionary<GeometryNode, GeometryNodeView>();

        /// <summary>The stage whose state the view shows.</summary>
        public Stage CurrentStage
        {
            get => _currentStage;
            set
            {
                if (_currentStage == value)
                    return;
                _currentStage = value;
                NotifyPropertyChanged();
            }
        }

        private void NotifyPropertyChanged([CallerMemberName] string name = null) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
    }

    /// <summary>An entity a view shows for a geometry node.</summary>
    public class GeometryComponentViewModel
    {
        public GeometryComponentViewModel(GeometryNode node, Entity entity)
        {
            Node = node;
            Entity = entity;
        }

        public GeometryNode Node { get; }
        public Entity Entity { get; }
    }

    /// <summary>What a view shows of one geometry node: an entity per component (the node's entities as they are now).</summary>
    public class GeometryNodeView
    {
        public GeometryNodeView(GeometryNode node)
        {
            Node = node;
        }

        public GeometryNode Node { get; }
        public System.Collections.Generic.IReadOnlyList<GeometryComponentViewModel> ViewedGeometryList =>
            Node.CleanEntities.Select(e => new GeometryComponentViewModel(Node, e)).ToList();
    }
}
