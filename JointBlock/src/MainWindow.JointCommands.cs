using JointBlock_Model.Model;
using JointBlock_UI.CommandEvents;
using RFC;
using SolveTor;

namespace JointBlock
{
    /// <summary>The joint commands of 002 (JointCommands) on the Joints menu.</summary>
    public partial class MainWindow
    {
        private HostJointCommands _jointCommands;

        private void AddJointCommands()
        {
            _jointCommands = new HostJointCommands(Workspace);
            Item(JointsMenu, "Add Joint Surface...", () => _jointCommands.LaunchAddJointSurfaceWindow(Project, Project.JointProvider, IsProbabilistic));
            Item(JointsMenu, "Edit Joint Surface...", () =>
            {
                var node = Picked<JointSurfaceGeometryNode>("joint surface");
                if (node != null)
                    _jointCommands.LaunchEditJointSurfaceWindow(Project, Project.JointProvider, IsProbabilistic, node);
            });
            Item(JointsMenu, "Add Synthetic Joint Set...", () => _jointCommands.AddEditSyntheticJointSet(Project, Document, IsProbabilistic, null));
            Item(JointsMenu, "Edit Synthetic Joint Set...", () =>
            {
                var node = Picked<SyntheticJointsNode>("synthetic joint set");
                if (node != null)
                    _jointCommands.AddEditSyntheticJointSet(Project, Document, IsProbabilistic, node);
            });
        }
    }

    /// <summary>The host's joint commands: the synthetic joint set command JointCommands keeps for its host.</summary>
    public class HostJointCommands : JointCommands
    {
        public HostJointCommands(Workspace ws) : base(ws) { }

        /// <summary>Adds a set (a polyline drawn first) or edits the node's.</summary>
        public void AddEditSyntheticJointSet(SolveTorProject proj, CADDocumentViewModel document, bool isProbabilistic, SyntheticJointsNode node) =>
            AddEditSyntheticJoint(proj, document, proj.JointProvider, isProbabilistic, node == null ? "Add" : "EditGeometry", node);
    }
}
