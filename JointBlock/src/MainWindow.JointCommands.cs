using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using AlroRio.Model;
using BlockEngineGeometry;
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
            Item(JointsMenu, JointCommands.DELETE_SELECTED_MEASURED_JOINTS_OP, DeleteSelectedMeasuredJoints, canRun: () => PickedDiscsNode != null);
            Item(JointsMenu, "Create Joint Traces", CreateJointTraces);
        }

        /// <summary>Deletes the picked discs of the measured joints node (the whole node when they are all of them), then unpicks them.</summary>
        private void DeleteSelectedMeasuredJoints()
        {
            MeasuredJointsNode node = PickedDiscsNode;
            Project.JointProvider.ActiveOperation = JointCommands.DELETE_SELECTED_MEASURED_JOINTS_OP;
            Project.UndoRedoManager.DoAction(new DeleteSelectedMeasuredJointsAction(MeasuredJointsView(node).GetSelectedJointIDs().ToList(), node.measuredJointData, node, Project));
            Pieces.ClearSelection(this);
            Project.JointProvider.ActiveOperation = "Idle";
        }

        /// <summary>
        /// The traces of the leaf joint nodes' joints on the external geology of each stage (JointTraces.OnStages) as one node,
        /// through AddJointTracesAction; the traces made before go with it (as when the joints or the external volume change).
        /// </summary>
        private void CreateJointTraces()
        {
            var volumes = Project.AlroRioGraph.getExternalVolumeLeaves().ToList();
            // A stage's external geology: the volume leaves of geology role not excavated at that stage.
            var traces = JointTraces.OnStages(Project.Stages, stage => volumes.Select(v => ExternalToVolumeGeometryObjectConverter.TryConvertNodeToGeologyVolumeGeometryObject(v, out var vo, stage) ? vo : null)
                .Where(vo => vo != null).ToList(), Project.AlroRioGraph.getLeafJointNodes().SelectMany(n => n.CleanEntities.OfType<Mesh>()).ToList(), out var stageIndices);
            if (traces.Count == 0)
            {
                MessageBox.Show(this, "No joint meets the surface of the external geology.", Title);
                return;
            }
            var action = new AddJointTracesAction(Project.JointProvider, volumes.Where(v => v.Role == CAD3DGraph.GEOLOGY_ROLE), traces,
                stageIndices.ToDictionary(kv => kv.Key, kv => new JointTraceData(Project, kv.Value)));
            Project.DeleteJointTraceOnExternalOrJointsChanged(action);
            Do(action);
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
                else
                    InvalidateResults(Project);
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
    }

    /// <summary>
    /// The joint traces of each stage: the joints' traces on the shell of the external geology the stage holds, found by 005's
    /// JointTraceHelper. All stages' traces are in one list; each stage has the indices of its own (its JointTraceData's).
    /// </summary>
    public static class JointTraces
    {
        public static List<LinearPath> OnStages(IEnumerable<Stage> stages, Func<Stage, List<VolumeGeometryObject>> geologyAt, List<Mesh> joints, out Dictionary<Stage, List<int>> stageIndices)
        {
            var traces = new List<LinearPath>();
            stageIndices = new Dictionary<Stage, List<int>>();
            foreach (Stage stage in stages)
            {
                var own = new List<int>();
                if (JointTraceHelper.GetExternalGeologyShell(geologyAt(stage), out Mesh shell, out _) && JointTraceHelper.GetJointTrace(joints, shell, out List<LinearPath> found))
                {
                    own.AddRange(Enumerable.Range(traces.Count, found.Count));
                    traces.AddRange(found);
                }
                stageIndices[stage] = own;
            }
            return traces;
        }
    }
}
