/*
 * Runs the bolt menu commands: placing single bolts or bolt patterns on selected 3D geometry,
 * editing an existing bolt, and a wizard that lays a bolt pattern over a projected shape.
 * LaunchAddBoltWindow keeps one AddBoltsWindow per project through BoltWindowCollection. It hooks
 * mouse and property-change handlers for live preview and placement, and commits each bolt through
 * the project's undo/redo manager. On close it commits an edit, or undoes the additions of a
 * cancelled add session, then unhooks its handlers and sets ActiveOperation back to "Idle".
 * LaunchAddBoltPatternWindow's wizard builds a primitive on close and calls SpatialSearch, which
 * imprints that primitive onto overlapping geometry, filters the faces it finds and maps bolt
 * points to faces before an AddBoltPatternAction is applied.
 */
namespace JointBlock_UI.CommandEvents
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Eyeshot3DView;
    using devDept.Eyeshot.Entities;
    using devDept.Geometry;
    using devDept.Eyeshot;
    using JointBlock_Model;
    using JointBlock_UI.View;
    using RFC;
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Controls;
    using RFC.UserInterface;
    using System.Windows.Input;
    using JointBlock_UI.ViewModel;
    using EntityOperators;

    /// <summary>
    /// Support menu command event handlers
    /// </summary>
    public abstract class SupportCommands : RFC.CommandList
    {
        #region Constants

        /// <summary>
        /// The name of menu command that launches the Add Bolts modeless window.
        /// </summary>
        public const string AddBolts = "AddBolts";

        public const string AddBoltPattern = "AddBoltPattern";

        /// <summary>
        /// Becomes the active operation name while the modal bolt-properties dialog opened from the
        /// pattern wizard is showing, and the previous name is put back after that dialog closes.
        /// </summary>
        public const string DefineBolts = "DefineBolts";

        /// <summary>
        /// The name of menu command that launches the Edit Bolts modeless window.
        /// </summary>
        public const string EditBolts = "EditBolt";

        /// <summary>
        /// Active operation name for the pattern wizard. Its value "AddBolt" differs from AddBolts
        /// ("AddBolts"), so the two windows can be told apart through proj.ActiveOperation.
        /// </summary>
        public const string AddBoltWizard = "AddBolt";

        #endregion

        #region Properties

        // bolt app window
        protected BoltWindowCollection _bwc = new BoltWindowCollection();

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="SupportCommands"/> class.
        /// </summary>
        /// <param name="ws">
        /// The workspace context object associated with the host application.
        /// </param>
        public SupportCommands
        (
            Workspace ws
        )
        : base(ws)
        {
        }

        /// <summary>
        /// Opens the modeless Add Bolts or Edit Bolts window and wires it into the 3D view. Pieces
        /// come from entityPieces when given, otherwise from the current selection. Mouse moves and
        /// clicks place single bolts or define pattern paths, and AddSingle and AddPattern commit
        /// undoable actions. Closing commits an edit, or undoes a cancelled add session, then tears
        /// everything down. When isEdit is true, boltGeometryNode must be non-null, because the
        /// install and removal stages are read from its parent operation.
        /// </summary>
        public void LaunchAddBoltWindow
        (
          CAD3DProject proj,
          IMaterialsLibraryProvider materialsLibraryProvider,
          IBoltActionProvider boltProvider,
          bool designStandardsInUse,
          RFCViewportLayout vl,
          bool isEdit,
          bool isStaging,
          BoltOperationNode bolt_operation_node = null,
          BoltGeometryNode boltGeometryNode = null,
          JointBlock_Model.BlockJointBoltData appliedProp = null,
          List<EntityPiece> entityPieces = null
        )
        {
            // The active operation names the running command. Every exit path of this window
            // resets it to "Idle".
            proj.ActiveOperation = isEdit ? SupportCommands.EditBolts : SupportCommands.AddBolts;
            // Whole-part wrappers are dropped here, so only entities below part level can become
            // bolt input pieces.
            IEnumerable<IViewIndependentEntityWrapper> viws = proj.GeomGraph.GeometryDisplayControl.SelectedGeometry.Where(wrapper => wrapper.EntityLevel != EntityLevel.Part);

            List<EntityPiece> selected = new List<EntityPiece>();
            BoltApplicationProperties bolt_prop;
            // Pieces passed in by the caller skip the geometry-role check that the selection
            // branch applies.
            if(entityPieces != null)
            {
                selected.AddRange(entityPieces);
            }
            else
            {
                foreach (var s in viws)
                {
                    // The first selected entity whose role is not active geometry aborts the
                    // launch. ActiveOperation is reset first so the command does not stay marked
                    // as running with no window open.
                    if (!CAD3DGraph.IsActiveGeometryRole(s.ViewIndependentNode.Role))
                    {
                        MessageBox.Show("Bolts can only be added to geometry. You have selected geometry that belongs to " + s.ViewIndependentNode.Role + ".");
                        proj.ActiveOperation = "Idle";
                        return;
                    }
                    selected.Add(s as EntityPiece);
                }
            }
            ActivePieces control = proj.GeomGraph.GeometryDisplayControl;
            bolt_prop = null;
            // Edit mode starts from properties built from the edited bolt's BoltAppProps. Add
            // mode, and edit mode without a node, start from default properties.
            if (isEdit && boltGeometryNode != null)
            {
                bolt_prop = new BoltApplicationProperties(boltGeometryNode?.BoltAppProps);
            }
            else
            {
                bolt_prop = new BoltApplicationProperties();
            }

            // If the project already has a window, AddWindow returns it unchanged and the
            // arguments passed here are not applied to it.
            AddBoltsWindow win = _bwc.AddWindow(proj, materialsLibraryProvider, boltProvider, designStandardsInUse, proj.GeomGraph.GlobalOffset, bolt_prop, selected, vl.DefaultLayerName, isStaging, isEdit);
            win.Title = isEdit ? "Edit Bolts" : "Add Bolts";
            // The marker starts at the first start location of the edited bolt. For example, with
            // start locations (1,2,0) and (5,2,0) it starts at (1,2,0). With no node or no
            // locations it starts at a default Point3D.
            win.LocationGlobal = boltGeometryNode?.StartLocations != null && boltGeometryNode.StartLocations.Any() ? boltGeometryNode.StartLocations.First() : new Point3D();

            // A caller-supplied bolt property is preselected in the window. Otherwise the window
            // keeps its own default selection.
            if(appliedProp != null)
            {
                win.SelectedBoltData = appliedProp;
            }
            this.WorkspaceContext.AddModelessWindow(proj, win);
            win.StagedProject = proj;
            // An edit keeps the stages of the bolt's existing operation. A new bolt is installed
            // at the project's first stage and removed at Stage.AFTER_LAST, so proj.Stages must
            // hold at least one stage.
            if (isEdit)
            {
                win.InstallStage = (boltGeometryNode.ParentOperation as BoltOperationNode).Duration.InstallationStage;
                win.RemoveStage = (boltGeometryNode.ParentOperation as BoltOperationNode).Duration.RemovalStage;
            }
            else
            {
                win.InstallStage = proj.Stages[0];
                win.RemoveStage = Stage.AFTER_LAST;
            }

            // The selection is cleared only after its pieces were copied into `selected` and
            // passed to the window, so the window keeps its input pieces.
            control.ClearSelection(this);

            proj.GeomGraph.TemporaryGeom.SetPreview(win.Preview);

            // Mouse events of this project's view. The three handlers below are attached to them
            // just before Show and detached in the Closing handler.
            CADViewInteractionEvents events = CADViewInteractionAttachmentSource.GetInteractionEvents(proj);

            // Rebuilds the temporary preview only when one of the listed pattern or construct
            // properties changes. An empty preview ends the preview display, and labels are shown
            // only while IsPattern is true. One handler instance is attached to both win and
            // win.AppProps, so the same delegate can be detached from both.
            PropertyChangedEventHandler preview_handler = (sender, args) =>
            {
                if (args.PropertyName == "IsPattern" || args.PropertyName == "Pattern" || args.PropertyName == "Pattern Surface" || args.PropertyName == "Geosynthetic Surface" || args.PropertyName == "PrimaryPath" || args.PropertyName == "SecondaryPath" || args.PropertyName == "One Construct")
                {
                    List<Tuple<Entity, string, PropertyData, RFC.LabelModel>> pre = win.Preview;
                    if (pre.Any())
                    {
                        proj.GeomGraph.TemporaryGeom.SetPreview(pre);
                    }
                    else
                    {
                        proj.GeomGraph.TemporaryGeom.EndPreview();
                    }

                    if (vl != null)
                    {
                        if (win.AppProps.IsPattern)
                        {
                            win.AddLabels(vl);
                        }
                        else
                        {
                            win.RemoveLabels(vl);
                        }
                    }
                }
            };

            // While the window is in set-location mode, follows the cursor. A hit on one of the
            // window's input pieces is used exactly. Any other hit point is snapped to the nearest
            // input piece, which also gives the piece that UpdateLocationAndPiece records.
            System.Windows.Forms.MouseEventHandler update_single_element_location_on_mouse_move = (sender, e) =>
            {
                if (win != null && win.AppProps != null && win.SetLocation)
                {
                    Point3D loc = null;
                    EntityPiece piece = null;
                    EntityPiece hit_ep = control.HitPiece as EntityPiece;
                    if (win.IsInputEntityPiece(hit_ep))
                    {
                        loc = control.HitPoint;
                        piece = hit_ep;
                    }
                    else
                    {
                        loc = win.SnapToNearestPiece(control.HitPoint, out piece);
                    }
                    win.UpdateLocationAndPiece(loc, piece);
                }
            };

            // Left clicks only. In RadialFixedLength orientation, the first click with no drill
            // point stores a clone of the hit point as RadialPoint and adds no bolt. Later clicks
            // add a construct when the window is in single-bolt, set-location mode.
            System.Windows.Forms.MouseEventHandler add_single_element_on_mouse_click = (sender, e) =>
            {
                if (e.Button == System.Windows.Forms.MouseButtons.Left)
                {
                    if ((win.AppProps.Orientation == LineElementProperty.OrientationType.RadialFixedLength) && win.AppProps.RadialPoint == null && control != null && control.HitPoint != null)
                    {
                        win.AppProps.RadialPoint = (Point3D)control.HitPoint.Clone();
                    }
                    else if (!win.AppProps.IsPattern && win.SetLocation)
                    {
                        win.AddConstruct();
                    }
                }
            };

            // Attached to the same MouseClick event as the handler above, so every left click also
            // feeds the hit point to the pattern path, whatever mode the window is in.
            System.Windows.Forms.MouseEventHandler set_points_for_pattern_path = (sender, e) =>
            {
                if (e.Button == System.Windows.Forms.MouseButtons.Left)
                {
                    win.UpdatePathPoint(proj.GeomGraph.GeometryDisplayControl.HitPoint);
                }
            };

            // Checks run in order and the first failure shows a message and returns: no input
            // pieces (silently), no piece or location, non-positive length, zero custom vector,
            // missing or coinciding radial drill point, and no normal for Normal orientation. The
            // bolt is added only after every check passes.
            win.AddSingle += (sender, args) =>
               {
                   win.EndAction(win, new EventArgs());

                   if (win.InputPieces == null)
                   {
                       return;
                   }
                   if (win.PieceAtLocation == null || win.ValidLocation == null)
                   {
                       MessageBox.Show("Invalid Location. Bolt location must be on selected geometry.");
                       return;
                   }
                   if (win.AppProps.Length <= 0.0)
                   {
                       MessageBox.Show("Length cannot be zero.");
                       return;
                   }
                   if (win.AppProps.Orientation == LineElementProperty.OrientationType.CustomDirection && win.AppProps.vector.AsPoint.Equals(Point3D.Origin))
                   {
                       MessageBox.Show("Vector definition is not valid.");
                       return;
                   }
                   if (win.AppProps.Orientation == LineElementProperty.OrientationType.RadialFixedLength)
                   {
                       if (win.AppProps.RadialPoint == null)
                       {
                           MessageBox.Show("Please select a drill point before placing a bolt.");
                           return;
                       }
                       // Placing the bolt exactly on the drill point is refused. The drill point
                       // must be set first, and the bolt goes somewhere else.
                       if(CustomVector.AreTheSame(win.AppProps.RadialPoint, win.ValidLocation))
                       {
                           MessageBox.Show("Cannot place a bolt at the radial drill point.");
                           return;
                       }
                   }

                   // Normal orientation takes its direction from the piece's normal at the
                   // location, so a piece with no normal cannot carry such a bolt.
                   if (win.PieceAtLocation.GetNormal() == null && win.AppProps.Orientation == BoltApplicationProperties.OrientationType.Normal)
                   {
                       MessageBox.Show("Sorry, geometric normal at specified bolt location does not exist.");
                       return;
                   }

                   AddSingleBolt(proj, boltProvider, win);
               };

            // Handles pattern placement. The pattern is built from the current inputs only if the
            // window has none yet, then checked again, because CreatePattern can leave it null
            // when its parameters are invalid.
            win.AddPattern += (sender, args) =>
            {
                if (win.Pattern == null)
                {
                    win.CreatePattern();
                }
                if (win.Pattern == null)
                {
                    MessageBox.Show("Bolt pattern was not created. Please verify inputs for pattern parameters.");
                    return;
                }
                // Missing pattern inputs end the handler silently, with no message and no action.
                if (win.InputNodes == null || win.FacePieces == null || win.PatternLocations == null || win.PointIndexToPieceIndex == null || win.AppProps == null)
                {
                    return;
                }
                if (win.AppProps.Length <= 0.0)
                {
                    MessageBox.Show("Bolt length cannot be zero.");
                    return;
                }
                if (win.AppProps.Orientation == LineElementProperty.OrientationType.CustomDirection && win.AppProps.vector.AsPoint.Equals(Point3D.Origin))
                {
                    MessageBox.Show("Vector definition is not valid.");
                    return;
                }
                // Called only after validation has passed, unlike AddSingle, which calls EndAction
                // before its checks.
                win.EndAction(win, new EventArgs());

                UndoableAction a = null;
                // The action is built only when a bolt property is selected. Otherwise `a` stays
                // null, the error branch below runs, and `a?.Log` adds an empty string to the
                // message.
                if (win.SelectedBoltData != null)
                {
                    var adm = new BoltApplicationProperties(win.AppProps);
                    BCApplicationWizardParameters param = new BCApplicationWizardParameters();
                    // ONLY_SELECTION is the mode given to patterns placed from this window.
                    param.mode = BCGeometryApplicationMode.ONLY_SELECTION;
                    a = new AddBoltPatternAction(boltProvider, win.InputNodes, win.FacePieces, win.PatternLocations, win.PointIndexToPieceIndex, adm, win.SelectedBoltData, win.Duration, null, null, param);
                }

                if (a == null || !proj.UndoRedoManager.DoAction(a))
                {
                    MessageBox.Show("Error applying bolt pattern\n\n" + a?.Log);
                    return;
                }
                // Counts each committed addition, so Closing can undo exactly these if the add
                // session is cancelled.
                win.cancelActionsCount++;
            };

            // Regenerates labels on every viewport of the layout when the window asks for it.
            win.LabelUpdate += (sender, args) =>
            {
                foreach (Viewport v in vl.Viewports)
                {
                    v.Labels.Regen();
                }
            };

            // EndAction is subscribed to with a handler that does nothing, so calls to EndAction
            // in this method run no logic of their own here.
            win.EndAction += (sender, args) =>
            {
                return;
            };

            // Closing runs for the window's own close and for the Done and Cancel menu commands.
            // Only an edit with a positive ModelessResult commits changes. Every path that does
            // not cancel the close then unhooks handlers and sets the command back to Idle.
            win.Closing += (sender, args) =>
            {
                if (isEdit && boltGeometryNode != null && win.ModelessResult)
                {
                    var locations = new List<Point3D>();
                    List<Point3D> original_locations = boltGeometryNode.StartLocations != null ? boltGeometryNode.StartLocations.ToList() : null;
                    Dictionary<int, int> subIdx = null;
                    // Copies the node's bolt-to-piece list into a dictionary keyed by position.
                    // For example, the list [2, 0] becomes {0:2, 1:0}, which EditBoltAction
                    // receives as the old mapping.
                    Dictionary<int, int> oldIdx = new Dictionary<int, int>();
                    if(boltGeometryNode.BoltIndexToPieceIndex != null)
                    {
                        for(int i = 0; i < boltGeometryNode.BoltIndexToPieceIndex.Count; i++)
                        {
                            oldIdx.Add(i, boltGeometryNode.BoltIndexToPieceIndex[i]);
                        }
                    }
                    
                    // A single bolt has one location, and its map {0:0} ties it to the first
                    // piece.
                    if (!win.AppProps.IsPattern)
                    {
                        if (win.ValidLocation == null)
                        {
                            MessageBox.Show("Invalid location. Bolt location must be on selected geometry.");
                            // Cancelling the close keeps the window open and skips all of the
                            // teardown below, so the user can correct the location.
                            args.Cancel = true;
                            return;
                        }
                        locations = new List<Point3D>();
                        locations.Add(win.ValidLocation);
                        subIdx = new Dictionary<int, int>();
                        subIdx.Add(0, 0);
                    }
                    else
                    {
                        // The pattern is rebuilt here so the committed locations and their
                        // point-to-piece map match the window's current inputs.
                        win.CreatePattern();
                        locations = win.PatternLocations;
                        subIdx = win.PointIndexToPieceIndex;
                    }
                    // Gets new and old locations, index maps, application properties, bolt data
                    // and durations together, so the edit can be applied and undone as one action.
                    UndoableAction xx = new EditBoltAction(boltProvider, proj, boltGeometryNode, locations, original_locations, subIdx, oldIdx, win.AppProps, boltGeometryNode.BoltAppProps, win.SelectedBoltData, appliedProp, win.Duration, (boltGeometryNode.ParentOperation as PropertyApplicatorNode).Duration);
                    // On failure the message includes the action's log, but the window still
                    // closes and teardown continues.
                    if (!proj.UndoRedoManager.DoAction(xx))
                    {
                        MessageBox.Show("Error editing bolt\n\n" + xx.Log);
                    }
                }

                win.EndAction(win, new EventArgs());
                if (vl != null)
                {
                    win.RemoveLabels(vl);
                }
                // A cancelled add session calls UndoAction once per counted addition. For example,
                // three bolts placed and then Cancel gives three UndoAction calls. Edit sessions
                // never take this path.
                if (!isEdit && !win.ModelessResult)
                {
                    for (int i = 0; i < win.cancelActionsCount; i++)
                    {
                        proj.UndoRedoManager.UndoAction();
                    }
                }
                // Detaches exactly the delegates attached before Show, so the view and property
                // events stop acting on this closed window.
                events.MouseClick -= set_points_for_pattern_path;
                events.MouseClick -= add_single_element_on_mouse_click;
                events.MouseMove -= update_single_element_location_on_mouse_move;
                win.PropertyChanged -= preview_handler;
                win.AppProps.PropertyChanged -= preview_handler;
                // Removing the window from the collection lets the next launch for this project
                // create a new window.
                _bwc.RemoveWindow(proj);
                proj.GeomGraph.TemporaryGeom.EndPreview();
                proj.ActiveOperation = "Idle";
            };

            // walk away - stop listening to events
            CommandList.DoneMenuEventHandler += (sender, args) =>
            {
                // Done and Cancel only close the window. Whether an edit is committed depends on
                // ModelessResult, which the Closing handler reads.
                win.Close();
            };

            CommandList.CancelMenuEventHandler += (sender, args) =>
            {
                win.Close();
            };

            // Handlers are attached before Show, so the first mouse move after the window appears
            // already updates the location.
            events.MouseClick += set_points_for_pattern_path;
            events.MouseClick += add_single_element_on_mouse_click;
            events.MouseMove += update_single_element_location_on_mouse_move;
            win.PropertyChanged += preview_handler;
            win.AppProps.PropertyChanged += preview_handler;
            win.Show();

            // In edit mode the stored primary and secondary paths are restored into the window and
            // the pattern is rebuilt. A non-empty result then replaces the initial preview.
            if (isEdit)
            {
                win.SetSecondaryPathEnabled(win.AppProps.SecondaryPath != null ? true : false);
                win.SetPrimaryPatternPath(win.AppProps.PrimaryPath);
                win.SetSecondaryPatternPath(win.AppProps.SecondaryPath);
                win.CreatePattern();
                if (win.Preview.Count > 0)
                {
                    proj.GeomGraph.TemporaryGeom.SetPreview(win.Preview);
                }
            }
        }

        /// <summary>
        /// Commits one bolt at the window's current location and piece. The action is created only
        /// when the window has a construct (OneConstruct). If there is none, or DoAction fails, an
        /// error is shown and nothing is counted. Each success increments cancelActionsCount for
        /// possible undo on cancel.
        /// </summary>
        protected void AddSingleBolt(CAD3DProject proj, IBoltActionProvider boltActionProvider, AddBoltsWindow win)
        {
            // Any null argument makes the call a silent no-op.
            if (proj == null || boltActionProvider == null || win == null)
            {
                return;
            }
            else
            {
                Entity construct = win.OneConstruct;
                UndoableAction a = null;
                if (construct != null)
                {
                    var adm = new BoltApplicationProperties(win.AppProps);
                        a = new AddSingleBoltAction(boltActionProvider, win.PieceAtLocation, adm, win.ValidLocation, win.SelectedBoltData, win.Duration);
                }

                if (a == null || !proj.UndoRedoManager.DoAction(a))
                {
                    MessageBox.Show("Error applying bolt\n\n" + a?.Log);
                    return;
                }

                win.cancelActionsCount++;
            }
        }

        /// <summary>
        /// Builds the bolt pattern wizard and returns its window. The view model is seeded from
        /// bolt_operation_node's parameters, property, application properties and duration, which
        /// are all null when no node is given. When the wizard closes with a positive result, the
        /// primitive, SpatialSearch and an AddBoltPatternAction apply the pattern, with the node
        /// passed as the replacement node.
        /// </summary>
        public static AddBoltPatternWindow LaunchAddBoltPatternWindow
        (
          CAD3DProject proj,
          IMaterialsLibraryProvider materialsLibraryProvider,
          IBoltActionProvider boltProvider,
          bool designStandardInUse,
          RFCViewportLayout vl,
          bool isStaging,
          string operationName,
          BoltOperationNode bolt_operation_node = null,
          bool initEyeshotViewport = true
        )
        {
            // The null-conditional chain means a missing node, or one that is not a
            // PropertyApplicatorNode, gives null for each seeded value rather than an exception.
            AddBoltPatternUCVM wizardViewModel = new AddBoltPatternUCVM(vl, proj, bolt_operation_node?.bc_application_parameters, (bolt_operation_node as PropertyApplicatorNode)?.AppliedProperty as BoltDataLE, bolt_operation_node?.BoltAppProps, (bolt_operation_node as PropertyApplicatorNode)?.Duration, Stage.AFTER_LAST, isStaging, initEyeshotViewport);
            AddBoltPatternWindow win = new AddBoltPatternWindow(wizardViewModel, Application.Current.MainWindow, proj.GeomGraph);

            // connect up Show Properties
            wizardViewModel.ShowPropertiesLauncher += delegate(object sender)
            {
                // Only the wizard's own view model is handled. Any other sender is ignored.
                AddBoltPatternUCVM viewModel = sender as AddBoltPatternUCVM;
                if (viewModel == null)
                {
                    return;
                }

                // The current operation name is saved so it can be put back after the modal
                // bolt-properties dialog has switched the project to DefineBolts.
                string old_operation_name = proj.ActiveOperation;
                proj.ActiveOperation = SupportCommands.DefineBolts;
                BoltPropertyUCVM bp;
                var boltWindow = PropertyCommands.SetupBoltPropertiesWindow(
                        out bp,
                        proj,
                        materialsLibraryProvider,
                        boltProvider,
                        designStandardInUse,
                        Workspace.This, viewModel.selected_bolt_prop);

                // On a positive result the edited property list is applied as one undoable
                // DefinePropertiesAction. The wizard's bolt collection is then refreshed and the
                // property chosen in the dialog is selected again.
                boltWindow.Closing += delegate (object closingSender, CancelEventArgs args)
                {
                    if (boltWindow.ModelessResult)
                    {
                        List<BoltDataLE> bolts = boltWindow.PropertyList.Cast<BoltDataLE>().ToList();
                        // An empty list shows a message and applies no definitions. The dialog
                        // still closes.
                        if (!bolts.Any())
                        {
                            MessageBox.Show("You must have at least one support property changing bolt properties from this dialog.");
                            proj.ActiveOperation = old_operation_name;
                            return;
                        }
                        var descr_command = new DefinePropertiesAction(proj, boltWindow.PropertyList, "Bolt Property", typeof(BlockJointBoltData));
                        if (!proj.UndoRedoManager.DoAction(descr_command))
                        {
                            MessageBox.Show("Error defining bolts.\n\n");
                        }

                        // The refresh must come before the ID lookup below, so newly defined bolts
                        // can be found.
                        viewModel.UpdateBoltPropCollection();

                        // A selection that is not a BlockJointBoltData gives the ID "", and the
                        // loop keeps the first item whose ID equals it, if there is one. The first
                        // item with a matching ID wins.
                        string id = (boltWindow.selectedProp is BlockJointBoltData) ? (boltWindow.selectedProp as BlockJointBoltData).ID : "";

                        foreach (BlockJointBoltData bjbd in viewModel.bolt_prop_collection)
                        {
                            if(bjbd.ID == id)
                            {
                                viewModel.selected_bolt_prop = bjbd;
                                break;
                            }
                        }

                        proj.ActiveOperation = old_operation_name;
                    }
                };
                // The dialog is modal, so the wizard waits until its Closing handler has finished.
                boltWindow.ShowDialog();
            };

            // The wizard's operation name is set just before the window is shown.
            proj.ActiveOperation = AddBoltWizard;
            win.Show();

            // Only a positive DialogResult applies bolts. A cancelled wizard only clears the
            // preview and resets the operation.
            win.Closing += (closingSender, closingArgs) =>
            {
                proj.GeomGraph.TemporaryGeom.EndPreview();
                if (wizardViewModel.DialogResult)
                {
                    UndoableAction addBoltAction = null;

                    // Builds the primitive that SpatialSearch imprints onto the model. A null
                    // primitive means the shape parameters did not give a valid shape.
                    GeometryNode input_prim = BCApplicationWizard.CreatePrimitiveForWizard(proj, wizardViewModel.params_, true);
                    if (input_prim == null)
                    {
                        MessageBox.Show("Shape is not valid.");
                        // Keeps the wizard open and restarts its flow, so the user can fix the
                        // shape without re-entering everything.
                        closingArgs.Cancel = true;
                        wizardViewModel.RestartFlow();
                        return;
                    }

                    // A copy of the wizard parameters is used from here on, and the same copy is
                    // passed to the action.
                    BCApplicationWizardParameters cp = new BCApplicationWizardParameters(wizardViewModel.params_);
                    HashSet<GeometryNode> inputNodes = new HashSet<GeometryNode>(new CAD3DNodeEqualityComparer());
                    List<EntityPiece> facePieces = new List<EntityPiece>();
                    List<GeometryNode> imprintedNodes = new List<GeometryNode>();
                    GeometryNode imprintedOperand = null;
                    List<Point3D> patternLocations = new List<Point3D>();
                    // The spatial search and bolt application below run only for projection modes
                    // other than UseEntireAssembly and UseObjectAsInput.
                    if (cp.bc_application_mode != BCGeometryProjectionMode.UseEntireAssembly && cp.bc_application_mode != BCGeometryProjectionMode.UseObjectAsInput)
                    {
                        Dictionary<int, int> pointIndexToPieceIndex;
                        SpatialSearch(vl, input_prim, proj, wizardViewModel, out inputNodes, out facePieces, out imprintedOperand, out imprintedNodes, out patternLocations, out pointIndexToPieceIndex);

                        // Any empty search result (faces, point-to-face map or points) keeps the
                        // wizard open with a message.
                        if (facePieces.Count < 1 || pointIndexToPieceIndex.Count < 1 || patternLocations.Count < 1)
                        {
                            MessageBox.Show("No underlying geometry was found.");
                            closingArgs.Cancel = true;
                            return;
                        }

                        // Groups the found faces by their entity. Each group's Item3 lists indices
                        // into facePieces, as the loop below reads it.
                        var entity_level_group = Geometer.getEntityFromEntityPieces(facePieces);

                        wizardViewModel.bolt_application_prop.IsPattern = true;
                        // The action gets its own BoundaryApplicationDuration built from the
                        // wizard's duration.
                        BoundaryApplicationDuration duration = new BoundaryApplicationDuration(wizardViewModel.duration_);
                        // all faces have the same entity
                        if (entity_level_group.Count == 1 && patternLocations.Count != 0)
                        {
                            wizardViewModel.bolt_application_prop.IsPattern = true;

                            addBoltAction = new AddBoltPatternAction(boltProvider, inputNodes.ToList(), facePieces, patternLocations, pointIndexToPieceIndex, wizardViewModel.bolt_application_prop, wizardViewModel.selected_bolt_prop as BlockJointBoltData, duration, imprintedOperand, imprintedNodes, cp, replacement_node_: bolt_operation_node);

                            proj.UndoRedoManager.DoAction(addBoltAction);
                        }
                        else if (entity_level_group.Count > 1)
                        {
                            // Faces on several entities: only the group holding the most pattern
                            // points is bolted. For example, groups with 5 and 3 of 8 points: the
                            // 5-point group is used and the non-continuous message appears because
                            // 5 ≠ 8.
                            List<EntityPiece> major_faces = new List<EntityPiece>();
                            List<Point3D> major_pattern_loc = new List<Point3D>();
                            Dictionary<int, int> major_pattern_index_points = new Dictionary<int, int>();
                            foreach (var t in entity_level_group)
                            {
                                List<EntityPiece> current_faces  = new List<EntityPiece>();
                                List <Point3D> current_pattern_loc = new List<Point3D>();
                                Dictionary<int, int> current_pattern_index_points = new Dictionary<int, int>();
                                for (int i = 0; i < t.Item3.Count; i++)
                                {
                                    current_faces.Add(facePieces[t.Item3[i]]);
                                    foreach(var pair in pointIndexToPieceIndex)
                                    {
                                        // Keys outside the range of patternLocations are skipped,
                                        // so a bad map entry cannot index past the point list.
                                        if(t.Item3[i] == pair.Value && pair.Key >= 0 && pair.Key < patternLocations.Count)
                                        {
                                            current_pattern_loc.Add(patternLocations[pair.Key]);
                                            // Renumbers to group-local indices. The n-th point
                                            // kept in this group maps to the group-local index of
                                            // its face. For example, the third kept point on the
                                            // group's second face gives the entry {2:1}.
                                            current_pattern_index_points[current_pattern_loc.Count - 1] = current_faces.Count - 1;
                                        }
                                    }
                                }
                                // Strictly greater: on a tie, the group found first is kept.
                                if(current_pattern_loc.Count > major_pattern_loc.Count)
                                {
                                    major_faces = current_faces;
                                    major_pattern_loc = current_pattern_loc;
                                    major_pattern_index_points = current_pattern_index_points;
                                }
                            }
                            // Warns only when some points were dropped and at least one remains.
                            if(major_pattern_loc.Count >= 1 && major_pattern_loc.Count != patternLocations.Count)
                            {
                                MessageBox.Show("Underlying geometry forms a non-continuous patch. Will apply pattern to the largest continuous area.");
                            }

                            addBoltAction = new AddBoltPatternAction(boltProvider, inputNodes.ToList(), major_faces, major_pattern_loc, major_pattern_index_points, wizardViewModel.bolt_application_prop, wizardViewModel.selected_bolt_prop as BlockJointBoltData, duration, imprintedOperand, imprintedNodes, cp, replacement_node_: bolt_operation_node);

                            proj.UndoRedoManager.DoAction(addBoltAction);

                        }
                    }
                }
                // Runs after any applied action and after a cancelled wizard. The early returns
                // above that cancel the close skip this line and leave the wizard's operation
                // active.
                proj.ActiveOperation = "Idle";
                proj.GeomGraph.TemporaryGeom.EndPreview();
            };

            return win;
        }
        /// <summary>
        /// Finds the faces a primitive covers and the bolt points on them. Overlapping geometry is
        /// imprinted with the primitive and component-0 faces are collected. That set is cut to
        /// faces not shadowed by another face along search_direction, plus faces inside the kept
        /// faces' bounding box. Points are then projected onto the faces, or laid out by pattern in
        /// parametrization mode. sub_indx maps point indices to indices in selectedFaces. Every out
        /// value is initialized first, so early returns give empty results.
        /// </summary>
        public static void SpatialSearch(RFCViewportLayout vl_, GeometryNode cutter, CAD3DProject proj, AddBoltPatternUCVM wizard_win, out HashSet<GeometryNode> selectedNodes, out List<EntityPiece> selectedFaces, out GeometryNode imprinted_operand, out List<GeometryNode> imprinted_nodes, out List<Point3D> pattern_points, out Dictionary<int, int> sub_indx)
        {
            selectedNodes = new HashSet<GeometryNode>();
            selectedFaces = new List<EntityPiece>();
            imprinted_operand = null;
            imprinted_nodes = new List<GeometryNode>();
            pattern_points = new List<Point3D>();
            CAD3DProject canditate_proj = proj;
            sub_indx = new Dictionary<int, int>();

            GeometryNode input_prim = cutter;
            if (input_prim == null)
            {
                return;
            }
            // Built from the wizard's duration. Only its installation stage is read below, for the
            // excavation check.
            BoundaryApplicationDuration dur = new BoundaryApplicationDuration(wizard_win.duration_);

            PrimitiveGeomNode input_prim_pr = input_prim as PrimitiveGeomNode;

            //gather connected geometry to input geometry

            BCApplicationWizardParameters cp = wizard_win.params_;
            // spill changes the shadow test below: with spill off, hits on a face's boundary
            // curves also count as shadowing.
            bool cp_spill = cp.spill;

            // Candidates start as every external volume leaf of the graph. Only UsePickedObject
            // narrows them.
            HashSet<GeometryNode> input_geom_nodes = new HashSet<GeometryNode>(canditate_proj.GeomGraph.getExternalVolumeLeaves());
            HashSet<GeometryNode> global_left_overs = new HashSet<GeometryNode>();
            // Picked-object mode keeps the first leaf whose UID matches the picked node and adds
            // its adjacent nodes. The adjacent nodes are still imprinted, but their faces are
            // never selected (see the global_left_overs check below).
            if (cp.bc_application_mode == BCGeometryProjectionMode.UsePickedObject)
            {
                List<GeometryNode> filtered = input_geom_nodes.Where(i => i.UID == wizard_win.picked_geometry_node.UID).ToList();
                if (filtered.Count > 0)
                {
                    GeometryNode max_area = filtered.First();
                    input_geom_nodes.Clear();
                    input_geom_nodes.Add(max_area);
                    global_left_overs = new HashSet<GeometryNode>(JointBlock_Model.Model.AdjacencySearch.GetAdjacentNodes(proj.GeomGraph, max_area, input_prim_pr));

                    foreach (var e in global_left_overs)
                    {
                        input_geom_nodes.Add(e);
                    }
                }
            }
            // Regenerating refreshes the primitive's bounding box before the box-overlap tests
            // below.
            input_prim_pr.CleanEntity.Regen(0);
            imprinted_operand = input_prim_pr;

            List<GeometryNode> imprinted_nodes_pr = new List<GeometryNode>();
            foreach (GeometryNode g in input_geom_nodes)
            {
                GeometryNode input_geometry = g;
                // A surface imprint node is imprinted through its first parent, but the node
                // itself (g) is still the one tested for role and overlap.
                if (g is SurfaceImprintGeometryNode)
                {
                    input_geometry = (g as CAD3DNode).Parents[0] as GeometryNode;
                }

                g.CleanEntity.Regen(0);

                // Construction-role nodes and nodes whose bounding box does not overlap the
                // primitive's are skipped before the imprint.
                if (!(g.Role == CAD3DGraph.CONSTRUCTION_ROLE) && Utility.DoOverlap(g.CleanEntity.BoxMin, g.CleanEntity.BoxMax, input_prim_pr.CleanEntity.BoxMin, input_prim_pr.CleanEntity.BoxMax))
                {
                    bool is_excavation = false;
                    
                    // The excavation check runs only in OnlySelf mode, using the property applied
                    // at the installation stage. Faces of excavated nodes are then not selected.
                    if(wizard_win.params_.bc_application_mode == BCGeometryProjectionMode.OnlySelf)
                    {
                        is_excavation = g.AppliedProperties[dur.InstallationStage] is ExcavationMaterial;
                    }

                    List<int> adjacent_components = null;
                    Tuple<GeometryNode, GeometryNode, Mesh> imprint_results = AuxiliaryImprinter.DoImprint(canditate_proj.GeomGraph, input_prim_pr, input_geometry, ref adjacent_components);
                    // A null first result means the imprint produced nothing for this node, which
                    // then contributes no faces or selected nodes.
                    if (imprint_results.Item1 != null)
                    {
                        imprinted_nodes.Add(input_geometry);

                        GeometryNode imprint = imprint_results.Item1;
                        List<EntityPiece> faces = imprint.Sub.GetFaceEntityPieces();
                        imprinted_nodes_pr.Add(imprint);
                        int prim_face_count = ((input_prim_pr.Entity as Mesh).Triangles).Count();

                        for (int i = 0; i < adjacent_components.Count; i++)
                        {
                            adjacent_components[i] += prim_face_count;
                        }

                        Dictionary<int, int> face_to_comp_imprint = imprint.Sub.FaceToComponentMap;
                        selectedNodes.Add(g);
                        selectedNodes.Add(imprint);
                        selectedNodes.Add(input_prim_pr);

                        // Reads FaceToComponentMap with keys 0..Count-1, matching positions in
                        // `faces`. Only component-0 faces that have an entity are collected, and
                        // only for nodes that are not excavated and not adjacent nodes.
                        for (int i = 0; i < face_to_comp_imprint.Count; ++i)
                        {
                            if (face_to_comp_imprint[i] == 0 && !is_excavation && !global_left_overs.Contains(g))
                            {
                                EntityPiece piece = faces[i];
                                if (piece.Entity != null)
                                {
                                    selectedFaces.Add(piece);
                                }
                            }
                        }

                    }
                }
            }
            // Shadow filter: face i is dropped when the centroid ray of any of its triangles, cast
            // along search_direction, hits another face's region ahead of it. Faces that no ray
            // reaches another face from are kept in this set.
            HashSet<EntityPiece> selected_with_cosnsttruct_in_plane = new HashSet<EntityPiece>();

            List<Tuple<Plane, List<ICurve>, Region>> geom_perimeters = new List<Tuple<Plane, List<ICurve>, Region>>();
            Plane face_plane = null;
            List<ICurve> face_curves = null;
            Region face_region = null;
            // The plane, curves and region of each face are stored per index, so
            // geom_perimeters[j] lines up with selectedFaces[j].
            for (int i = 0; i < selectedFaces.Count; i++)
            {
                Geometer.getFaceGeometry(selectedFaces[i], ref face_plane, ref face_curves, ref face_region);
                geom_perimeters.Add(new Tuple<Plane, List<ICurve>, Region>(face_plane, face_curves, face_region));
            }

            for (int i = 0; i < selectedFaces.Count; i++)
            {
                bool in_bounds = false;
                for (int j = 0; j < selectedFaces.Count; j++)
                {
                    if (i != j)
                    {
                        var face_i = selectedFaces[i].GetUnfilteredFace();
                        Plane face_j_plane = geom_perimeters[j].Item1;
                        foreach (var tri_i in face_i.Item1)
                        {
                            Point3D center = (face_i.Item2[tri_i.V1] + face_i.Item2[tri_i.V2] + face_i.Item2[tri_i.V3]) / 3.0;

                            Vector3D candidate_search_direction = wizard_win.params_.search_direction;

                            Point3D intersection;

                            if (Utility.LinePlaneIntersection(center, center + candidate_search_direction, face_j_plane.Equation, out intersection))
                            {
                                Vector3D intersection_vector = new Vector3D(center, intersection);

                                // A positive dot product means the intersection lies ahead along
                                // the search direction. Hits behind the centroid or on it do not
                                // shadow.
                                double sameDirection = Vector3D.Dot(candidate_search_direction, intersection_vector);
                                if (!cp_spill)
                                {
                                    if (0.0 < sameDirection)
                                    {
                                        if (geom_perimeters[j].Item3.IsPointInside(intersection) || BCApplicationWizard.is_on_side(geom_perimeters[j].Item2, intersection, 0.001))
                                        {
                                            in_bounds = true;
                                            break;
                                        }
                                    }
                                }
                                else
                                {
                                    if (0.0 < sameDirection && geom_perimeters[j].Item3.IsPointInside(intersection))
                                    {
                                        in_bounds = true;
                                        break;
                                    }
                                }
                            }
                        }
                        if (in_bounds)
                        {
                            break;
                        }
                    }
                }
                if (!in_bounds)
                {
                    selected_with_cosnsttruct_in_plane.Add(selectedFaces[i]);
                }
            }

            // include whatever is in the border bounding box

            List<Point3D> ss = new List<Point3D>();
            // The kept faces' vertices define a bounding box. The loop below adds back any
            // selected face whose triangle centroids all lie inside it, and the HashSet prevents
            // duplicates.
            foreach (var pi in selected_with_cosnsttruct_in_plane)
            {
                var utr = pi.GetUnfilteredFace();
                foreach (var t in utr.Item1)
                {
                    ss.Add(utr.Item2[t.V1]);
                    ss.Add(utr.Item2[t.V2]);
                    ss.Add(utr.Item2[t.V3]);
                }
            }

            Point3D border_bb_min = new Point3D();
            Point3D border_bb_max = new Point3D();
            Utility.BoundingBox(ss, out border_bb_min, out border_bb_max);

            foreach (var f in selectedFaces)
            {
                var face = f.GetUnfilteredFace();
                bool bb_in = true;
                foreach (var tri in face.Item1)
                {
                    Point3D center = (face.Item2[tri.V1] + face.Item2[tri.V2] + face.Item2[tri.V3]) / 3.0;

                    // One centroid outside the box is enough to exclude the face, so the loop
                    // stops at the first miss.
                    bb_in &= Utility.IsPointInside(center, border_bb_min, border_bb_max);

                    if (!bb_in)
                    {
                        break;
                    }
                }

                if (bb_in)
                {
                    selected_with_cosnsttruct_in_plane.Add(f);
                }
            }

            // From here on, selectedFaces and every index into it refer to this filtered list.
            selectedFaces = selected_with_cosnsttruct_in_plane.ToList();

            // If no face survives, the primitive is removed from the graph and the operation
            // reset. The method returns with the empty pattern_points and sub_indx set at the
            // start.
            if (selectedFaces.Count < 1)
            {
                proj.ActiveOperation = "Idle";
                canditate_proj.GeomGraph.removeSubTreeFromGraph(input_prim_pr);
                return;
            }

            // Starts from the wizard's preview points. Indices into this list are the keys of
            // sub_indx in the non-parametrized branch.
            pattern_points = new List<Point3D>(wizard_win.bolt_preview_points);
            geom_perimeters.Clear();
            for (int i = 0; i < selectedFaces.Count; i++)
            {
                Geometer.getFaceGeometry(selectedFaces[i], ref face_plane, ref face_curves, ref face_region);
                geom_perimeters.Add(new Tuple<Plane, List<ICurve>, Region>(face_plane, face_curves, face_region));
            }

            List<Point3D> results_pr = new List<Point3D>();
            int index_tracker = 0;
            // Each preview point is cast along conter_serach_direction onto the first face whose
            // region contains the hit. It is then refined to a hit on one of that face's mesh
            // triangles. Keys follow point positions, so misses leave gaps: for 4 points where
            // point 2 hits nothing, sub_indx is {0:f0, 1:f1, 3:f3}.
            if (wizard_win.params_.bc_spacing_mode != BCGeometrySpacingMode.BoltParametrizationMode)
            {
                for (int j = 0; j < pattern_points.Count; j++)
                {
                    Point3D p_pr = pattern_points[j];
                    for (int i = 0; i < selectedFaces.Count; i++)
                    {
                        Plane plane_pr = geom_perimeters[i].Item1;
                        Point3D pr_intersection;
                        Point3D p_pr_1 = p_pr;
                        Vector3D candidate_search_direction_pr = wizard_win.params_.conter_serach_direction;
                        if (Utility.LinePlaneIntersection(p_pr_1, p_pr_1 + candidate_search_direction_pr, plane_pr.Equation, out pr_intersection))
                        {
                            Vector3D intersection_vector = new Vector3D(p_pr_1, pr_intersection);

                            double sameDirection = Vector3D.Dot(candidate_search_direction_pr, intersection_vector);
                            // Allows a hit on the start point itself (a dot product of about 0),
                            // within a small tolerance.
                            if (sameDirection >= -1e-10)
                            {
                                if (geom_perimeters[i].Item3.IsPointInside(pr_intersection) || geom_perimeters[i].Item3.IsPointOnContour(pr_intersection, 1e-8))
                                {
                                    Mesh faceMesh = selectedFaces[i].Entity as Mesh;
                                    if (faceMesh != null)
                                    {
                                        Point3D[] vertices = faceMesh.Vertices;

                                        IndexTriangle[] tris = faceMesh.Triangles;

                                        bool point_belongs_to_tris = false;
                                        if (tris != null)
                                        {
                                            for (int t = 0; t < tris.Length; t++)
                                            {
                                                IndexTriangle tri = tris[t];
                                                // Each triangle becomes a closed three-sided region,
                                                // whose plane gives the exact hit on that triangle.
                                                Region single_tri_region = new Region(new LinearPath(new Point3D[] { vertices[tri.V1], vertices[tri.V2], vertices[tri.V3], vertices[tri.V1] }));
                                                Point3D triIntersection;
                                                Utility.LinePlaneIntersection(p_pr_1, p_pr_1 + candidate_search_direction_pr, single_tri_region.Plane.Equation, out triIntersection);
                                                if (single_tri_region.IsPointInside(triIntersection) || single_tri_region.IsPointOnContour(pr_intersection, 1e-8))
                                                {
                                                    // The point is moved to the triangle hit, and the
                                                    // search for this point stops at the first face that
                                                    // yields one.
                                                    p_pr_1.X = triIntersection.X;
                                                    p_pr_1.Y = triIntersection.Y;
                                                    p_pr_1.Z = triIntersection.Z;

                                                    point_belongs_to_tris = true;
                                                    break;
                                                }
                                            }
                                        }
                                        if (point_belongs_to_tris)
                                        {
                                            results_pr.Add(p_pr_1);
                                            sub_indx[j] = i;
                                            index_tracker++;
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                return;
            }

            // Parametrization mode: the wizard's start and end points are projected onto the
            // faces, with a 0.1 contour tolerance, and are written back to the wizard. A FillFace
            // pattern is then generated along the start-to-end path.
            if (wizard_win.params_.bc_spacing_mode == BCGeometrySpacingMode.BoltParametrizationMode)
            {
                geom_perimeters.Clear();
                for (int j = 0; j < selectedFaces.Count; j++)
                {
                    Geometer.getFaceGeometry(selectedFaces[j], ref face_plane, ref face_curves, ref face_region);
                    geom_perimeters.Add(new Tuple<Plane, List<ICurve>, Region>(face_plane, face_curves, face_region));
                }

                Point3D spString = wizard_win.parametrization_start;
                int spFound = 0;
                for (int j = 0; j < selectedFaces.Count; j++)
                {
                    Plane plane = geom_perimeters[j].Item1;
                    Point3D p = spString;
                    Point3D intersection;
                    Vector3D direction = wizard_win.params_.conter_serach_direction;
                    if (Utility.LinePlaneIntersection(p, p + direction, plane.Equation, out intersection))
                    {
                        Vector3D intersectionV = new Vector3D(p, intersection);

                        double sameDirectionS = Vector3D.Dot(direction, intersectionV);
                        if (sameDirectionS >= -1e-10)
                        {
                            if (geom_perimeters[j].Item3.IsPointInside(intersection) || geom_perimeters[j].Item3.IsPointOnContour(intersection, 0.1))
                            {
                                spString.X = intersection.X;
                                spString.Y = intersection.Y;
                                spString.Z = intersection.Z;
                                wizard_win.parametrization_start = new Point3D(spString.X, spString.Y, spString.Z);
                                spFound++;
                                break;
                            }
                        }
                    }
                }
                Point3D epString = wizard_win.parametrization_end;
                for (int j = 0; j < selectedFaces.Count; j++)
                {
                    Plane plane = geom_perimeters[j].Item1;
                    Point3D p = epString;
                    Point3D intersection;
                    Vector3D direction = wizard_win.params_.conter_serach_direction;
                    if (Utility.LinePlaneIntersection(p, p + direction, plane.Equation, out intersection))
                    {
                        Vector3D intersectionV = new Vector3D(p, intersection);

                        double sameDirectionS = Vector3D.Dot(direction, intersectionV);
                        if (sameDirectionS >= -1e-10)
                        {
                            if (geom_perimeters[j].Item3.IsPointInside(intersection) || geom_perimeters[j].Item3.IsPointOnContour(intersection, 0.1))
                            {
                                epString.X = intersection.X;
                                epString.Y = intersection.Y;
                                epString.Z = intersection.Z;
                                wizard_win.parametrization_end = new Point3D(epString.X, epString.Y, epString.Z);
                                spFound++;
                                break;
                            }
                        }
                    }
                }

                // Both path points must land on a face. Otherwise the method returns after the
                // message, with sub_indx still empty, so the caller's emptiness check rejects the
                // result.
                if (spFound != 2)
                {
                    MessageBox.Show("Did not find path points");
                    return;
                }

                BoltApplicationProperties col = new BoltApplicationProperties();
                col.Orientation = BoltApplicationProperties.OrientationType.CustomDirection;
                col.vector = new Vector3D(0, 0, 1);
                col.Length = 50;
                col.AutoRemoveInExcavated = false;
                col.UseSecondary = false;
                col.IsPattern = true;
                col.HorizontalOffset = 0;
                col.VerticalOffset = 0;
                col.VerticalSpacing = 1;
                col.HorizontalSpacing = 1;
                col.HorizontalRows = int.MaxValue;
                col.VerticalRows = int.MaxValue;
                List<Point3D> initial = new List<Point3D>();
                initial.Add(wizard_win.parametrization_start);
                initial.Add(wizard_win.parametrization_end);
                col.PrimaryPath = new LinearPath(initial);
                col.FlipOrientation = true;

                LinearPath 
                    origPrimary = new LinearPath(initial);

                // The pattern is generated over the filtered faces, and the line from start to end
                // serves as the primary path.
                PatternApplication applier = new PatternApplication(selectedFaces);

                // create point spec
                PatternSpecification point_spec = new PatternSpecification();
                point_spec.Type = PatternSpecification.PatternType.Ordinary1Dimension;
                point_spec.HorizontalOffset = 0;
                point_spec.VerticalOffset = 0;
                point_spec.VerticalSpacing = (wizard_win.bolt_application_prop as PatternedLineElementProperty).VerticalSpacing;
                point_spec.HorizontalSpacing = (wizard_win.bolt_application_prop as PatternedLineElementProperty).HorizontalSpacing;
                point_spec.HorizontalRows = int.MaxValue;
                point_spec.VerticalRows = int.MaxValue;

                string errorMessage;
                // A configuration error is shown but does not stop pattern creation.
                applier.ConfigurePrimary(origPrimary, out errorMessage);

                if (!string.IsNullOrEmpty(errorMessage))
                {
                    MessageBox.Show(errorMessage);
                }

                PatternSpecification pattern_spec = col.ConvertToPatternSpecification();
                pattern_spec.HorizontalSpacing = (wizard_win.bolt_application_prop as PatternedLineElementProperty).HorizontalSpacing;
                pattern_spec.VerticalSpacing = (wizard_win.bolt_application_prop as PatternedLineElementProperty).VerticalSpacing;
                pattern_spec.Type = PatternSpecification.PatternType.FillFace;
                applier.CreatePattern(pattern_spec);

                // On success the applier's vertices replace pattern_points, and its own
                // point-to-piece map replaces sub_indx.
                if (applier.Pattern != null && applier.Pattern.Vertices.Count() != 0)
                {
                    List<Point3D> all_points = applier.Pattern.Vertices.ToList();

                    pattern_points = all_points;
                    sub_indx = applier.PointIndexToPieceIndex;
                    return;
                }
                else
                {
                    // Fallback: each preview point is projected onto the first face it hits along
                    // conter_serach_direction, as in the non-parametrized branch.
                    MessageBox.Show("parametrization failed. Will do equal spaced.");
                    foreach (var patternPoint in pattern_points)
                    {
                        for (int i = 0; i < selectedFaces.Count; i++)
                        {
                            Plane plane = geom_perimeters[i].Item1;
                            Point3D intersection;
                            Point3D p = patternPoint;
                            Vector3D direction = wizard_win.params_.conter_serach_direction;
                            if (Utility.LinePlaneIntersection(p, p + direction, plane.Equation, out intersection))
                            {
                                Vector3D intersectionV = new Vector3D(p, intersection);

                                double sameDirectionS = Vector3D.Dot(direction, intersectionV);
                                if (sameDirectionS >= -1e-10)
                                {
                                    if (geom_perimeters[i].Item3.IsPointInside(intersection) || geom_perimeters[i].Item3.IsPointOnContour(intersection, 0.1))
                                    {
                                        patternPoint.X = intersection.X;
                                        patternPoint.Y = intersection.Y;
                                        patternPoint.Z = intersection.Z;
                                        results_pr.Add(patternPoint);

                                        // Keyed by the point's index in pattern_points, as in
                                        // equal-spacing mode, so the keys can have gaps.
                                        sub_indx[index_tracker] = i;
                                        break;
                                    }
                                }
                            }
                        }
                        // Advances once per preview point, hit or not, so the index matches the
                        // point's position in pattern_points.
                        index_tracker++;
                    }
                }
            }
        }

        /// <summary>
        /// Keeps one AddBoltsWindow per project in the inherited _collections dictionary.
        /// </summary>
        public class BoltWindowCollection : ProjectToWindowDictionary<AddBoltsWindow>
        {
            /// <summary>
            /// Returns the project's existing window when there is one, and otherwise constructs
            /// and registers a new one from the arguments. If _collections is null, nothing is
            /// created and null is returned.
            /// </summary>
            public AddBoltsWindow AddWindow(CAD3DProject proj, IMaterialsLibraryProvider materialsLibraryProvider, IBoltActionProvider boltProvider, bool designStandardsInUse, Vector3D offset, BoltApplicationProperties boltAppProps, List<EntityPiece> pieces, string previewLayerName, bool isStaging, bool editmode = false)
            {
                AddBoltsWindow win = null;
                if (this._collections != null)
                {
                    this._collections.TryGetValue(proj, out win);

                    if (win == null)
                    {
                        win = new AddBoltsWindow(Application.Current.MainWindow, offset, proj, materialsLibraryProvider, boltProvider, designStandardsInUse, boltAppProps, pieces, previewLayerName, isStaging, editmode);

                        this._collections.Add(proj, win);
                    }
                }

                return win;
            }
        }
    }
}
