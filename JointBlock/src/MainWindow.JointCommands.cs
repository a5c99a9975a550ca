using System.Collections.Generic;
using System.Linq;
using System.Windows;
using CM2Util;
using devDept.Eyeshot.Entities;
using JointBlock_Model.Model;
using JointBlock_UI.CommandEvents;
using JointBlock_UI.ViewModel;
using JointGenerator;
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
            Item(JointsMenu, "Trim Joints to Volumes...", TrimJoints);
        }

        /// <summary>
        /// Trims the picked joint set (else the first untrimmed one) to the volumes chosen in 002's SelectVolumesforTrimmingViewModel:
        /// each joint is cropped to them, and the cropped set joins the graph through addJointsTrimOperationNode.
        /// </summary>
        private void TrimJoints()
        {
            var joints = Picked<GeometryNode>("untrimmed joint set", n => n is JointBlock_Model.IJointsNodeInterface && !(n is JointBlock_Model.IJointsTrimmedNodeInterface) && n.Children.Count == 0);
            if (joints == null)
                return;
            var vm = new SelectVolumesforTrimmingViewModel(Project.GeomGraph.getExternalVolumeLeaves(), new List<GeometryNode> { joints }, false);
            RFCApp.CurrentRFCApp.DialogLauncher.ShowDialog(vm);
            if (!vm.DialogResult || vm.SelectedLeafVolumeNodesToTrim == null)
                return;
            Misc.Concat(vm.SelectedLeafVolumeNodesToTrim.Select(v => (Mesh)v.CleanEntity), out var tris, out var pts);
            List<Mesh> discs = joints.CleanEntities.Cast<Mesh>().ToList();
            if (!SurfaceCropper.SurfaceCropping(new Mesh(pts, tris), discs, out Dictionary<int, Mesh> inside)
                || Project.AlroRioGraph.addJointsTrimOperationNode(discs.Select((d, i) => inside.TryGetValue(i, out Mesh m) ? m : null).ToList(), joints, vm.SelectedLeafVolumeNodesToTrim.Select(v => v.UID)) == null)
                MessageBox.Show(this, "No joint of " + joints.Name + " lies in the volumes chosen.", Title);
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
