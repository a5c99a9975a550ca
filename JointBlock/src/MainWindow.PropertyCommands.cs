using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using JointBlock_Model;
using JointBlock_Model.Model;
using JointBlock_UI.CommandEvents;
using JointBlock_UI.ViewModel;
using RFC;
using SolveTor;

namespace JointBlock
{
    /// <summary>The property commands of 002 (PropertyCommands): joint, measured joint and bolt properties.</summary>
    public partial class MainWindow
    {
        private HostPropertyCommands _propertyCommands;

        private void AddPropertyCommands()
        {
            _propertyCommands = new HostPropertyCommands(Workspace);
            Item(JointsMenu, "Joint Properties...", () => PropertyCommands.DefineJointProperties(Project, Project.JointProvider, IsProbabilistic, Workspace, out _));
            Item(JointsMenu, "Synthetic Joint Properties...", () => PropertyCommands.DefineSyntheticJoints(Project, Workspace, Project.JointProvider, IsProbabilistic, out _));
            Item(JointsMenu, "Measured Joints...", () => PropertyCommands.DefineMeasuredJoints(Project, Project.JointProvider, MeasuredJointsView(Project.JointProvider.GetMeasuredJointsNodes().FirstOrDefault())));
            Item(JointsMenu, "Assign Joint Property to Measured Joints...", () =>
            {
                var node = Picked<MeasuredJointsNode>("measured joints");
                if (node != null)
                    PropertyCommands.LaunchAssignJointPropertyToMeasuredJointsWindow(Project, Project.JointProvider, node, MeasuredJointsView(node));
            });
            Item(JointsMenu, "Joint Statistics...", () => PropertyCommands.LaunchJointStatisticsWindow(Project, Project.JointProvider.JointPropertiesLibrary));
            Item(SupportMenu, "Bolt Properties...", () => _propertyCommands.DefineBoltProperties(Project, DesignStandardInUse));
            Item(SupportMenu, "Shotcrete Properties...", () => PropertyCommands.DefineShotcreteProperties(Project, Project.ShotcreteProvider, Workspace));
        }

        /// <summary>The view showing the measured joints node and their selection (none while the view shows nothing).</summary>
        private ISelectableMeasuredJointsView MeasuredJointsView(MeasuredJointsNode node) =>
            node != null && Document.CADProjectViewContext.GeometryToViewedGeometry.TryGetValue(node, out GeometryNodeView view) ? view as ISelectableMeasuredJointsView : null;

        /// <summary>Registers the view of each measured joints node of the project in the document's view, and again whenever the graph's nodes change.</summary>
        private void RegisterMeasuredJointsViews(SolveTorProject project)
        {
            var views = Document.CADProjectViewContext.GeometryToViewedGeometry;
            NotifyCollectionChangedEventHandler register = (s, e) =>
            {
                views.Clear();
                foreach (MeasuredJointsNode node in project.GeomGraph.Nodes.OfType<MeasuredJointsNode>())
                    views[node] = new MeasuredJointsNodeView(node);
            };
            project.GeomGraph.Nodes.CollectionChanged += register;
            register(null, null);
        }
    }

    /// <summary>
    /// The view of a measured joints node: the node's discs; a disc picked in the view gives the ID of its measured
    /// joint (the discs are the node's joints 1, 2, ... in order).
    /// </summary>
    public class MeasuredJointsNodeView : GeometryNodeView, ISelectableMeasuredJointsView
    {
        public MeasuredJointsNodeView(MeasuredJointsNode node) : base(node) { }

        public bool AnySelectedJointIDs() => GetSelectedJointIDs().Any();

        public IEnumerable<string> GetSelectedJointIDs() =>
            Node.CleanEntities.Select((disc, i) => disc.Selected ? ((MeasuredJointsNode)Node).GetIndividualMeasuredID(i + 1, out _) : null).Where(id => id != null).ToList();
    }

    /// <summary>The host's property commands (PropertyCommands is abstract): the bolt properties dialog it keeps for its host.</summary>
    public class HostPropertyCommands : PropertyCommands
    {
        public HostPropertyCommands(Workspace ws) : base(ws) { }

        public bool DefineBoltProperties(SolveTorProject proj, bool designStandardInUse) =>
            LaunchBoltPropertiesDialog(WorkspaceContext, proj, proj.MaterialsLibraryProvider, proj.BoltProvider, designStandardInUse);
    }
}
