/*
 * Opens the wizards and windows that add or edit loads, support pressures and shotcrete on the 3D
 * geometry graph, plus a modal dialog for seismic loading. The three wizard launchers share one
 * pattern. When the user accepts, they build a primitive from the wizard parameters. They then
 * take its own faces in single- or multi-layer mode, or call SpatialSearch to imprint it onto
 * existing volumes and filter the faces it hits. The result goes into an undoable action run
 * through the project's UndoRedoManager. The selection launchers instead read the current display
 * selection into a JointBlockAddLoadToSelectedModel and build an add or edit action when that
 * window closes with OK. Every launcher first stores an operation name on the provider or the
 * project, and every closing handler ends the temporary preview before doing anything else.
 */
using System;
using System.CodeDom;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Dynamic;
using System.Linq;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Documents;
using devDept.Eyeshot.Entities;
using RFC;
using RFC.GenericViewModel;
using RFC.UserInterface;
using JointBlock_Model.Model;
using JointBlock_Model;
using JointBlock_UI.View;
using JointBlock_UI.ViewModel;
using devDept.Geometry;
using System.Windows.Forms.Integration;
using Eyeshot3DView;
using System.Runtime.InteropServices;

namespace JointBlock_UI.CommandEvents
{
    /// <summary>
    /// Command launcher for load-like boundary conditions. It has no fields of its own; all state
    /// lives in the project, the providers and the windows it creates.
    /// </summary>
    public class LoadCommands : CADLoadCommands
    {
        /// <summary>
        /// Operation names written to ActiveOperation while the matching window is open. Each
        /// closing handler replaces them with "Idle".
        /// </summary>
        public const string AddShotcreteWizard = "Add Shotcrete";
        public const string EditShotcreteWizard = "Edit Shotcrete";
        public const string AddLoadWizard = "Add Load";
        public const string EditLoadWizard = "Edit Load";
        public const string AddSupportPressureWizard = "Add Support Pressure";
        public const string EditSupportPressureWizard = "Edit Support Pressure";
        public const string AddLoadToSelected = "Add Load to Selected";
        public const string EditLoadToSelected = "Edit Load to Selected";
        public const string AddSupportPressureToSelected = "Add Support Pressure to Selected";
        public const string EditSupportPressureToSelected = "Edit Support Pressure to Selected";
        public const string AddShotcreteToSelected = "Add Shotcrete to Selected";
        public const string EditShotcreteToSelected = "Edit Shotcrete to Selected";
        public const string DefineSeismicLoading = "Define Seismic Loading";

        /// <summary>
        /// The workspace is passed to CADLoadCommands, whose GetSelectedEntities is used by the
        /// selection launchers below.
        /// </summary>
        public LoadCommands(Workspace ws) : base(ws)
        {

        }

        /// <summary>
        /// Handler attached to the shotcrete wizard's and shotcrete view models' propertiesAction.
        /// It opens the shotcrete property definition through PropertyCommands. On acceptance it
        /// reports every ShotcreteData entry in the project library and the property chosen in the
        /// dialog, and returns true. On cancel it reports an empty list and a null selection, and
        /// returns false. The provider is cast with "as", so a provider that is not an
        /// IShotcreteActionProvider arrives as null.
        /// </summary>
        protected bool helperEditShotcretePropertiesAction(CAD3DProject proj, IGraphActionProvider shotcreteProvider, PropertyData selectedProp,
            out List<PropertyData> newProperties, out PropertyData newSelectedProp)
        {
            // Assigned up front so the out parameter has a value on both return paths.
            newSelectedProp = null;
            // The args object carries the dialog's final choice back out through
            // SelectedPropertyData.
            PropertyDataCommandArgs args = new PropertyDataCommandArgs(proj, selectedProp);
            if (PropertyCommands.DefineShotcreteProperties(proj, shotcreteProvider as IShotcreteActionProvider, WorkspaceContext, args, selectedProp))
            {
                // The library is read again after the dialog so that properties added or removed
                // there show up in the returned list.
                newProperties = proj.PropertyLibrary.Where(x => x is ShotcreteData).ToList();
                newSelectedProp = args.SelectedPropertyData;
                return true;
            }
            else
            {
                // On cancel the caller gets an empty list rather than null.
                newProperties = new List<PropertyData>();
                return false;
            }
        }

        /// <summary>
        /// Edit mode is chosen purely by a non-null loadOperationNode. In that mode loadConditions
        /// is dereferenced for its name, so callers editing must pass both. In add mode a fresh
        /// uniquely named "Load" conditions object with Own attachment is built instead. The wizard
        /// edits the presave object, and the existing conditions are left alone until the undoable
        /// action runs.
        /// </summary>
        public void LaunchAddLoadsWizard(CAD3DProject proj, CADDocumentViewModel viewModel, ILoadActionProvider loadProvider, bool isStaged,
            LoadOperationNode loadOperationNode = null, JointBlockLoadConditionsBase loadConditions = null)
        {
            // Determine if we should edit or add
            bool edit = (loadOperationNode != null);

            // Grab operation name
            string operationName = edit ? loadConditions.Name : proj.GeomGraph.NodeNames.AddOrMakeUniqueName(System.Guid.NewGuid().ToString(), "Load");

            // Set up load presavas
            JointBlockLoadConditions loadPresavas = edit ? new JointBlockLoadConditions(loadConditions, proj) : new
                JointBlockLoadConditions(proj, "Load", LoadConditions.LoadAttachmentType.Own);

            // Set up wizard parameters
            BCApplicationWizardParameters parameters = edit ? loadOperationNode.bc_application_parameters : null;
            // In add mode both the parameters and the duration are null and are handed to the
            // wizard as such. In edit mode they come from the existing operation node.
            BoundaryApplicationDuration duration = edit ? loadOperationNode.Duration : null;

            // Create add wizard
            LoadWizard load_wizard = new LoadWizard(Application.Current.MainWindow, WorkspaceContext, viewModel, loadProvider, parameters, loadPresavas, isStaged, duration, operationName);

            // Set operation status
            loadProvider.ActiveOperation = edit ? EditLoadWizard : AddLoadWizard;

            // Show 
            load_wizard.Show();

            // On closing wizard
            load_wizard.Closing += (closingSender, closingArgs) =>
            {
                // Runs on every close, accepted or not, so preview geometry never outlives the
                // wizard.
                proj.GeomGraph.TemporaryGeom.EndPreview();
                // A wizard closed without confirming skips straight to resetting ActiveOperation.
                if (load_wizard.ModelessResult)
                {
                    // Undoable action
                    UndoableAction action = null;

                    // Create primitive geometry node to project
                    GeometryNode primitive_action = BCApplicationWizard.CreatePrimitiveForWizard(proj, load_wizard.params_, true);

                    // Returned TackedOnBox has no entities (empty geom node)
                    if (primitive_action == null)
                    {
                        // Cancelling the close keeps the wizard open, and RestartFlow sends the
                        // user back to its start. Because of the return, ActiveOperation is not
                        // reset to Idle while the wizard stays up.
                        MessageBox.Show("Shape is not valid.");
                        closingArgs.Cancel = true;
                        load_wizard.RestartFlow();
                        return;
                    }

                    //Set parameters
                    BCApplicationWizardParameters _params = new BCApplicationWizardParameters(load_wizard.params_);

                    //Initialize 
                    var selectedNodes = new HashSet<GeometryNode>(new CAD3DNodeEqualityComparer());
                    // In the search branch all four of these are replaced by SpatialSearch's out
                    // values, including the node set, which is created there without the CAD3D
                    // comparer. The initial collections only serve the deposition branch.
                    var selectedFaces = new List<EntityPiece>();
                    List<GeometryNode> imprinted_nodes = new List<GeometryNode>();
                    GeometryNode imprinted_operand = null;

                    //for deposition
                    if (_params.bc_application_mode == BCGeometryProjectionMode.SINGLELAYER || _params.bc_application_mode == BCGeometryProjectionMode.MULTILAYER)
                    {
                        // Deposition modes treat the primitive itself as the loaded body. Every
                        // one of its faces is selected, and no imprinting or search takes place.
                        selectedNodes.Add(primitive_action);
                        selectedFaces.AddRange(primitive_action.Sub.GetFaceEntityPieces());

                        // The deposited primitive carries the load but is kept out of the
                        // visibility tree.
                        primitive_action.hide_from_visibility_tree = true;
                    }
                    else
                    {
                        //searching
                        SpatialSearch(viewModel, primitive_action, proj, load_wizard, out selectedNodes, out selectedFaces, out imprinted_operand, out imprinted_nodes);

                    }

                    // Zero faces means either a faceless primitive or a search that matched
                    // nothing. In the latter case SpatialSearch has already removed the primitive
                    // from the graph, so restarting the flow leaves no stray geometry behind.
                    if (selectedFaces.Count < 1)
                    {
                        MessageBox.Show("No underlying geometry was found.");

                        //Stop
                        closingArgs.Cancel = true;
                        load_wizard.RestartFlow();
                        return;
                    }

                    //action
                    action = new AddLoadAction(proj, proj.GeomGraph, selectedNodes, selectedFaces, null, null,
                        (LoadConditions)load_wizard.load_prop,
                        load_wizard.duration, imprinted_operand, imprinted_nodes, _params, loadOperationNode);

                    // DoAction reports success as a bool. Only on success is the selection
                    // cleared, with the wizard as the sender. On failure the action's log is shown
                    // and the wizard still closes.
                    if (proj.UndoRedoManager.DoAction(action))
                    {
                        proj.GeomGraph.GeometryDisplayControl.ClearSelection(load_wizard);
                    }
                    else
                    {
                        // Failure does not cancel the close, so the user has to reopen the wizard
                        // to try again.
                        MessageBox.Show("Error applying load" + "\n\n" + action.Log);
                    }
                }

                //Clear Active Operation
                proj.ActiveOperation = "Idle";
            };

        }

        /// <summary>
        /// Same flow as LaunchAddLoadsWizard, with support-pressure conditions. It differs in three
        /// ways: the operation name goes on the project, not the provider; the action is built from
        /// loadProvider rather than the project; and selection is cleared with the closing sender.
        /// Passing supportPressureOperationNode selects edit mode and requires
        /// supportPressureConditions to be non-null.
        /// </summary>
        public void LaunchAddSupportPressureWindow(CAD3DProject proj, CADDocumentViewModel viewModel,
            ILoadActionProvider loadProvider, bool isStaged, SupportPressureOperationNode supportPressureOperationNode = null,
            SupportPressureConditions supportPressureConditions = null)
        {
            // Determine if we should edit or add
            bool edit = (supportPressureOperationNode != null);

            // Grab operation name
            string operationName = edit ?
                supportPressureConditions.Name :
                proj.GeomGraph.NodeNames.AddOrMakeUniqueName(System.Guid.NewGuid().ToString(), "Support Pressure");

            // Set up presave property for Wizard
            SupportPressureConditions loadPresavas = edit ? 
                new SupportPressureConditions(supportPressureConditions, proj) : 
                new SupportPressureConditions(proj);

            // Set up wizard parameters
            BCApplicationWizardParameters parameters = edit ? supportPressureOperationNode.bc_application_parameters : null;
            // Null in add mode; in edit mode the node's existing installation and removal stages
            // are reused.
            BoundaryApplicationDuration duration = edit ? supportPressureOperationNode.Duration : null;

            // Create add wizard
            LoadWizard wizard = new LoadWizard(Application.Current.MainWindow, WorkspaceContext, viewModel, loadProvider, parameters, loadPresavas, isStaged, duration, operationName);

            //Set the operation parameters
            proj.ActiveOperation = edit ? EditSupportPressureWizard : AddSupportPressureWizard;

            //Show the dialog window
            wizard.Show();

            //When the window is closed
            wizard.Closing += (closingSender, closingArgs) =>
            {
                // Preview is ended before the result is examined, exactly as in the load wizard.
                proj.GeomGraph.TemporaryGeom.EndPreview();
                // Only a confirmed wizard builds geometry; otherwise the handler just resets
                // ActiveOperation.
                if (wizard.ModelessResult)
                {
                    // Undoable action
                    UndoableAction action = null;

                    // Create primitive geometry node to project
                    GeometryNode primitive_action = BCApplicationWizard.CreatePrimitiveForWizard(proj, wizard.params_, true);

                    // Returned TackedOnBox has no entities (empty geom node)
                    if (primitive_action == null)
                    {
                        // Cancelling the close plus RestartFlow keeps the user in the wizard. The
                        // early return leaves the operation name in place.
                        MessageBox.Show("Shape is not valid.");
                        closingArgs.Cancel = true;
                        wizard.RestartFlow();
                        return;
                    }

                    //Set Compatible Parameters
                    BCApplicationWizardParameters _params = new BCApplicationWizardParameters(wizard.params_);

                    //Initialize 
                    var selectedNodes = new HashSet<GeometryNode>(new CAD3DNodeEqualityComparer());
                    // These defaults only survive in the deposition branch; SpatialSearch
                    // overwrites them otherwise.
                    var selectedFaces = new List<EntityPiece>();
                    List<GeometryNode> imprinted_nodes = new List<GeometryNode>();
                    GeometryNode imprinted_operand = null;

                    //for deposition
                    if (_params.bc_application_mode == BCGeometryProjectionMode.SINGLELAYER || _params.bc_application_mode == BCGeometryProjectionMode.MULTILAYER)
                    {
                        // Single- and multi-layer modes apply the pressure to all faces of the
                        // primitive itself.
                        selectedNodes.Add(primitive_action);
                        selectedFaces.AddRange(primitive_action.Sub.GetFaceEntityPieces());

                        primitive_action.hide_from_visibility_tree = true;
                    }
                    else
                    {
                        //searching
                        SpatialSearch(viewModel, primitive_action, proj, wizard, out selectedNodes, out selectedFaces, out imprinted_operand, out imprinted_nodes);

                    }

                    // Same empty-result rule as for loads: the wizard stays open and restarts.
                    if (selectedFaces.Count < 1)
                    {
                        MessageBox.Show("No underlying geometry was found.");

                        //Stop
                        closingArgs.Cancel = true;
                        wizard.RestartFlow();
                        return;
                    }

                    //action
                    action = new AddSupportPressureAction(loadProvider, selectedNodes, selectedFaces, null, null, wizard.load_prop as SupportPressureConditions,
                        wizard.duration, imprinted_operand, imprinted_nodes, _params, supportPressureOperationNode);

                    // On failure the log is shown and the close goes ahead; on success the
                    // selection is cleared.
                    if (proj.UndoRedoManager.DoAction(action))
                    {
                        // Here the closing sender, which is the wizard window, is passed as the
                        // selection-change source.
                        proj.GeomGraph.GeometryDisplayControl.ClearSelection(closingSender);
                    }
                    else
                    {
                        MessageBox.Show("Error applying support pressure" + "\n\n" + action.Log);
                    }
                }

                //Clear Active Operation
                proj.ActiveOperation = "Idle";
            };

        }

        /// <summary>
        /// Shotcrete variant of the wizard flow. Edit mode is chosen by a non-null geometry node,
        /// whose parent operation must then be a ShotcreteOperationNode because its Duration is
        /// read. A new unique "Shotcrete" name is generated even in edit mode. Unlike the other two
        /// wizards, this one also hooks the property-editing helper, so the user can define
        /// shotcrete properties from inside it.
        /// </summary>
        public void LaunchAddEditShotcreteWindow(CADDocumentViewModel viewModel, IShotcreteActionProvider shotcreteProvider, bool isStaged, ShotcreteGeometryNode shotcreteGeometryNode = null)
        {
            // Determine if we should edit or add
            bool edit = (shotcreteGeometryNode != null);

            // Grab project
            CAD3DProject proj = viewModel.CADProj;

            // Grab operation name
            string operationName = shotcreteProvider.AddOrMakeUniqueName(System.Guid.NewGuid().ToString(), "Shotcrete");

            // Grab operation node if present
            ShotcreteOperationNode shotcrete_operation_node = shotcreteGeometryNode?.ParentOperation as ShotcreteOperationNode;
            // Edit mode starts from the conditions stored on the existing node; add mode starts
            // from fresh project defaults.
            ShotcreteConditions shotcrete_conditions = edit ? 
                shotcreteGeometryNode.GetShotcreteConditions() : 
                new ShotcreteConditions(proj);

            // Wizard parameters
            BoundaryApplicationDuration duration = edit ? shotcrete_operation_node.Duration : null;

            // Create wizard
            LoadWizard wizard = new LoadWizard(System.Windows.Application.Current.MainWindow, WorkspaceContext, viewModel,
                shotcreteProvider, shotcrete_operation_node?.bc_application_parameters, shotcrete_conditions, isStaged, duration, operationName);

            //special operations not done in the base wizard
            wizard.propertiesAction += this.helperEditShotcretePropertiesAction;

            //Set the operation parameters
            proj.ActiveOperation = edit ? EditShotcreteWizard : AddShotcreteWizard;

            //Show the dialog window
            wizard.Show();

            //When the window is closed
            wizard.Closing += (closingSender, closingArgs) =>
            {
                // Preview cleanup happens first, regardless of the wizard's result.
                proj.GeomGraph.TemporaryGeom.EndPreview();
                // Cancelled wizards only reset ActiveOperation.
                if (wizard.ModelessResult)
                {
                    // Undoable action
                    UndoableAction action = null;

                    // Create primitive geometry node to project
                    GeometryNode primitive_action = BCApplicationWizard.CreatePrimitiveForWizard(proj, wizard.params_, true);

                    // Returned TackedOnBox has no entities (empty geom node)
                    if (primitive_action == null)
                    {
                        // An invalid shape keeps the wizard open at its first step, and the return
                        // leaves ActiveOperation unchanged.
                        MessageBox.Show("Shape is not valid.");
                        closingArgs.Cancel = true;
                        wizard.RestartFlow();
                        return;
                    }

                    //Set parameters
                    BCApplicationWizardParameters _params = new BCApplicationWizardParameters(wizard.params_);

                    //Initialize 
                    var selectedNodes = new HashSet<GeometryNode>(new CAD3DNodeEqualityComparer());
                    // Only meaningful for the deposition branch; SpatialSearch supplies its own
                    // collections.
                    var selectedFaces = new List<EntityPiece>();
                    List<GeometryNode> imprinted_nodes = new List<GeometryNode>();
                    GeometryNode imprinted_operand = null;

                    //for deposition
                    if (_params.bc_application_mode == BCGeometryProjectionMode.SINGLELAYER || _params.bc_application_mode == BCGeometryProjectionMode.MULTILAYER)
                    {
                        // In deposition mode the primitive is the shotcrete body itself, so all of
                        // its faces are targeted.
                        selectedNodes.Add(primitive_action);
                        selectedFaces.AddRange(primitive_action.Sub.GetFaceEntityPieces());

                        primitive_action.hide_from_visibility_tree = true;

                        //Remove load points if needed
                        wizard.load_prop.UniformLoad?.Points?.Clear();
                        // SpatialSearch is where picked load points are projected and assigned.
                        // Since this branch skips it, any points held by the three load
                        // sub-objects are dropped, and the null-conditionals skip sub-objects that
                        // do not exist.
                        wizard.load_prop.NonUniformLoad?.Points?.Clear();
                        wizard.load_prop.ElevationLoad?.Points?.Clear();
                    }
                    else
                    {
                        //searching
                        SpatialSearch(viewModel, primitive_action, proj, wizard, out selectedNodes, out selectedFaces, out imprinted_operand, out imprinted_nodes);

                    }
                    // No target faces means the wizard is kept open and restarted, the same as for
                    // loads.
                    if (selectedFaces.Count < 1)
                    {
                        MessageBox.Show("No underlying geometry was found.");

                        //Stop
                        closingArgs.Cancel = true;
                        wizard.RestartFlow();
                        return;
                    }

                    //action
                    ShotcreteConditions selectedConditions = wizard.load_prop as ShotcreteConditions;
                    // The property chosen in the wizard is written onto the conditions before the
                    // action is built. With no selection the ID becomes null. load_prop is cast
                    // with "as" and dereferenced, so it must hold ShotcreteConditions.
                    selectedConditions.ShotcretePropertyID = wizard.selectedProperty?.ID;
                    action = new AddShotcreteAction(proj, shotcreteProvider, selectedNodes, selectedFaces, null, null, selectedConditions,
                        wizard.duration, imprinted_operand, imprinted_nodes, _params, shotcrete_operation_node);

                    // Success clears the selection; failure shows the action log but still lets
                    // the window close.
                    if (proj.UndoRedoManager.DoAction(action))
                    {
                        proj.GeomGraph.GeometryDisplayControl.ClearSelection(closingSender);
                    }
                    else
                    {
                        MessageBox.Show("Error applying shotcrete" + "\n\n" + action.Log);
                    }
                }

                //Clear Active Operation
                proj.ActiveOperation = "Idle";
            };

        }
        /// <summary>
        /// Finds the faces of existing volumes that the wizard's primitive should apply to, and
        /// projects picked load points onto them. It imprints the primitive onto each external
        /// volume leaf and collects the imprinted faces with component 0. It keeps faces that no
        /// other collected face blocks along search_direction, then adds faces that pass an
        /// orthogonality and overhang bounding-box test. If nothing remains, the primitive is
        /// removed from the graph. For uniform, non-uniform and elevation loads it also rewrites
        /// the wizard's load points onto the chosen faces, so load_wizard.load_prop is modified as
        /// a side effect.
        /// </summary>
        public static void SpatialSearch(CADDocumentViewModel viewModel, GeometryNode primitive_action, CAD3DProject proj, LoadWizard load_wizard,
            out HashSet<GeometryNode> selectedNodes, out List<EntityPiece> selectedFaces, out GeometryNode imprinted_operand,
            out List<GeometryNode> imprinted_nodes)
        {
            //Check inputs
            selectedNodes = new HashSet<GeometryNode>();
            // Every out parameter gets an empty value before any check, so callers can test
            // selectedFaces.Count even after an early return.
            selectedFaces = new List<EntityPiece>();
            imprinted_operand = null;
            imprinted_nodes = new List<GeometryNode>();
            GeometryNode primitive = primitive_action;
            CAD3DProject project = proj;
            // A null primitive returns the empty results, which callers treat as "no geometry
            // found".
            if (primitive == null) return;

            //Save variables
            PrimitiveGeomNode _primitive_action = primitive as PrimitiveGeomNode;
            // The parameters are read straight from the wizard, not from the copy the callers
            // make.
            BCApplicationWizardParameters _params = load_wizard.params_;
            // spill changes how strictly the occlusion filter below treats hits on another face's
            // boundary.
            bool spill = _params.spill;

            //Get all external leaves nodes
            HashSet<GeometryNode> allLeaves = new HashSet<GeometryNode>(project.GeomGraph.getExternalVolumeLeaves());

            //Filter for the picked geometry node
            if (_params.bc_application_mode == BCGeometryProjectionMode.REGULAR_EXPRESSION)
            {
                //Get just the node underlying geometry
                List<GeometryNode> underlyingNode = allLeaves.Where(i => i.UID == load_wizard.picked_geometry_node.UID).ToList();
                // A missing UID leaves the full leaf set in place, so the search falls back to all
                // leaves. If several leaves share the UID, only the first is kept.
                // picked_geometry_node must be set in this mode.
                if (underlyingNode.Count > 0)
                {
                    allLeaves.Clear();
                    // The leaf set is reduced to the single picked node.
                    allLeaves.Add(underlyingNode.First());
                }
            }

            // Get intersections
            List<Mesh> meshes_to_difference = new List<Mesh>();
            // The primitive's clean entity is regenerated once before the loop that imprints it
            // onto each leaf.
            _primitive_action.CleanEntity.Regen(0);
            // Set before the loop, so the primitive is reported as the operand even when nothing
            // is imprinted.
            imprinted_operand = _primitive_action; // we need this to figure out the phyical properties
            // Each external volume leaf is a candidate target; construction-role leaves are
            // skipped below.
            foreach (var item in allLeaves)
            {
                // For a surface-imprint leaf the imprint is done on its first parent instead. That
                // parent is taken with "as", so it may be null if it is not a GeometryNode.
                GeometryNode geom_node = item;

                //check whether the node we must perform the difference from has child of type SurfaceImprintGeometryNode
                if (item is SurfaceImprintGeometryNode) geom_node = item.Parents[0] as GeometryNode;

                // The leaf itself, not the possibly substituted parent, is regenerated, and this
                // happens before the construction-role check.
                item.CleanEntity.Regen(0);
                // Skip construction elements
                if (item.Role == CAD3DGraph.CONSTRUCTION_ROLE) continue;

                //for BCFaceApplication an excavation does not have any shotcrete at all
                //Excludes the shotcrete applied to an excavation
                if (_params.bc_application_mode == BCGeometryProjectionMode.REGULAR &&
                    item.AppliedProperties[project.Stages.First()] == project.ExcavatedMaterialOb())
                    continue;

                //we are using a simple ImprintSurfaceMethod
                List<int> indices = null;
                // DoImprint returns a tuple whose first item is the imprinted node and fills
                // indices by reference. Only the first item is used here. indices starts null and
                // is dereferenced below, so it is read only after a non-null first item.
                Tuple<GeometryNode, GeometryNode, Mesh> results = AuxiliaryImprinter.DoImprint(project.GeomGraph, _primitive_action, geom_node, ref indices);
                // A null imprinted node means this leaf does not meet the primitive, and it
                // contributes nothing.
                if (results.Item1 == null) continue;

                //Add to list
                imprinted_nodes.Add(geom_node);

                meshes_to_difference.Add(results.Item1.Entity as Mesh);

                //Get new faceID and get the face it belongs to add to selectedFaces
                GeometryNode imprinted_node = results.Item1;
                // Face pieces of the imprinted node, read by the same index as its
                // FaceToComponentMap below.
                List<EntityPiece> subResultFaces = imprinted_node.Sub.GetFaceEntityPieces();

                //we need this to know which were the old triangles and which are the new ones
                int n = (_primitive_action.Entity as Mesh).Triangles.Count();

                // Shifts each returned index past the primitive's own triangles. For example, with
                // a 12-triangle primitive, index 3 becomes 15.
                for (int i = 0; i < indices.Count; i++)
                    indices[i] += n;

                devDept.Eyeshot.ViewportLayout view = (viewModel.EyeshotContainer.EyeshotHost.Child as EyeshotUserControl).ViewportLayout;

                // The leaf, its imprinted node and the primitive join the node set. Adding the
                // same primitive object on every hit does not grow the set.
                selectedNodes.Add(item);
                selectedNodes.Add(imprinted_node);
                selectedNodes.Add(_primitive_action);

                // The loop reads keys 0 to Count-1, so the map must have consecutive face indices
                // aligned with subResultFaces.
                Dictionary<int, int> component_map = imprinted_node.Sub.FaceToComponentMap;
                for (int i = 0; i < component_map.Count; i++)
                {
                    // Only faces whose component is 0 are taken as target faces.
                    if (component_map[i] == 0)
                    {
                        EntityPiece p = subResultFaces[i];
                        // Face pieces without an entity are skipped and never selected.
                        if (p.Entity != null)
                            selectedFaces.Add(p);
                    }
                }
            }

            // Receives the faces kept by the occlusion pass and then any extra faces from the
            // overhang pass.
            List<EntityPiece> filteredFaces = new List<EntityPiece>();

            //filter using search_direction
            HashSet<EntityPiece> UnselectedFaces = new HashSet<EntityPiece>();
            Geometer gm = new Geometer();
            List<Tuple<Plane, List<ICurve>, Region>> geoms = new List<Tuple<Plane, List<ICurve>, Region>>();
            Plane normalized_plane = null;
            List<ICurve> curves = null;
            Region region = null;
            //Get the geometry of all the selected faces
            for (int i = 0; i < selectedFaces.Count; i++)
            {
                // The three ref variables are reused for every face. Each tuple stores what the
                // call left in them, so geoms[k] describes selectedFaces[k].
                Geometer.getFaceGeometry(selectedFaces[i], ref normalized_plane, ref curves, ref region);
                geoms.Add(new Tuple<Plane, List<ICurve>, Region>(normalized_plane, curves, region));
            }
            //for each selected Faces we are going to perform a LinePlaneIntersection for search_direction
            for (int i = 0; i < selectedFaces.Count; i++)
            {
                // isEmpty turns true as soon as one triangle centre of face i, cast along
                // search_direction, lands on another selected face j. Faces that end with isEmpty
                // still false are the ones kept, via UnselectedFaces.
                bool isEmpty = false;
                for (int j = 0; j < selectedFaces.Count; j++)
                {
                    //Skip own selected Face
                    if (i == j)
                        continue;

                    //take the faces triangles
                    //Triangles in local space

                    Tuple<List<IndexTriangle>, IList<Point3D>> unfilteredSelectedFace = selectedFaces[i].GetUnfilteredFace();

                    // Face j's plane, which every triangle of face i is tested against.
                    Plane currentPlane = geoms[j].Item1;

                    foreach (var tri in unfilteredSelectedFace.Item1)
                    {
                        //the center of the triangle in local space
                        var pt = (unfilteredSelectedFace.Item2[tri.V1] + unfilteredSelectedFace.Item2[tri.V2] + unfilteredSelectedFace.Item2[tri.V3]) / 3;

                        // The whole search uses a single direction from the wizard for every face.
                        var direction = _params.search_direction;
                        //test intersection between the center of the traingle and the rectangle's plane for the direction of the primitive
                        if (Utility.LinePlaneIntersection(pt, pt + direction, currentPlane.Equation, out Point3D intersectionPt))
                        {
                            // Vector from the triangle centre to the hit point. For example, with
                            // direction (0,0,1), centre (0,0,0) and plane z=2, it is (0,0,2) and
                            // its dot with the direction is 2.
                            Vector3D result = new Vector3D(pt, intersectionPt);
                            // A dot product of 0 or less means the plane lies behind or through
                            // the centre, and such hits are ignored below. A plane at z=-2 gives
                            // -2.
                            double dot = Vector3D.Dot(direction, result);
                            //for multilayer we want to identify triangles whose intersection point occurs from the center of the top surface (scrolling down)
                            if (!spill)
                            {
                                //restrict selection based on whether point of intersection is within the 
                                if (dot <= 0) continue;
                                //test point
                                if (!geoms[j].Item3.IsPointInside(intersectionPt) && !BCApplicationWizard.is_on_side(geoms[j].Item2, intersectionPt)) continue;
                                // Without spill, a hit counts if it lies inside face j's region or
                                // on one of its boundary curves.
                                isEmpty = true;
                                break;
                            }
                            //for spilling we want to make sure that direction above the plane has no intersections with other planes
                            else
                            {
                                //restrict selection based on whether point of intersection is within the 
                                if (dot <= 0) continue;

                                //test point
                                if (!geoms[j].Item3.IsPointInside(intersectionPt)) continue;

                                // With spill, only a hit strictly inside face j's region counts,
                                // so touching a boundary does not mark face i.
                                isEmpty = true;
                                break;
                            }
                        }
                    }
                    //if an intersection is found with one point of the triangle stop
                    if (isEmpty) break;
                }

                //if the whole loop finishes without an intersection point, we mark the original selected face for deletion
                if (!isEmpty)
                    UnselectedFaces.Add(selectedFaces[i]);
            }

            //keep the faces without an intersection
            filteredFaces = UnselectedFaces.ToList();

            //Now check overhangs with search_direction
            List<Point3D> searchPoints = new List<Point3D>();
            // Every vertex of every kept face goes into the point list that defines the overhang
            // bounding box.
            foreach (var item in filteredFaces)
            {
                Tuple<List<IndexTriangle>, IList<Point3D>> unfilteredSelectedFace = item.GetUnfilteredFace();
                foreach (var tri in unfilteredSelectedFace.Item1)
                {
                    searchPoints.Add(unfilteredSelectedFace.Item2[tri.V1]);
                    searchPoints.Add(unfilteredSelectedFace.Item2[tri.V2]);
                    searchPoints.Add(unfilteredSelectedFace.Item2[tri.V3]);
                }
            }
            // The box is computed even when no face was kept, in which case the point list is
            // empty.
            Point3D overHangMin = new Point3D();
            Point3D overHangMax = new Point3D();
            // Axis-aligned bounds of the kept faces' vertices, used to admit extra faces in the
            // pass below.
            Utility.BoundingBox(searchPoints, out overHangMin, out overHangMax);
            // The same search direction serves as the reference for the orthogonality test.
            Vector3D overHang = _params.search_direction;

            //Select all faces outside of the adjusted bounding box
            foreach (var item in selectedFaces)
            {
                Tuple<List<IndexTriangle>, IList<Point3D>> unfilteredSelectedFace = item.GetUnfilteredFace();
                // A face starts accepted. It stays accepted only if every triangle passes both
                // tests, and a face with no triangles is accepted. Faces already kept can be
                // appended again, so filteredFaces may list one face twice.
                bool mustAdd = true;
                foreach (var tri in unfilteredSelectedFace.Item1)
                {
                    //the center of the triangle in local space
                    var v1 = unfilteredSelectedFace.Item2[tri.V1];
                    var v2 = unfilteredSelectedFace.Item2[tri.V2];
                    var v3 = unfilteredSelectedFace.Item2[tri.V3];

                    // Unit normal from the triangle's winding: cross of edges v1→v2 and v1→v3,
                    // then normalized.
                    Vector3D localNormal = Vector3D.Cross(v2 - v1, v3 - v1);
                    localNormal.Normalize();

                    double dot = Vector3D.Dot(localNormal, overHang);
                    // A triangle failing AreOrthogonal against the search direction, with a
                    // 7.5-degree tolerance converted to radians, rejects the whole face. Any later
                    // triangle then hits the break.
                    if (!Vector3D.AreOrthogonal(overHang, localNormal, 7.5.ToRadians()))
                    {
                        mustAdd = false;
                        continue;
                    }

                    Point3D pt = (unfilteredSelectedFace.Item2[tri.V1] + unfilteredSelectedFace.Item2[tri.V2] + unfilteredSelectedFace.Item2[tri.V3]) / 3;
                    // The triangle centre must also fall inside the kept faces' bounding box; the
                    // first centre outside it ends the check.
                    mustAdd = mustAdd && Utility.IsPointInside(pt, overHangMin, overHangMax);

                    //remove immediately
                    if (!mustAdd)
                        break;
                }
                //if all are outside the bb add
                if (mustAdd) filteredFaces.Add(item);
            }
            // The out list now holds the filtered faces instead of the raw imprint results.
            selectedFaces = filteredFaces;

            // Cleanup if empty
            if (selectedFaces.Count < 1)
            {
                // With nothing left, the primitive's subtree is taken out of the graph before
                // returning. Callers then see zero faces and restart their wizard.
                project.GeomGraph.removeSubTreeFromGraph(_primitive_action);
                return;
            }

            //special for load wizard (spatial search for the load points of the load wizard)
            if (load_wizard.load_prop.LoadTypeIndex == LoadConditions.LoadType.MAGNITUDE_VS_POSITION ||
                    load_wizard.load_prop.LoadTypeIndex == LoadConditions.LoadType.ELEVATION ||
                    load_wizard.load_prop.LoadTypeIndex == LoadConditions.LoadType.UNIFORM)
            {
                // The face-geometry list is reused for the projection targets; it is cleared again
                // before refilling.
                geoms.Clear();
                List<LoadPoint> loadPoints = new List<LoadPoint>();

                // One LoadPoint is built per point picked in the wizard, keeping its order as
                // Index and taking CommonValue as its starting magnitude.
                List<BCPoint> picked_points = load_wizard.load_points;
                for (int i = 0; i < picked_points.Count; i++)
                {
                    // Every picked point starts marked as a boundary point.
                    LoadPoint lp = new LoadPoint
                    {
                        Index = i,
                        IsBoundary = true,
                        Magnitude = picked_points[i].CommonValue,
                        Point = new Point3D()
                    };
                    // Coordinates are copied into a new Point3D, so the LoadPoint does not share
                    // the BCPoint's point object.
                    lp.Point.X = picked_points[i].point.X;
                    lp.Point.Y = picked_points[i].point.Y;
                    lp.Point.Z = picked_points[i].point.Z;
                    loadPoints.Add(lp);


                }
                // Working collection of load points before projection.
                ObservableCollection<LoadPoint> projectedCollection = new ObservableCollection<LoadPoint>(loadPoints);

                List<LoadPoint> filteredLoadPoints = new List<LoadPoint>();
                geoms.Clear();
                for (int i = 0; i < selectedFaces.Count; i++)
                {
                    Geometer.getFaceGeometry(selectedFaces[i], ref normalized_plane, ref curves, ref region);
                    geoms.Add(new Tuple<Plane, List<ICurve>, Region>(normalized_plane, curves, region));
                }
                List<Vector3D> normals = new List<Vector3D>();

                // Each point is projected along conter_serach_direction onto the first selected
                // face that accepts it. Points that no face accepts are dropped.
                for (int i = 0; i < projectedCollection.Count; i++)
                {
                    LoadPoint item = projectedCollection[i];
                    // Called before X, Y and Z are overwritten with the projected position.
                    item.SaveUnprojected();
                    // Loop through selected faces
                    for (int j = 0; j < selectedFaces.Count; j++)
                    {
                        // Face geometry for j comes from the list rebuilt just above, which is
                        // aligned with selectedFaces.
                        Plane facePlane = geoms[j].Item1;
                        Point3D pt = item.Point;

                        //search in the same direction of the original operation
                        Vector3D Loadsearch_direction = _params.conter_serach_direction;
                        // For example, a point (5,5,10) cast along (0,0,-1) onto plane z=0 hits
                        // (5,5,0).
                        if (Utility.LinePlaneIntersection(pt, pt + Loadsearch_direction, facePlane.Equation, out Point3D xx))
                        {
                            //create a vector
                            Vector3D loadVector = new Vector3D(pt, xx);
                            //filter based on the vector direction
                            double dot = Vector3D.Dot(Loadsearch_direction, loadVector);
                            // The accepted hit must lie ahead of or at the point. In the example
                            // the vector (0,0,-10) gives a dot of 10. The small negative tolerance
                            // admits points already on the plane despite rounding.
                            if (dot >= -1e-10)
                            {
                                bool isInside = false;
                                bool pointOnCountour = false;
                                // Points inside the region, or within 0.1 of its contour, count as
                                // lying on the face.
                                try
                                {
                                    isInside = geoms[j].Item3.IsPointInside(xx);
                                    if (!isInside)
                                        pointOnCountour = geoms[j].Item3.IsPointOnContour(xx, 0.1);
                                }
                                catch (NullReferenceException)
                                {
                                    isInside = false;
                                    pointOnCountour = false;
                                }
                                // The first face that accepts the point wins, and the point takes
                                // the hit coordinates.
                                if (isInside | pointOnCountour)
                                {
                                    item.X = xx.X;
                                    item.Y = xx.Y;
                                    item.Z = xx.Z;
                                    filteredLoadPoints.Add(item);
                                    // The face normal is taken from the first three coefficients
                                    // of the plane equation.
                                    normals.Add(new Vector3D(facePlane.Equation.X, facePlane.Equation.Y, facePlane.Equation.Z));
                                    break;
                                }
                            }
                        }
                    }
                }

                //remove selection if empty
                if (filteredLoadPoints.Count <= 0)
                {
                    // This block only runs for these three load types, so when no point projects,
                    // the faces are cleared and the primitive is removed, and callers see zero
                    // faces.
                    if (load_wizard.load_prop.LoadTypeIndex == LoadConditions.LoadType.UNIFORM ||
                        load_wizard.load_prop.LoadTypeIndex == LoadConditions.LoadType.MAGNITUDE_VS_POSITION ||
                        load_wizard.load_prop.LoadTypeIndex == LoadConditions.LoadType.ELEVATION)
                    {
                        selectedFaces.Clear();
                        proj.GeomGraph.removeSubTreeFromGraph(_primitive_action);
                        return;
                    }
                }
                // Only the projected points are kept from here on.
                projectedCollection = new ObservableCollection<LoadPoint>(filteredLoadPoints);

                //Assign load points
                if (load_wizard.load_prop.LoadTypeIndex == LoadConditions.LoadType.MAGNITUDE_VS_POSITION)
                {
                    // Non-uniform loads get the projected points, and their interpolation table is
                    // rebuilt from scratch by LoadUtility.Interpolate over the selected faces.
                    load_wizard.load_prop.NonUniformLoad.Points = projectedCollection;
                    load_wizard.load_prop.NonUniformLoad.interpolated.Clear();
                    // Interpolate fills the interpolated table by reference, using the faces, the
                    // points and the wizard parameters.
                    JointBlock_Model.Model.LoadUtility.Interpolate(selectedFaces, load_wizard.load_prop.NonUniformLoad.Points,
                        load_wizard.params_, ref load_wizard.load_prop.NonUniformLoad.interpolated);
                }
                else if (load_wizard.load_prop.LoadTypeIndex == LoadConditions.LoadType.ELEVATION)
                {
                    // Elevation loads get magnitudes from height. cloudLP is non-empty here
                    // because the empty case returned above.
                    List<LoadPoint> cloudLP = new List<LoadPoint>(projectedCollection);

                    //Sort from highest point to lowest point
                    cloudLP = new List<LoadPoint>(cloudLP.OrderByDescending(o => o.Z).ToList());

                    // Delta elevation
                    double topElevation = cloudLP.First().Point.Z;

                    // Magnitude is the top magnitude plus the gradient times the depth below the
                    // highest point. For example, with top z 100, a point at z 90, top magnitude
                    // 50 and gradient 2, the result is 50 + 2 × 10 = 70.
                    for (int i = 0; i < cloudLP.Count; i++)
                    {
                        LoadPoint item = cloudLP[i];
                        double z = item.Z;

                        // The highest point therefore gets exactly TopElevationMagnitude.
                        item.Magnitude = load_wizard.load_prop.ElevationLoad.TopElevationMagnitude +
                            load_wizard.load_prop.ElevationLoad.DeltaElevationPerUnitLength * (topElevation - z);
                    }

                    load_wizard.load_prop.ElevationLoad.Points = new ObservableCollection<LoadPoint>(cloudLP);
                    // The faces' vertices take the magnitude of their elevation too, as Magnitude looks up each vertex.
                    load_wizard.load_prop.ElevationLoad.interpolated.Clear();
                    // Vertices are keyed by their Point3D value, and a vertex shared by several
                    // faces just gets the same value written again.
                    foreach (Point3D v in selectedFaces.SelectMany(f => f.Entity.Vertices))
                        load_wizard.load_prop.ElevationLoad.interpolated[v] = load_wizard.load_prop.ElevationLoad.TopElevationMagnitude +
                            load_wizard.load_prop.ElevationLoad.DeltaElevationPerUnitLength * (topElevation - v.Z);
                }
                else if (load_wizard.load_prop.LoadTypeIndex == LoadConditions.LoadType.UNIFORM)
                {
                    // Adjust loads to a common magnitude for uniform loads
                    List<LoadPoint> cloudLP = new List<LoadPoint>(projectedCollection);
                    // Uniform loads overwrite every point's magnitude, including the CommonValue
                    // picked in the wizard, with the single UniformLoad magnitude.
                    for (int i = 0; i < cloudLP.Count; i++)
                    {
                        cloudLP[i].Magnitude = load_wizard.load_prop.UniformLoad.Magnitude;
                    }

                    load_wizard.load_prop.UniformLoad.Points = new ObservableCollection<LoadPoint>(cloudLP);
                }
            }
        }
        /// <summary>
        /// Applies a load directly to the current display selection instead of a wizard-built
        /// primitive. Faces take priority over edges, and edges over vertices. Only one kind is
        /// used, both in the model and in the action built when the window closes. With nothing
        /// selected it returns before any window or closing handler exists.
        /// </summary>
        public void LaunchAddLoadToSelectionWindow(CAD3DProject proj, CADDocumentViewModel viewModel, IGravityDirection gravityDirection,
            ILoadActionProvider loadProvider, bool isStaged)
        {
            // The operation name is stored on the provider, while the closing handler resets the
            // project's ActiveOperation.
            loadProvider.ActiveOperation = AddLoadToSelected;
            List<EntityPiece> selectedFaces;
            List<EntityPiece> selectedVertices;
            List<EntityPiece> selectedEdges;
            HashSet<GeometryNode> selectedNodes;
            //Get selected entities
            base.GetSelectedEntities(viewModel.CADProj.GeomGraph.GeometryDisplayControl.SelectedGeometry, out selectedFaces, out selectedEdges, out selectedVertices, out selectedNodes);

            //Set parameters
            BCApplicationWizardParameters _params = new BCApplicationWizardParameters();
            _params.mode = BCGeometryApplicationMode.ONLY_SELECTION;

            // The chosen level follows the same priority as the model below. It is Vertex when
            // neither faces nor edges exist, and an empty selection returns before it is used.
            EntityLevel selectedEntityType = (selectedFaces.Count > 0 ? EntityLevel.Face : (selectedEdges.Count > 0 ? EntityLevel.Edge : EntityLevel.Vertex));

            //Loading PropertyData
            loadProvider.ComputeScaleFactors(false);

            // Fresh load conditions with project-unit defaults feed the model. The model's
            // LoadPropertyData is what the action receives.
            JointBlockLoadConditions loadProperty = new JointBlockLoadConditions(proj, "Load", LoadConditions.LoadAttachmentType.Own);
            loadProperty.restoreDefaults(proj.Units);

            JointBlockAddLoadToSelectedModel model = null;
            // Set up Parameter Selection Model
            if (selectedFaces.Any())
            {
                // The model receives the same pieces that decided the level, and the matching
                // initializer receives their entities.
                model = new JointBlockAddLoadToSelectedModel(proj, loadProperty, gravityDirection, isStaged, selectedFaces);
                model.FaceSelectionInitialize(ConvertEntityPiecesToEntities(selectedFaces));
                
            }
            else if (selectedEdges.Any())
            {
                model = new JointBlockAddLoadToSelectedModel(proj, loadProperty, gravityDirection, isStaged, selectedEdges);
                model.EdgeSelectionInitialize(ConvertEntityPiecesToEntities(selectedEdges));
            }
            else if (selectedVertices.Any())
            {
                model = new JointBlockAddLoadToSelectedModel(proj, loadProperty, gravityDirection, isStaged, selectedVertices);
                model.VertexSelectionInitialize(ConvertEntityPiecesToEntities(selectedVertices));
            }
            else //if empty as well
            {
                // Nothing selected: no window is shown.
                return;
            }

            //Create viewModel
            AddLoadToSelectedVM loadVM = new AddLoadToSelectedVM(model, selectedEntityType, false, viewModel.CADProjectViewContext, true);

            // Set up UI
            AddLoadToSelectedWindow loadWin = new AddLoadToSelectedWindow(loadVM)
            {
                DataContext = loadVM
            };

            //Stage and add mode window to workspace
            WorkspaceContext.AddModelessWindow(proj, loadWin);

            //Set behavior
            loadWin.Closing += (sender, args) =>
            {
                // The preview is always ended before the result is checked.
                proj.GeomGraph.TemporaryGeom.EndPreview();
                // When OK is pressed create command to add property to the project
                if (loadVM.DialogResult)
                {
                    UndoableAction action = null;

                    // The same face, edge and vertex priority picks which list the action gets.
                    // The action has no imprint operand or imprint nodes because it works on
                    // existing geometry only.
                    if (selectedFaces.Count > 0)
                        action = new AddLoadAction(proj, proj.GeomGraph, selectedNodes, selectedFaces, null, null,
                            model.LoadPropertyData, model.Duration, null, null, _params);
                    else if (selectedEdges.Count > 0)
                        action = new AddLoadAction(proj, proj.GeomGraph, selectedNodes, null, selectedEdges, null,
                            model.LoadPropertyData, model.Duration, null, null, _params);
                    else if (selectedVertices.Count > 0)
                        action = new AddLoadAction(proj, proj.GeomGraph, selectedNodes, null, null, selectedVertices,
                            model.LoadPropertyData, model.Duration, null, null, _params);

                    // Success clears the selection with the window as sender; failure shows the
                    // action log.
                    if (proj.UndoRedoManager.DoAction(action))
                    {
                        proj.GeomGraph.GeometryDisplayControl.ClearSelection(sender);
                    }
                    else
                    {
                        MessageBox.Show("Error applying load\n\n" + action.Log);
                    }

                }
                proj.ActiveOperation = "Idle";
            };

            // Launch window
            loadWin.Show();
        }

        /// <summary>
        /// Opens the selection window to edit an existing load. The window works on a new
        /// conditions object built from appliedProp, so currentLCs keeps the prior values for the
        /// edit action. node's parent operation must be a LoadOperationNode and geom_node must have
        /// a PropertyApplicatorNode parent, since both are cast and dereferenced.
        /// </summary>
        public void LaunchEditLoadToSelectionWindow(CAD3DProject proj, CADProjectViewContext viewContext, IGravityDirection gravityDirection,
            ILoadActionProvider loadProvider, bool isStaged, PropertyData appliedProp, LoadGeometryNode node, GeometryNode geom_node)
        {
            //normal call
            loadProvider.ActiveOperation = EditLoadToSelected;

            //Get Parameters set for this node
            JointBlockLoadConditions currentLCs = appliedProp as JointBlockLoadConditions;

            // Make a copy to use for adding the load, as they're different objects
            var newLCs = new JointBlockLoadConditions(currentLCs, proj);

            //Grab Selected EntityPieces
            List<EntityPiece> selectedEntities = (node.ParentOperation as LoadOperationNode).SubEntityPieces;
            // The model targets the pieces recorded on the existing load operation, not the
            // current display selection.
            JointBlockAddLoadToSelectedModel model = new JointBlockAddLoadToSelectedModel(proj, newLCs, gravityDirection, isStaged, selectedEntities);

            // Set staged information
            if (isStaged)
            {
                // Staged edits start from the existing installation and removal stages; unstaged
                // edits end up with AllStages below.
                model.InstallStage = (node.ParentOperation as PropertyApplicatorNode).Duration.InstallationStage;
                model.RemovalStage = (node.ParentOperation as PropertyApplicatorNode).Duration.RemovalStage;
            }

            // Create viewmodel
            AddLoadToSelectedVM loadVM = new AddLoadToSelectedVM(model, node.AppliedOn, true, viewContext, true, node);

            // Set up UI
            AddLoadToSelectedWindow loadWin = new AddLoadToSelectedWindow(loadVM)
            {
                DataContext = loadVM
            };

            //Stage and add mode window to workspace
            WorkspaceContext.AddModelessWindow(proj, loadWin);

            //Set behavior
            loadWin.Closing += (sender, args) =>
            {
                // The preview is ended whether or not the edit is accepted.
                proj.GeomGraph.TemporaryGeom.EndPreview();
                // When OK is pressed create command to add property to the project
                if (loadVM.DialogResult)
                {
                    // The action gets the old and new conditions and durations. The old duration
                    // is read from geom_node's parent, while the stages shown in the window came
                    // from node's parent.
                    UndoableAction action = new EditLoadAction(proj, loadProvider, geom_node, currentLCs, newLCs,
                        (geom_node.ParentOperation as PropertyApplicatorNode).Duration, isStaged ? model.Duration : BoundaryApplicationDuration.AllStages);

                    // On failure the error log is shown and the selection is kept.
                    if (!proj.UndoRedoManager.DoAction(action))
                    {
                        MessageBox.Show("Error editing load\n\n" + action.Log);
                    }
                    else
                    {
                        proj.GeomGraph.GeometryDisplayControl.ClearSelection(loadWin);
                    }
                }
                else // make sure we restore the visualization of all changes that were made to it
                {
                    // Loop through children
                    foreach (var item in node.ParentOperation.Children)
                    {
                        (item as LoadGeometryNode).Call("Draw", (LoadConditions)null);
                    }

                }

                // Reached on both accept and cancel, so the operation name is always reset here.
                proj.ActiveOperation = "Idle";
            };

            // Launch window
            loadWin.Show();
        }

        /// <summary>
        /// Support-pressure counterpart of LaunchAddLoadToSelectionWindow. It differs in accepting
        /// only face selections, returning before any window when no face is selected, and forcing
        /// a uniform pressure with a unique default name.
        /// </summary>
        public void LaunchAddSupportPressureToSelectionWindow(CAD3DProject proj, CADDocumentViewModel viewModel,
            IGravityDirection gravityDirection, ILoadActionProvider loadProvider, bool isStaged)
        {
            loadProvider.ActiveOperation = AddSupportPressureToSelected;
            List<EntityPiece> selectedFaces;
            List<EntityPiece> selectedVertices;
            List<EntityPiece> selectedEdges;
            HashSet<GeometryNode> selectedNodes;
            //Get selected entities
            GetSelectedEntities(viewModel.CADProj.GeomGraph.GeometryDisplayControl.SelectedGeometry, out selectedFaces, out selectedEdges, out selectedVertices, out selectedNodes);

            //Set parameters
            BCApplicationWizardParameters _params = new BCApplicationWizardParameters();
            _params.mode = BCGeometryApplicationMode.ONLY_SELECTION;


            // Faces give Face; the Body alternative is never passed on, because the method returns
            // when no faces are selected.
            EntityLevel selectedEntityType = selectedFaces.Count > 0 ? EntityLevel.Face : EntityLevel.Body;

            //Loading PropertyData
            loadProvider.ComputeScaleFactors(false);

            SupportPressureConditions loadProperty = new SupportPressureConditions(proj);
            loadProperty.restoreDefaults(proj.Units);
            JointBlockAddLoadToSelectedModel model = null;
            // Set up Parameter Selection Model
            if (selectedFaces.Any())
            {
                model = new JointBlockAddLoadToSelectedModel(proj, loadProperty, gravityDirection, isStaged, selectedFaces);
                model.FaceSelectionInitialize(ConvertEntityPiecesToEntities(selectedFaces));
                // Set after the model initializes the faces, so the uniform type and generated
                // name are what the window shows.
                model.LoadPropertyData.LoadTypeIndex = LoadConditions.LoadType.UNIFORM;
                model.LoadPropertyData.Name = proj.GeomGraph.NodeNames.GetUniqueName("Uniform Support Pressure");
            }
            else
            {
                return;
            }


            //Create viewModel
            AddLoadToSelectedVM supportPressureVM = new AddLoadToSelectedVM(model, selectedEntityType, false, viewModel.CADProjectViewContext, true);

            // Set up UI
            AddLoadToSelectedWindow supportPressureWin = new AddLoadToSelectedWindow(supportPressureVM)
            {
                DataContext = supportPressureVM
            };

            //Stage and add mode window to workspace
            WorkspaceContext.AddModelessWindow(proj, supportPressureWin);

            //Set behavior
            supportPressureWin.Closing += (sender, args) =>
            {
                proj.GeomGraph.TemporaryGeom.EndPreview();
                // When OK is pressed create command to add property to the project
                if (supportPressureVM.DialogResult)
                {
                    UndoableAction action = null;

                    // The pieces list passed to the action matches the selection kind, with faces
                    // checked first.
                    if (selectedFaces.Count > 0)
                        action = new AddSupportPressureAction(loadProvider, selectedNodes, selectedFaces, null, null, model.LoadPropertyData as SupportPressureConditions,
                            model.Duration, null, null, _params);
                    else if (selectedEdges.Count > 0)
                        action = new AddSupportPressureAction(loadProvider, selectedNodes, null, selectedEdges, null, model.LoadPropertyData as SupportPressureConditions,
                            model.Duration, null, null, _params);
                    else if (selectedVertices.Count > 0)
                        action = new AddSupportPressureAction(loadProvider, selectedNodes, null, null, selectedVertices, model.LoadPropertyData as SupportPressureConditions,
                            model.Duration, null, null, _params);

                    if (proj.UndoRedoManager.DoAction(action))
                    {
                        proj.GeomGraph.GeometryDisplayControl.ClearSelection(sender);
                    }
                    else
                    {
                        MessageBox.Show("Error applying load\n\n" + action.Log);
                    }
                }
                proj.ActiveOperation = "Idle";
            };

            // Launch window
            supportPressureWin.Show();
        }

        /// <summary>
        /// Edit counterpart for support pressure, with the same copy-then-edit pattern as
        /// LaunchEditLoadToSelectionWindow. node's parent must be a SupportPressureOperationNode,
        /// and geom_node's parent a PropertyApplicatorNode.
        /// </summary>
        public void LaunchEditSupportPressureToSelectionWindow(CAD3DProject proj, CADProjectViewContext viewContext,
            IGravityDirection gravityDirection, ILoadActionProvider loadProvider, bool isStaged,
            PropertyData appliedProp, SupportPressureGeometryNode node, GeometryNode geom_node)
        {
            //normal call
            loadProvider.ActiveOperation = EditSupportPressureToSelected;

            //Get Parameters set for this node
            SupportPressureConditions currentLCs = appliedProp as SupportPressureConditions;

            // Make a copy to use for adding the load, as they're different objects
            var newLCs = new SupportPressureConditions(currentLCs, proj);

            //Grab Selected EntityPieces
            List<EntityPiece> selectedEntities = (node.ParentOperation as SupportPressureOperationNode).SubEntityPieces;
            // The model edits the pieces stored on the existing support-pressure operation.
            JointBlockAddLoadToSelectedModel model = new JointBlockAddLoadToSelectedModel(proj, newLCs, gravityDirection, isStaged, selectedEntities);

            // Set staged information
            if (isStaged)
            {
                // Existing stages are carried into the model only for staged projects.
                model.InstallStage = (node.ParentOperation as PropertyApplicatorNode).Duration.InstallationStage;
                model.RemovalStage = (node.ParentOperation as PropertyApplicatorNode).Duration.RemovalStage;
            }

            // Create viewmodel
            // The pieces' level (the node records None for faces), as the add window takes it.
            AddLoadToSelectedVM supportPressureVM = new AddLoadToSelectedVM(model, selectedEntities.FirstOrDefault()?.EntityLevel ?? node.AppliedOn, true, viewContext, true, node);

            // Set up UI
            AddLoadToSelectedWindow supportPressureWin = new AddLoadToSelectedWindow(supportPressureVM)
            {
                DataContext = supportPressureVM
            };

            //Stage and add mode window to workspace
            WorkspaceContext.AddModelessWindow(proj, supportPressureWin);

            //Set behavior
            supportPressureWin.Closing += (sender, args) =>
            {
                // Preview cleanup happens before the accept or cancel branches.
                proj.GeomGraph.TemporaryGeom.EndPreview();
                // When OK is pressed create command to add property to the project
                if (supportPressureVM.DialogResult)
                {
                    // Unstaged projects always get AllStages as the new duration, whatever the
                    // model holds.
                    UndoableAction action = new EditSupportPressureAction(proj, loadProvider, geom_node, currentLCs, newLCs,
                        (geom_node.ParentOperation as PropertyApplicatorNode).Duration, isStaged ? model.Duration : BoundaryApplicationDuration.AllStages);

                    if (!proj.UndoRedoManager.DoAction(action))
                    {
                        MessageBox.Show("Error editing load\n\n" + action.Log);
                    }
                    else
                    {
                        proj.GeomGraph.GeometryDisplayControl.ClearSelection(supportPressureWin);
                    }
                }
                else // make sure we restore the visualization of all changes that were made to it
                {
                    // Loop through children
                    foreach (var item in node.ParentOperation.Children)
                    {
                        (item as SupportPressureGeometryNode).Call("Draw", (SupportPressureConditions)null);
                    }
                }

                proj.ActiveOperation = "Idle";
            };

            // Launch window
            supportPressureWin.Show();
        }

        /// <summary>
        /// Shotcrete counterpart of the add-to-selection flow. Only face selections are accepted, a
        /// unique "Shotcrete Layer" name is assigned, and the property-editing helper is hooked so
        /// properties can be defined from the window. With no faces selected it returns before
        /// creating any window.
        /// </summary>
        public void LaunchAddShotcreteToSelectionWindow(CAD3DProject proj, CADDocumentViewModel viewModel,
            IGravityDirection gravityDirection, IShotcreteActionProvider shotcreteProvider, bool isStaged)
        {
            shotcreteProvider.ActiveOperation = AddShotcreteToSelected;
            List<EntityPiece> selectedFaces, selectedEdges, selectedVertices;
            HashSet<GeometryNode> selectedNodes;
            //Get selected entities
            GetSelectedEntities(viewModel.CADProj.GeomGraph.GeometryDisplayControl.SelectedGeometry, out selectedFaces, out selectedEdges, out selectedVertices, out selectedNodes);

            //Set parameters
            BCApplicationWizardParameters _params = new BCApplicationWizardParameters();
            _params.mode = BCGeometryApplicationMode.ONLY_SELECTION;


            // Always Face in practice, since the method returns unless faces are selected.
            EntityLevel selectedEntityType = selectedFaces.Count > 0 ? EntityLevel.Face : EntityLevel.Body;

            //Loading PropertyData
            shotcreteProvider.ComputeScaleFactors(false);

            ShotcreteConditions loadProperty = new ShotcreteConditions(proj);
            loadProperty.restoreDefaults(proj.Units);
            JointBlockAddLoadToSelectedModel model = null;
            // Set up Parameter Selection Model
            if (selectedFaces.Any())
            {
                //important (first we restore defaults)
                model = new JointBlockAddLoadToSelectedModel(proj, loadProperty, gravityDirection, isStaged, selectedFaces);
                // The name is set after the model is built, so it overrides whatever name the
                // defaults gave.
                model.FaceSelectionInitialize(ConvertEntityPiecesToEntities(selectedFaces));
                //Give generic name
                model.LoadPropertyData.Name = proj.GeomGraph.NodeNames.GetUniqueName("Shotcrete Layer");
            }
            else
            {
                return;
            }


            //Create viewModel
            AddShotcreteToSelectedVM shotcreteVM = new AddShotcreteToSelectedVM(proj, shotcreteProvider, model, selectedEntityType, false, viewModel.CADProjectViewContext, true);

            // Lets the window open the shotcrete property dialog and refresh its list through
            // helperEditShotcretePropertiesAction.
            shotcreteVM.propertiesAction += this.helperEditShotcretePropertiesAction;

            // Set up UI
            AddShotcreteToSelectedWindow shotcreteWin = new AddShotcreteToSelectedWindow(shotcreteVM)
            {
                DataContext = shotcreteVM
            };

            //Stage and add mode window to workspace
            WorkspaceContext.AddModelessWindow(proj, shotcreteWin);

            //Set behavior
            shotcreteWin.Closing += (sender, args) =>
            {
                proj.GeomGraph.TemporaryGeom.EndPreview();
                // When OK is pressed create command to add property to the project
                if (shotcreteVM.DialogResult)
                {
                    UndoableAction action = null;

                    // The selected property's ID, or null if none is chosen, is written onto the
                    // model's conditions just before the action is built.
                    if (selectedFaces.Count > 0)
                    {
                        //Pass selected shotcrete
                        ShotcreteConditions shotcreteConditions = model.LoadPropertyData as ShotcreteConditions;

                        // The conditions are cast with "as" and dereferenced, so the model must
                        // hold ShotcreteConditions, which it does because it was built with them.
                        shotcreteConditions.ShotcretePropertyID = shotcreteVM.selectedProperty?.ID;

                        action = new AddShotcreteAction(proj, shotcreteProvider, selectedNodes, selectedFaces, null, null, shotcreteConditions,
                            model.Duration, null, null, _params);
                    }

                    if (proj.UndoRedoManager.DoAction(action))
                    {
                        proj.GeomGraph.GeometryDisplayControl.ClearSelection(sender);
                    }
                    else
                    {
                        MessageBox.Show("Error applying load\n\n" + action.Log);
                    }
                }
                proj.ActiveOperation = "Idle";
            };

            // Launch window
            shotcreteWin.Show();
        }

        /// <summary>
        /// Edit counterpart for shotcrete. It works on a new conditions object built from
        /// appliedProp and hooks the property helper, so the layer's shotcrete property can also be
        /// changed. node's parent must be a ShotcreteOperationNode, and geom_node's parent a
        /// PropertyApplicatorNode.
        /// </summary>
        public void LaunchEditShotcreteToSelectionWindow(CAD3DProject proj, CADProjectViewContext viewContext, IGravityDirection gravityDirection,
            IShotcreteActionProvider shotcreteProvider, bool isStaged, PropertyData appliedProp,
            ShotcreteGeometryNode node, GeometryNode geom_node)
        {
            //normal call
            shotcreteProvider.ActiveOperation = EditShotcreteToSelected;

            //Get Parameters set for this node
            ShotcreteConditions currentLCs = appliedProp as ShotcreteConditions;

            // Make a copy to use for adding the load, as they're different objects
            var newLCs = new ShotcreteConditions(currentLCs, proj);

            //Grab Selected EntityPieces
            List<EntityPiece> selectedEntities = (node.ParentOperation as ShotcreteOperationNode).SubEntityPieces;
            // The model covers the pieces already recorded on the shotcrete operation.
            JointBlockAddLoadToSelectedModel model = new JointBlockAddLoadToSelectedModel(proj, newLCs, gravityDirection, isStaged, selectedEntities);

            // Set staged information
            if (isStaged)
            {
                model.InstallStage = (node.ParentOperation as PropertyApplicatorNode).Duration.InstallationStage;
                model.RemovalStage = (node.ParentOperation as PropertyApplicatorNode).Duration.RemovalStage;
            }

            // Create viewmodel
            AddShotcreteToSelectedVM shotcreteVM = new AddShotcreteToSelectedVM(proj, shotcreteProvider, model, node.AppliedOn, true, viewContext, true, node);

            shotcreteVM.propertiesAction += this.helperEditShotcretePropertiesAction;

            // Set up UI
            AddShotcreteToSelectedWindow shotcreteWin = new AddShotcreteToSelectedWindow(shotcreteVM)
            {
                DataContext = shotcreteVM
            };

            //Stage and add mode window to workspace
            WorkspaceContext.AddModelessWindow(proj, shotcreteWin);

            //Set behavior
            shotcreteWin.Closing += (sender, args) =>
            {
                proj.GeomGraph.TemporaryGeom.EndPreview();
                // When OK is pressed create command to add property to the project
                if (shotcreteVM.DialogResult)
                {
                    // The property choice is written onto the new conditions only on accept, so a
                    // cancelled window leaves it unchanged.
                    newLCs.ShotcretePropertyID = shotcreteVM.selectedProperty?.ID;
                    UndoableAction action = new EditShotcreteAction(proj, shotcreteProvider, geom_node, currentLCs, newLCs,
                        (geom_node.ParentOperation as PropertyApplicatorNode).Duration, isStaged ? model.Duration : BoundaryApplicationDuration.AllStages);

                    if (!proj.UndoRedoManager.DoAction(action))
                    {
                        MessageBox.Show("Error editing load\n\n" + action.Log);
                    }
                    else
                    {
                        proj.GeomGraph.GeometryDisplayControl.ClearSelection(shotcreteWin);
                    }
                }
                else // make sure we restore the visualization of all changes that were made to it
                {
                    // Loop through children
                    foreach (var item in node.ParentOperation.Children)
                    {
                        (item as ShotcreteGeometryNode).Call("Draw", (ShotcreteConditions)null);
                    }
                }
                proj.ActiveOperation = "Idle";
            };

            // Launch window
            shotcreteWin.Show();
        }

        /// <summary>
        /// Unlike the other launchers, this one is modal. The dialog edits a new
        /// JointBlockSeismicLoading built from the provider's current settings. Its DialogResult is
        /// read once ShotcreteDialog returns, and only then is a DefineSeismicLoadingAction run.
        /// </summary>
        protected void LaunchSeismicLoadingWindow(CAD3DProject proj, ISeismicLoadActionProvider seismicLoadProvider, bool isStaged)
        {
            proj.ActiveOperation = DefineSeismicLoading;
            // The provider's SeismicLoading is not handed to the dialog directly; only the action
            // applies the edited result.
            var vm = new SeismicLoadingUCVM(new JointBlockSeismicLoading(seismicLoadProvider.SeismicLoading), proj, isStaged);
            // DialogResult is checked right after this call returns, so the launcher relies on it
            // blocking until the dialog closes.
            RFCApp.CurrentRFCApp.DialogLauncher.ShowDialog(vm, true, true);

            // A cancelled dialog changes nothing and only resets the operation name.
            if (vm.DialogResult)
            {
                var action = new DefineSeismicLoadingAction(seismicLoadProvider, vm.SeismicLoading);
                if (!proj.UndoRedoManager.DoAction(action))
                {
                    MessageBox.Show($"Error defining seismic loading.\n\n{action.Log}");
                }
            }

            // Reset on every path, including a failed action.
            proj.ActiveOperation = "Idle";
        }
    }
}
