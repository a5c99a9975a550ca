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
                MeasuredJointsNode node = Project.JointProvider.GetMeasuredJointsNodes().FirstOrDefault();
                PropertyCommands.LaunchAssignJointPropertyToMeasuredJointsWindow(Project, Project.JointProvider, node, MeasuredJointsView(node));
            });
            Item(JointsMenu, "Joint Statistics...", () => PropertyCommands.LaunchJointStatisticsWindow(Project, Project.JointProvider.JointPropertiesLibrary));
            Item(SupportMenu, "Bolt Properties...", () => _propertyCommands.DefineBoltProperties(Project, DesignStandardInUse));
            Item(SupportMenu, "Shotcrete Properties...", () => PropertyCommands.DefineShotcreteProperties(Project, Project.ShotcreteProvider, Workspace));
        }

        /// <summary>The view showing the measured joints node and their selection (none while the view shows nothing).</summary>
        private ISelectableMeasuredJointsView MeasuredJointsView(MeasuredJointsNode node) =>
            node != null && Document.CADProjectViewContext.GeometryToViewedGeometry.TryGetValue(node, out GeometryNodeView view) ? view as ISelectableMeasuredJointsView : null;
    }

    /// <summary>The host's property commands (PropertyCommands is abstract): the bolt properties dialog it keeps for its host.</summary>
    public class HostPropertyCommands : PropertyCommands
    {
        public HostPropertyCommands(Workspace ws) : base(ws) { }

        public bool DefineBoltProperties(SolveTorProject proj, bool designStandardInUse) =>
            LaunchBoltPropertiesDialog(WorkspaceContext, proj, proj.MaterialsLibraryProvider, proj.BoltProvider, designStandardInUse);
    }
}
