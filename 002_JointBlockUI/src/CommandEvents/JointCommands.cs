/*
 * Command handlers that run joint creation and editing from the CAD workspace. Each one sets the
 * active operation, opens a dialog view model through the application's DialogLauncher, and on an
 * accepted result wraps the change in an undoable action run by the project's UndoRedoManager,
 * showing a message box if DoAction fails. Joint surfaces are built from selected nodes and
 * selected faces; a face mesh is first added to the graph as construction geometry. Synthetic
 * joint sets start either from an existing node's points or from a polyline the user draws, then
 * open a dialog whose Closing and OnCleanup handlers finish the work.
 */
using RFC;

using System.Collections.Generic;
using System.Linq;
using System.Windows;

using CM2Util;
using devDept.Eyeshot.Entities;
using devDept.Graphics;
using devDept.Geometry;
using EntityOperators;
using JointBlock_Model;
using JointBlock_Model.Model;
using JointBlock_UI.ViewModel;

namespace JointBlock_UI.CommandEvents
{

    public class JointCommands : CommandList
    {
        /// <summary>
        /// These operation names are written to ActiveOperation while a command runs.
        /// </summary>
        public const string AddJointSurfaceOperationName = "Add Joint Surface";
        public const string EditJointSurfaceOperationName = "Edit Joint Surface";
        public const string ADD_SYNTHETIC_JOINT_SET_OP = "Add Synthetic Joint Set";
        public const string EDIT_SYNTHETIC_JOINT_SET_OP = "Edit Synthetic Joint Set";
        public const string DELETE_SELECTED_MEASURED_JOINTS_OP = "Delete Measured Joints";

        public JointCommands(Workspace ws) : base(ws) { }

        /// <summary>
        /// Launches the add joint surface window.
        /// </summary>
        public void LaunchAddJointSurfaceWindow(CAD3DProject proj, IJointActionProvider jointProvider, bool isProbabilistic)
        {
            jointProvider.ActiveOperation = AddJointSurfaceOperationName;
            Mesh sourceMesh = null;

            // find selected faces
            var selectedFaces = proj.GeomGraph.GeometryDisplayControl.SelectedFaces
                .Select(iview => { return RFC.Geometer.ConvertToMesh(iview.Entity); })
                .WhereInstanced();
            // convert to vertices and triangles, clean mesh
            if (selectedFaces != null && selectedFaces.Any())
            {
                // Merges the converted face meshes into one set of points and triangles, then
                // cleans it into a single source mesh.
                Misc.Concat(selectedFaces, out var tris, out var pts);
                sourceMesh = MeshUtility.CleanMesh(pts, tris);
            }

            // get valid parameters for UI
            var selectedNodes = proj.GeomGraph.GeometryDisplayControl.SelectedNodes
                .Where(iview =>
                    RFC.Geometer.ConvertToMesh(iview.Entity) != null
                    && iview.ViewIndependentNode != null
                    && !CAD3DGraph.GetIsExternalPiece(iview.ViewIndependentNode))
                .Select(iview => { return iview.ViewIndependentNode; });

            // if there are no appropriately selected nodes or imported mesh faces, don't allow them to access the UI
            if (!selectedNodes.Any() && sourceMesh is null)
            {
                // Neither selected nodes nor a face mesh exist, so the dialog is never opened and
                // the operation goes back to Idle.
                MessageBox.Show("You need to select at least one face to create a joint surface.");
                proj.ActiveOperation = "Idle";
                return;
            }

            // First() throws if the joint property library is empty. The as-cast gives null if the
            // first entry is not JointData. This property is only the starting property for the
            // new surface.
            var jointProp = jointProvider.JointPropertiesLibrary.First() as JointData;
            // The node gets a fresh GUID string as its identifier. It is created before the dialog
            // so the view model works on an existing node.
            var jtSrfGeomNode = new JointSurfaceGeometryNode(
                System.Guid.NewGuid().ToString()
                , "New Joint Surface"
                , null, proj.GeomGraph);
            // new joint surface created so we apply joint property
            jtSrfGeomNode.ApplyPropertyForAllStages(jointProp);

            // Launch the joint surface UI
            AddJointSurfaceUCVM addJointSurfaceUCVM = new AddJointSurfaceUCVM(proj, jointProvider, jtSrfGeomNode, isProbabilistic, false);
            (Application.Current as RFCApp).DialogLauncher.ShowDialog(addJointSurfaceUCVM);

            // On cancel nothing is added, but the cleanup below still runs.
            if (addJointSurfaceUCVM.DialogResult)
            {
                if (sourceMesh != null)
                {
                    // Add source mesh to the graph
                    AddPrimitiveGeomAction action = new AddPrimitiveGeomAction(
                        proj.GeomGraph, "Joint Surface Source Geometry",
                        null, sourceMesh, CAD3DGraph.CONSTRUCTION_ROLE,
                        null, null, true);
                    // The source geometry is added in its own undoable action before the surface
                    // action. Its node joins selectedNodes only if that action succeeds and
                    // produces a node.
                    if (proj.UndoRedoManager.DoAction(action))
                    {
                        if (action.NewNode != null)
                        {
                            // selectedNodes is a deferred query over the current selection, so it
                            // is re-evaluated each time it is enumerated. Concat yields the
                            // selected nodes followed by the new source node.
                            selectedNodes = selectedNodes.Concat(action.NewNode.GetEnumerable());
                        }
                    }
                }

                AddJointSurfaceAction addSurfaceAction = new AddJointSurfaceAction(
                    jointProvider,
                    selectedNodes,
                    addJointSurfaceUCVM.SelectedInterfaceProperty as JointData);
                // jtSrfGeomNode is not passed to this action. It receives the provider, the nodes
                // and the property chosen in the dialog.
                if (!proj.UndoRedoManager.DoAction(addSurfaceAction))
                {
                    MessageBox.Show("Error creating joint surface\n\n" + addSurfaceAction.Log);
                }

                jointProvider.SignalJointOverlayTableUpdate();
            }

            // These steps run on both dialog outcomes, so preview geometry is ended and the
            // selection cleared before returning to Idle.
            proj.GeomGraph.TemporaryGeom.EndPreview();
            proj.GeomGraph.GeometryDisplayControl.ClearSelection(addJointSurfaceUCVM);
            proj.ActiveOperation = "Idle";
        }


        /// <summary>
        /// Reuses the add dialog in edit mode on an existing node. If accepted, only the newly
        /// chosen property is recorded through EditJointSurfacePropertyAction. Unlike the add path,
        /// it resets the provider's ActiveOperation instead of the project's.
        /// </summary>
        public void LaunchEditJointSurfaceWindow(CAD3DProject proj, IJointActionProvider jointProvider, bool isProbabilistic, JointSurfaceGeometryNode jointSurfaceGeometryNode)
        {
            jointProvider.ActiveOperation = EditJointSurfaceOperationName;

            // Launch the joint surface UI
            AddJointSurfaceUCVM addJointSurfaceUCVM = new AddJointSurfaceUCVM(proj, jointProvider, jointSurfaceGeometryNode, isProbabilistic, true);
            (Application.Current as RFCApp).DialogLauncher.ShowDialog(addJointSurfaceUCVM);

            if (addJointSurfaceUCVM.DialogResult)
            {
                UndoableAction addSurfaceAction = new EditJointSurfacePropertyAction(
                    jointSurfaceGeometryNode,
                    addJointSurfaceUCVM.SelectedInterfaceProperty as JointData);
                if (!proj.UndoRedoManager.DoAction(addSurfaceAction))
                {
                    MessageBox.Show("Error\n\n" + addSurfaceAction.Log);
                }
            }

            proj.GeomGraph.GeometryDisplayControl.ClearSelection(addJointSurfaceUCVM);
            jointProvider.ActiveOperation = "Idle";
        }

        /// <summary>
        /// Launches the synthetic joint window.
        /// </summary>
        /// <param name="selectedProp">if selectedProp and Node are null , then add a joint; else, edit the joint</param>
        /// <param name="node"></param>
        public void LaunchSyntheticJointWindow(CAD3DProject proj, CADDocumentViewModel cadViewModel, IJointActionProvider jointProvider, bool isProbabilistic,
                                               IList<Point3D> points, PropertyData selectedProp = null, SyntheticJointsNode node = null)
        {
            // Edit mode needs both a property and a node. If either is null, the window opens in
            // add mode.
            bool isEdit = (selectedProp != null) && node != null;
            if (isEdit)
            {
                //when we edit a joint we need to show the joint trace without the mesh of the joint
                node.IsVisibleOverride = false;

                //The input points draw the trace of the joint and a ball at the joint start together, which
                //is confusing, so do not display them together. Deselect the node while editing the joint.
                node.IsSelected = false;
            }

            // In add mode the parameters argument and the node argument are both null. The result
            // is handled in the Closing and OnCleanup handlers below, not by reading DialogResult
            // after ShowDialog.
            var sjucm = new AddEditSyntheticJointUCVM(proj, cadViewModel, jointProvider, isProbabilistic, selectedProp, points, (node as SyntheticJointsBase)?.syntheticJointParameters, node);
            (Application.Current as RFCApp).DialogLauncher.ShowDialog(sjucm, false);

            // Launch the synthetic joint UI

            sjucm.Closing += (sender, args) =>
            {

                if (sjucm.DialogResult) // == true
                {
                    // The dialog's final locations overwrite the parameters' points before either
                    // action is built, so the action stores the points as they were edited.
                    sjucm.syntheticJointParameters.Points = sjucm.JointSetLocations;

                    if (!isEdit)
                    {
                        AddSyntheticJointAction addSJoint = new AddSyntheticJointAction(jointProvider,
                            sjucm.selectedProperty, sjucm.syntheticJointParameters);


                        if (!proj.UndoRedoManager.DoAction(addSJoint))
                        {
                            MessageBox.Show("Error adding synthetic joint.\n\n" + addSJoint.Log);
                        }
                    }
                    else
                    {
                        // The edit action receives the dialog's parameters as the new values and
                        // the node's current parameters as the values to restore on undo.
                        EditSyntheticJointAction editSjoint = new EditSyntheticJointAction(node, sjucm.selectedProperty, sjucm.syntheticJointParameters, node.syntheticJointParameters);
                        if (!proj.UndoRedoManager.DoAction(editSjoint))
                        {
                            MessageBox.Show("Error editing synthetic joint.\n\n" + editSjoint.Log);
                        }
                        //make joint visible after editing it
                        node.IsVisibleOverride = true;
                    }

                }
                // Idle operation regardless UI error or good edit
                proj.ActiveOperation = "Idle";
                return;
            };

            // If closed not by OK but via X or ESC key
            sjucm.OnCleanup += (sender, args) =>
            {
                // Restores the visibility that edit mode turned off at the start. In add mode node
                // is null, so only the operation is reset.
                proj.ActiveOperation = "Idle";
                if (node != null)
                {
                    node.IsVisibleOverride = true;
                }
                return;
            };
        }

        /// <summary>
        /// Adds a synthetic joint set.
        /// </summary>
        protected void AddEditSyntheticJoint(CAD3DProject proj, CADDocumentViewModel cadViewModel, IJointActionProvider jointProvider, bool isProbabilistic,
            string viewMode, SyntheticJointsNode syntheticJointsNode = null, IList<devDept.Geometry.Point3D> input_pts = null)
        {

            // Edit mode needs viewMode to be exactly "EditGeometry" and a non-null node. Any other
            // viewMode starts polyline drawing, even when a node is given.
            bool isEdit = viewMode == "EditGeometry" && syntheticJointsNode != null;
            jointProvider.ActiveOperation = isEdit ? EDIT_SYNTHETIC_JOINT_SET_OP : ADD_SYNTHETIC_JOINT_SET_OP;

            if (isEdit)
            {
                IList<Point3D> pts;
                pts = syntheticJointsNode.syntheticJointParameters.Points;

                // Editing reuses the node's stored points and property and skips polyline drawing.
                LaunchSyntheticJointWindow(proj, cadViewModel, jointProvider, isProbabilistic, pts, syntheticJointsNode.SyntheticJointData, syntheticJointsNode);
                return;
            }

            // Runs when polyline drawing ends. It opens the synthetic joint window only if drawing
            // was not cancelled and produced at least two points; otherwise the operation goes
            // back to Idle.
            DrawPolylineVM drawTopLineVM = new DrawPolylineVM((sender, args) =>
            {
                if ((sender as DrawPolylineVM).editorCanceled)
                {
                    proj.ActiveOperation = "Idle";
                    return;
                }

                IList<Point3D> tplineListPt = (sender as DrawPolylineVM).polylinePoints;
                // Example: a single clicked point gives Count 1, so the operation returns to Idle
                // without opening the window.
                if (tplineListPt == null || tplineListPt.Count < 2)
                {
                    proj.ActiveOperation = "Idle";
                    return;
                }
                LaunchSyntheticJointWindow(proj, cadViewModel, jointProvider, isProbabilistic, tplineListPt, null, null);
                return;
            });

            // Launch top plane drawing UI. We are launched in world CS.
            var polyCmdList = (Workspace.This as CAD3DWorkspace).PolylineCommandList;
            // The editor uses the active document's CAD view context. If the active view is not a
            // CADDocumentViewModel, the null-conditional passes null.
            var polyEditor = new PolylineEditor(Workspace.This, polyCmdList, (Workspace.This.ActiveDocumentView as CADDocumentViewModel)?.CADProjectViewContext.CADViewContext);
            // Starts drawing a round-spline polyline in the construction role. The callback above
            // receives the finished points.
            drawTopLineVM.StartDrawPolyline(proj, polyEditor, PolylineTypeEnum.RoundSpline, CAD3DGraph.CONSTRUCTION_ROLE, true, false);
        }
    }

}
