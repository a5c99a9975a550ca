using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using CM2Util;
using devDept.Eyeshot.Entities;
using JointBlock_Model;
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
            Item(JointsMenu, JointCommands.DELETE_SELECTED_MEASURED_JOINTS_OP, () => _jointCommands.DeleteSelectedMeasuredJoints(Project, Project.JointProvider,
                PickedDiscsNode, MeasuredJointsView(PickedDiscsNode).GetSelectedJointIDs()), canRun: () => PickedDiscsNode != null);
        }

        /// <summary>The measured joints node whose discs are picked, if any.</summary>
        private MeasuredJointsNode PickedDiscsNode =>
            Project.JointProvider.GetMeasuredJointsNodes().FirstOrDefault(n => PropertyCommands.AnySelectedMeasuredJoints(MeasuredJointsView(n)));

        /// <summary>
        /// Trims joint sets to volumes in 002's two steps: the untrimmed joint sets (those picked ticked) in SelectJointsforTrimmingViewModel,
        /// then the volumes in SelectVolumesforTrimmingViewModel, whose Back returns to the first step. Each set's joints are cropped to
        /// the volumes, and the cropped set joins the graph through addJointsTrimOperationNode; a set with no joint inside them is said so.
        /// </summary>
        private void TrimJoints()
        {
            Func<GeometryNode, bool> untrimmed = n => n is JointBlock_Model.IJointsNodeInterface && !(n is JointBlock_Model.IJointsTrimmedNodeInterface) && n.Children.Count == 0;
            List<GeometryNode> joints = Pieces.SelectedNodes.Select(n => n.ViewIndependentNode).Where(untrimmed).ToList(), volumes = null;
            SelectVolumesforTrimmingViewModel volumeStep;
            do
            {
                var jointStep = new SelectJointsforTrimmingViewModel(Project.GeomGraph.GeometryNodes.Where(untrimmed), joints);
                RFCApp.CurrentRFCApp.DialogLauncher.ShowDialog(jointStep);
                if (!jointStep.DialogResult)
                    return;
                joints = jointStep.SelectedLeafJointsNodesToTrim;
                volumeStep = new SelectVolumesforTrimmingViewModel(Project.GeomGraph.getExternalVolumeLeaves(), joints, true, volumes);
                RFCApp.CurrentRFCApp.DialogLauncher.ShowDialog(volumeStep);
                if (!volumeStep.DialogResult)
                    return;
                volumes = volumeStep.SelectedLeafVolumeNodesToTrim;
            } while (volumeStep.BackButtonPressed);
            Misc.Concat(volumes.Select(v => v.CleanEntity).OfType<Mesh>(), out var tris, out var pts);
            var volume = new Mesh(pts, tris);
            foreach (GeometryNode set in joints)
            {
                List<Mesh> discs = set.CleanEntities.Cast<Mesh>().ToList();
                if (!SurfaceCropper.SurfaceCropping(volume, discs, out Dictionary<int, Mesh> inside) || inside.Count == 0
                    || Project.AlroRioGraph.addJointsTrimOperationNode(discs.Select((d, i) => inside.TryGetValue(i, out Mesh m) ? m : null).ToList(), set, volumes.Select(v => v.UID)) == null)
                    MessageBox.Show(this, "No joint of " + set.Name + " lies in the volumes chosen.", Title);
            }
        }
    }

    /// <summary>The host's joint commands: the synthetic joint set command JointCommands keeps for its host.</summary>
    public class HostJointCommands : JointCommands
    {
        public HostJointCommands(Workspace ws) : base(ws) { }

        /// <summary>Adds a set (a polyline drawn first) or edits the node's.</summary>
        public void AddEditSyntheticJointSet(SolveTorProject proj, CADDocumentViewModel document, bool isProbabilistic, SyntheticJointsNode node) =>
            AddEditSyntheticJoint(proj, document, proj.JointProvider, isProbabilistic, node == null ? "Add" : "EditGeometry", node);

        /// <summary>Deletes the node's measured joints of the IDs given (the whole node when they are all of them), then unpicks them.</summary>
        public void DeleteSelectedMeasuredJoints(CAD3DProject proj, IJointActionProvider jointProvider, MeasuredJointsNode node, IEnumerable<string> jointIDs)
        {
            jointProvider.ActiveOperation = DELETE_SELECTED_MEASURED_JOINTS_OP;
            proj.UndoRedoManager.DoAction(new DeleteSelectedMeasuredJointsAction(jointIDs.ToList(), node.measuredJointData, node, proj));
            proj.GeomGraph.GeometryDisplayControl.ClearSelection(this);
            jointProvider.ActiveOperation = "Idle";
        }
    }
}
