/*
 * Opens the property-definition windows for bolts, shotcrete, joints, synthetic joints and
 * measured joints, and turns each accepted window into undoable actions on the project's
 * UndoRedoManager. Most launchers follow one pattern: set the project's ActiveOperation, gather
 * the project's used properties of the target type, build a GenericPropertyWindow whose user
 * control view models are keyed by control type, hook a Closing handler, then show the window.
 * Changes are committed only in the Closing handler, and only when the window's ModelessResult is
 * true. After that, ActiveOperation is reset and any PropertyDataCommandArgs is filled in and
 * signalled through Done. The measured-joint helpers read selected joint IDs from an
 * ISelectableMeasuredJointsView and map them to joint properties through the joint provider.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using System.Windows.Data;


using devDept.Geometry;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Eyeshot.Translators;

using RFC;
using RFC.GenericViewModel;
using JointGenerator;

using JointBlock_Model;
using JointBlock_UI.View;
using JointBlock_UI.ViewModel;
using System.Collections.ObjectModel;

namespace JointBlock_UI.CommandEvents
{
    /// <summary>
    /// Every member below is static, so callers use the helpers without an instance. The
    /// constructor only passes the workspace on to RFC.CommandList.
    /// </summary>
    public abstract class PropertyCommands : RFC.CommandList
    {
        /// <summary>
        /// These strings serve both as window titles and as the value written to ActiveOperation
        /// while a window is open. Editing one changes both what the user sees and what code
        /// comparing ActiveOperation will match.
        /// </summary>
        public const string DEFINE_BOLT_PROPERTIES_OP = "Define Bolt Properties";
        public const string DEFINE_SHOTCRETE_PROPERTIES_OP = "Define Shotcrete Properties";
        public const string DEFINE_JOINT_PROPERTIES_OP = "Define Joint Properties";
        public const string DEFINE_MEASURED_JOINTS_OP = "Define Measured Joints";
        public const string DEFINE_SYNTHETIC_JOINT_PROPERTIES_OP = "Define Synthetic Joint Properties";
        public const string ASSIGN_JOINT_PROP_MEASURED_JOINTS_OP = "Assign Joint Property to Measured Joints";
        public PropertyCommands(RFC.Workspace ws) : base(ws) { }
        /// <summary>
        /// Queues, rather than performs, the assignment of selectedProp to geometryNode. An
        /// ApplyPropertyAction is added to the parent action's PostActions, so it only runs as part
        /// of that parent once the parent is handed to the undo manager. Nothing is added when
        /// geometryNode is null. The assignment targets only the first stage of the project, never
        /// all stages.
        /// </summary>
        public static void AddPostActionPropertyAssignment(RFC.UndoableAction action, RFC.StagedProject proj, RFC.GeometryNode geometryNode, RFC.PropertyData selectedProp)
        {
            if (geometryNode != null)
            {
                // FirstOrDefault yields null for a project with no stages, and that null is still
                // added to the stage list.
                RFC.Stage stage = proj.Stages.FirstOrDefault();
                List<RFC.Stage> selectedStages = new List<RFC.Stage>();
                selectedStages.Add(stage);
                List<Tuple<RFC.GeometryNode, RFC.PropertyData>> geomNodePropPairs = new List<Tuple<RFC.GeometryNode, RFC.PropertyData>>
                        {
                            new Tuple<RFC.GeometryNode, RFC.PropertyData>(geometryNode, selectedProp)
                        };
                RFC.UndoableAction applyPropAction = new ApplyPropertyAction(selectedStages, geomNodePropPairs);
                action.PostActions.Add(applyPropAction);
            }
        }

        /// <summary>
        /// Setup the Bolt Properties Window and its associated ViewModel
        /// </summary>
        /// <param name="bpucvm"> The Bolt Property UCVM view model. Used as an out parameter as the view requires
        /// being set up from the world window thread</param>
        public static GenericPropertyWindow SetupBoltPropertiesWindow(
                                        out BoltPropertyUCVM bpucvm,
                                        CAD3DProject proj,
                                        IMaterialsLibraryProvider materialsLibraryProvider,
                                        IBoltPropertiesLibraryProvider boltPropertiesLibraryProvider,
                                        bool designStandardsInUse,
                                        RFC.Workspace workspaceContext,
                                        BoltDataLE specificProperty)
        {
            // These are the bolt properties already in use in the project. The window receives
            // them alongside the library view, presumably so it can account for properties
            // referenced by the model.
            List<BlockJointBoltData> existingBolts = proj.UsedProperties.OfType<BlockJointBoltData>().ToList();
            Dictionary<Type, ViewModelBase> userControlVMsUsed = new Dictionary<Type, ViewModelBase>();

            // The view model is built before the window exists, so its parent is null here and is
            // set once the window has been created.
            bpucvm = new BoltPropertyUCVM(null, proj, materialsLibraryProvider, boltPropertiesLibraryProvider, designStandardsInUse,
                                                                            proj.UsedProperties, specificProperty);
            // GenericPropertyWindow looks up a control's view model by the control's Type, so the
            // key must match the user control type passed to the window constructor.
            userControlVMsUsed.Add(typeof(BoltPropertyUC), bpucvm);

            // GetDefaultView returns the collection view that WPF shares among all bindings to
            // this same library collection, so current-item and sort state are shared with them.
            ICollectionView collView = CollectionViewSource.GetDefaultView(boltPropertiesLibraryProvider.BoltPropertiesLibrary);
            GenericPropertyWindow boltWin = new GenericPropertyWindow(
                                                                               Application.Current.MainWindow,
                                                                               proj,
                                                                               collView,
                                                                               typeof(BoltDataLE),
                                                                               specificProperty,
                                                                               existingBolts,
                                                                               false,
                                                                               false,
                                                                               userControlVMsUsed,
                                                                               typeof(BoltPropertyUC),
                                                                               false,
                                                                               850, 650,
                                                                               true);
            // The title doubles as the operation name, as with the constant used for
            // ActiveOperation.
            boltWin.Title = DEFINE_BOLT_PROPERTIES_OP;
            // This closes the loop left open at construction: the view model now points back at
            // its hosting window.
            bpucvm.parent = boltWin;
            boltWin.userControlContentVisible = true;
            // The window is registered with the workspace for this project before it is shown. The
            // caller still decides how the window is shown.
            workspaceContext.AddModelessWindow(proj, boltWin);
            // New entries created from the window go through the bolt data type's own handler,
            // which makes it responsible for initialising a new bolt.
            boltWin.addNewHandler += BlockJointBoltData.addBoltHandler;
            return boltWin;
        }


        /// <summary>
        /// This is the interactive bolt editor. It shows the window, then commits the edits in one
        /// undo step when the user accepts. The returned value is the window's ModelessResult read
        /// after ShowDialog returns, so it reflects how the user closed the window.
        /// </summary>
        protected static bool LaunchBoltPropertiesDialog(RFC.Workspace workspaceContext,
                                    CAD3DProject proj,
                                    IMaterialsLibraryProvider materialsLibraryProvider,
                                    IBoltActionProvider boltProvider,
                                    bool designStandardInUse,
                                    BoltDataLE specificProperty = null)
        {

            // ActiveOperation is set before the window is built. The Closing handler below always
            // sets it to Idle, whatever its earlier value was.
            proj.ActiveOperation = DEFINE_BOLT_PROPERTIES_OP;

            // With no explicit property, the window opens on the bolt property the user last
            // selected in the project, if any. The cast requires that stored value to be a
            // BlockJointBoltData or null.
            if(specificProperty == null)
            {
                specificProperty = (BlockJointBoltData)proj.GetLastSelectedProperty(typeof(BlockJointBoltData));
            }

            BoltPropertyUCVM bpucvm;
            GenericPropertyWindow win = SetupBoltPropertiesWindow(out bpucvm,
                                                        proj,
                                                        materialsLibraryProvider,
                                                        boltProvider,
                                                        designStandardInUse,
                                                        workspaceContext,
                                                        specificProperty);

            // Lambda function to handle the closing event and act upon it
            win.Closing += (object sender, CancelEventArgs args) =>
            {
                // ModelessResult false (cancel) skips all commits. Only the operation reset below
                // still runs.
                if (win.ModelessResult)
                {
                    // Two action lists are combined into one MultipleUndoableActions so that a
                    // single undo reverts both of them. One list holds the user-defined support
                    // functions gathered by the view model. The other holds the redefinition of
                    // the bolt property list taken from the window.
                    MultipleUndoableActions multiAction = new MultipleUndoableActions(DEFINE_BOLT_PROPERTIES_OP,
                        new List<UndoableAction>() { new DefineUserDefinedSupportFunctionsAction(boltProvider, bpucvm.UserDefSupports) },
                        new List<UndoableAction>() { new DefinePropertiesAction(proj, win.PropertyList, "Bolt Property", typeof(BlockJointBoltData))});
                    // A failed DoAction only produces a message. The window still closes and the
                    // operation still resets.
                    if (!proj.UndoRedoManager.DoAction(multiAction))
                    {
                        MessageBox.Show("Error defining bolts." + "\n\n");
                    }
                }
                // Bolts always reset the operation to Idle. The shotcrete and joint
                // paths restore the previous value instead.
                proj.ActiveOperation = "Idle";
            };

            win.ShowDialog();
            return win.ModelessResult;
        }

        /// <summary>
        /// Returns false at once when the project or the shotcrete provider is null, and no window
        /// is shown. Otherwise it shows a modal shotcrete editor and returns the window's
        /// ModelessResult once it closes. When args is given, the caller is also notified through
        /// args.Done from inside the Closing handler.
        /// </summary>
        public static bool DefineShotcreteProperties(CAD3DProject proj,
                                                            IShotcreteActionProvider shotcreteProvider,
                                                            RFC.Workspace ws,
                                                            PropertyDataCommandArgs args = null, 
                                                            PropertyData specificProperty = null)
        {
            if (proj == null || shotcreteProvider == null)
            {
                return false;
            }
            // store a copy of the ActiveOperation prior to adding a shotcrete so that it may remain unchanged.
            string PrevActionOperation = shotcreteProvider.ActiveOperation;
            // The previous value is read through the provider, while the Closing handler writes it
            // back to proj.ActiveOperation.
            shotcreteProvider.ActiveOperation = DEFINE_SHOTCRETE_PROPERTIES_OP;
            // This is the set of shotcrete properties currently used by the project. It is handed
            // to the window together with the library view.
            List<ShotcreteData> existingShotcretes = proj.UsedProperties.OfType<ShotcreteData>().ToList();
            Dictionary<Type, ViewModelBase> userControlVMsUsed = new Dictionary<Type, ViewModelBase>();

            // The view model gets the project's units. Its second argument is null here, as with
            // the other property view models in this file.
            ShotcretePropertyUCVM shotcreteUCVM = new ShotcretePropertyUCVM(units: proj.Units, null);
            userControlVMsUsed.Add(typeof(ShotcretePropertyUC), shotcreteUCVM);

            ICollectionView collView = CollectionViewSource.GetDefaultView(shotcreteProvider.ShotcretePropertiesLibrary);

            GenericPropertyWindow win = new GenericPropertyWindow(Application.Current.MainWindow,
                                                                         proj,
                                                                         collView,
                                                                         typeof(ShotcreteData),
                                                                         specificProperty,
                                                                         existingShotcretes,
                                                                         false,
                                                                         false,
                                                                         userControlVMsUsed,
                                                                         typeof(ShotcretePropertyUC),
                                                                         false,
                                                                         600, 300,
                                                                         true);
            // The window is configured and registered with the workspace before any event handlers
            // are attached.
            win.Title = DEFINE_SHOTCRETE_PROPERTIES_OP;
            win.userControlContentVisible = true;
            ws.AddModelessWindow(proj, win);
            win.addNewHandler += ShotcreteData.addShotcreteHandler;

            win.Closing += (object sender, CancelEventArgs cancelArgs) =>
            {
                if (win.ModelessResult)
                {
                    // All of the window's property list is submitted as one
                    // DefinePropertiesAction, so the whole edit session becomes one undo step.
                    DefinePropertiesAction action = new DefinePropertiesAction(proj, win.PropertyList, "Shotcrete Property", typeof(ShotcreteData));
                    if (!proj.UndoRedoManager.DoAction(action))
                    {
                        MessageBox.Show("Error defining shotcrete properties." + "\n\n");
                    }
                }
                // The operation is restored on both accept and cancel, because this line is
                // outside the ModelessResult check.
                proj.ActiveOperation = PrevActionOperation;
                // Every field of args is filled in before Done raises its notification, so
                // listeners see the final values. On cancel, PropertyDataListEdited and CommandOK
                // are both false, but SelectedPropertyData still holds whatever the window had
                // selected.
                if(args != null)
                {
                    args.SelectedPropertyData = win.selectedProp;
                    args.PropertyDataListEdited = win.ModelessResult;
                    args.CommandOK = win.ModelessResult;
                    args.Done();
                }
            };

            win.ShowDialog();
            return win.ModelessResult;
        }

        /// <summary>
        /// This works like the shotcrete launcher, but for joint properties. It also supports an
        /// optional statistics sub-dialog, and it returns the window's final selection through
        /// newSelectedProperty.
        /// </summary>
        public static bool DefineJointProperties(CAD3DProject proj, 
                                                    IJointActionProvider jointProvider,
                                                    bool isProbabilistic,
                                                    RFC.Workspace ws, 
                                                    out PropertyData newSelectedProperty,
                                                    PropertyDataCommandArgs args = null, 
                                                    PropertyData specificProperty = null)
        {
            // The out parameter is set first so that it holds null when the method returns early
            // on a null argument.
            newSelectedProperty = null;
            if (proj == null || jointProvider == null)
            {
                return false;
            }
            // store a copy of the ActiveOperation prior to adding a joint so that it may remain unchanged.
            string PrevActionOperation = jointProvider.ActiveOperation;
            jointProvider.ActiveOperation = DEFINE_JOINT_PROPERTIES_OP;
            List<JointData> existingJoints = proj.UsedProperties.OfType<JointData>().ToList();
            Dictionary<Type, ViewModelBase> userControlVMsUsed = new Dictionary<Type, ViewModelBase>();

            JointPropertyUCVM jointUCVM = new JointPropertyUCVM(units: proj.Units, null);

            userControlVMsUsed.Add(typeof(JointPropertyUC), jointUCVM);
            // This window binds its user control by property name instead of taking a single
            // control type: the "Strength" property is shown with JointPropertyUC. That is why
            // this constructor call uses a different parameter order from the other windows.
            Dictionary<string, Type> propertyNamesToBoundUserControls = new Dictionary<string, Type>();
            propertyNamesToBoundUserControls.Add("Strength", typeof(JointPropertyUC));

            // Unlike the other launchers, this builds a new CollectionView over the library
            // instead of using the shared default view. Its current item and filtering are
            // therefore independent of other bindings to the joint library.
            ICollectionView collView = new CollectionView(jointProvider.JointPropertiesLibrary);

            GenericPropertyWindow win = new GenericPropertyWindow(Application.Current.MainWindow,
                                                                         proj,
                                                                         collView,
                                                                         typeof(JointData),
                                                                         propertyNamesToBoundUserControls,
                                                                         specificProperty,
                                                                        existingJoints,
                                                                         false,
                                                                         false,
                                                                         userControlVMsUsed,
                                                                         false,
                                                                         850, 600,
                                                                         true);
            win.Title = DEFINE_JOINT_PROPERTIES_OP;
            win.userControlContentVisible = true;
            ws.AddModelessWindow(proj, win);
            win.addNewHandler += JointData.addJointHandler;
            // The statistics button is shown only for probabilistic analysis. Its handler is
            // attached regardless of that.
            win.ShowStatisticsButton = isProbabilistic;
            win.statisticsButtonEvent += () =>
            {
                // The statistics settings take the window's working list plus the joint properties
                // the project already uses. Non-joint properties are filtered out with the
                // JointData type test.
                StatisticsPropertyUCVM_Settings settings = new StatisticsPropertyUCVM_Settings(proj as IPropertyProject, win.PropertyList,
                                                proj.UsedProperties.Cast<PropertyData>().Where(x => x is JointData).ToList(), "Define Joint Statistics");

                // The statistics dialog is owned by the property window, not the main window, so
                // it stacks on top of the editor that launched it.
                StatisticsPropertyList3DUCVM spucvm = new StatisticsPropertyList3DUCVM(win, settings);
                spucvm.Closing += (sender, cancelArgs) =>
                {
                    if (spucvm.DialogResult)
                    {
                        // An accepted statistics dialog only replaces the editor's working list.
                        // Nothing reaches the undo manager until the joint window itself closes
                        // with ModelessResult true.
                        win.SetNewPropertyList(spucvm.PropertyList);
                    }
                };

                (Application.Current as RFCApp).DialogLauncher.ShowDialog(spucvm, true, false, win);
            };

            win.Closing += (object sender, CancelEventArgs cancelArgs) =>
            {
                if (win.ModelessResult)
                {
                    DefinePropertiesAction action = new DefinePropertiesAction(proj, win.PropertyList, "Joint Property", typeof(JointData));
                    if (!proj.UndoRedoManager.DoAction(action))
                    {
                        MessageBox.Show("Error defining joint properties." + "\n\n");
                    }
                    // The overlay table is signalled whenever the window is accepted, including
                    // when DoAction reported a failure.
                    jointProvider.SignalJointOverlayTableUpdate();
                }
                proj.ActiveOperation = PrevActionOperation;
                if (args != null)
                {
                    args.SelectedPropertyData = win.selectedProp;
                    args.PropertyDataListEdited = win.ModelessResult;
                    args.CommandOK = win.ModelessResult;
                    args.Done();
                }
            };
            win.ShowDialog();

            // The selection is read after ShowDialog has returned, so it is the selection the
            // window held when it closed.
            newSelectedProperty = win.selectedProp;
            return win.ModelessResult;
        }

        /// <summary>
        /// Opens the window to define synthetic joint properties and returns the data.
        /// </summary>
        /// <param name="isProbabilistic"> Set to true if probabilistic analysis, false if limit equilibrium. Enables statistics button.</param>
        public static bool DefineSyntheticJoints(CAD3DProject proj, RFC.Workspace ws, IJointActionProvider jointProvider, 
                                                        bool isProbabilistic, out PropertyData selectedProperty,
                                                        PropertyDataCommandArgs args = null, 
                                                        PropertyData specificProperty = null,
                                                        GeometryNode geometryNode = null)
        {
            // Only proj is checked here. Unlike the joint launcher, this one does not return early
            // when the provider is null.
            selectedProperty = null;
            if (proj == null)
            {
                return false;
            }
            // store a copy of the ActiveOperation prior to adding a joint so that it may remain unchanged.
            string PrevActionOperation = proj.ActiveOperation;
            proj.ActiveOperation = DEFINE_SYNTHETIC_JOINT_PROPERTIES_OP;
            List<SyntheticJointData> existingSynthJoints = proj.UsedProperties.OfType<SyntheticJointData>().ToList();
            Dictionary<Type, ViewModelBase> userControlVMsUsed = new Dictionary<Type, ViewModelBase>();

            // The same joint provider is passed in two argument positions. specificProperty lets
            // the view model start on a particular synthetic joint.
            SyntheticJointDataUCVM syntheticJointDataUCVM = new SyntheticJointDataUCVM(proj: proj, jointProvider, isProbabilistic, specificProperty, jointProvider);

            userControlVMsUsed.Add(typeof(SyntheticJointDataUC), syntheticJointDataUCVM);

            // The window lists the provider's synthetic joint definitions through their shared
            // default view.
            ICollectionView collView = CollectionViewSource.GetDefaultView(jointProvider.SyntheticJointDatas);

            GenericPropertyWindow syntheticWin = new GenericPropertyWindow(Application.Current.MainWindow,
                                                                         proj,
                                                                         collView,
                                                                         typeof(SyntheticJointData),
                                                                         specificProperty,
                                                                         existingSynthJoints,
                                                                         false,
                                                                         false,
                                                                         userControlVMsUsed,
                                                                         typeof(SyntheticJointDataUC),
                                                                         false,
                                                                         700, 550,
                                                                         true);
            syntheticWin.Title = DEFINE_SYNTHETIC_JOINT_PROPERTIES_OP;
            // This note is shown above the editor to explain how synthetic distributions are used.
            syntheticWin.noteContent = "Note: Synthetic Joint Property distributions are used to sample and create a single realization of the joint orientation and location along a traverse.";
            syntheticWin.noteVisible = true;
            syntheticWin.userControlContentVisible = true;
            ws.AddModelessWindow(proj, syntheticWin);
            syntheticWin.addNewHandler += SyntheticJointData.addSyntheticJointHandler;
            // This handler backs the custom "Import From Dips" button. It first builds an import
            // view model in the project's units, then loads data into a copy of the window's
            // current list. That copy is installed as the window's new list, so whatever the
            // loader adds to it appears in the editor. The selection changes only when the loader
            // returns a property.
            Action importJointsCommand = () =>
            {
                ImportFromDipsSyntheticJointsVM vm = SyntheticJointsWindowVM.ImportFromDips(proj.Units);
                List<PropertyData> curproplist = syntheticWin.PropertyList.ToList();
                PropertyData spreadsheetSelectedJoint = SyntheticJointsWindowVM.LoadDataFromDips(proj, vm, curproplist);
                syntheticWin.SetNewPropertyList(curproplist);
                if(spreadsheetSelectedJoint != null)
                {
                    syntheticWin.selectedProp = spreadsheetSelectedJoint;
                }
            };

            // The custom button is wired after the handler is built. The last three arguments are
            // the button's label, icon key and tooltip text, in that order.
            syntheticWin.SetUseCustomButton(importJointsCommand, "Import From Dips...", "DipsIcon", "Import From Dips");

            syntheticWin.Closing += (object sender, CancelEventArgs cancelArgs) =>
            {
                if (syntheticWin.ModelessResult)
                {
                    DefinePropertiesAction action = new DefinePropertiesAction(proj, syntheticWin.PropertyList, SyntheticJointData.PROPERTY_TYPE_STRING, typeof(SyntheticJointData));
                    // The property assignment must be attached before DoAction, because
                    // post-actions are read from the action when it runs. When geometryNode is
                    // null, nothing is attached and only the property list is redefined.
                    AddPostActionPropertyAssignment(action, proj, geometryNode, syntheticWin.selectedProp);
                    if (!proj.UndoRedoManager.DoAction(action))
                    {
                        MessageBox.Show("Error defining synthetic joint properties." + "\n\n");
                    }
                    jointProvider.SignalJointOverlayTableUpdate();
                }
                proj.ActiveOperation = PrevActionOperation;
                if (args != null)
                {
                    args.SelectedPropertyData = syntheticWin.selectedProp;
                    args.PropertyDataListEdited = syntheticWin.ModelessResult;
                    args.CommandOK = syntheticWin.ModelessResult;
                    args.Done();
                }
            };
            syntheticWin.ShowDialog();
            // As in the joint launcher, the selection is read after the modal window has closed.
            selectedProperty = syntheticWin.selectedProp;
            return syntheticWin.ModelessResult;
        }

        /// <summary>
        /// Opens the measured-joints editor without blocking. Acceptance is handled later by the
        /// Closing handler, which stores the serialized spreadsheet on the first measured joint
        /// entry and commits it through AddEditMeasuredJointAction.
        /// </summary>
        public static bool DefineMeasuredJoints(CAD3DProject proj, IJointActionProvider jointProvider, ISelectableMeasuredJointsView measuredJointsNodeView)
        {
            ObservableCollection<MeasuredJointData> measuredJointDataList = new ObservableCollection<MeasuredJointData>();

            IList<MeasuredJointData> providedMeasuredJointData = jointProvider.MeasuredJointDatas;
            // When the geometry graph already holds a MeasuredJointsNode, the provider's measured
            // data is passed through Clone() before it goes into the editor. Otherwise one default
            // entry, "Measured Joint 1", is created with the first default colour, because index 0
            // is passed to getDefaultPropertyColor.
            if (proj.GeomGraph.GeometryNodes.Any(x => x is JointBlock_Model.Model.MeasuredJointsNode))
            {
                foreach (MeasuredJointData measuredJointData in providedMeasuredJointData)
                {
                    measuredJointDataList.Add(measuredJointData.Clone() as MeasuredJointData);
                }
            }
            else
            {
                Color newColor = RFC.PropertyList.getDefaultPropertyColor(0, MeasuredJointData.DEFAULT_COLOURS, MeasuredJointData.BLEND_MAX_FACTOR, MeasuredJointData.BLEND_STEP_SIZE);
                measuredJointDataList.Add(new MeasuredJointData(proj, "Measured Joint 1", newColor));
            }

            // A null view means there is no existing measured-joints node on screen, so the editor
            // is opened in new-joint mode.
            bool newMeasuredJoint = measuredJointsNodeView == null;

            // A null view or a null ID list both become an empty list, so the view model never
            // receives null.
            IEnumerable<string> selectedJointIDs = measuredJointsNodeView?.GetSelectedJointIDs();
            selectedJointIDs = selectedJointIDs != null ? selectedJointIDs : Enumerable.Empty<string>();
            var selectedJointsList = new List<string>(selectedJointIDs);
            ViewModel.MeasuredJointsWindowVM vm = new MeasuredJointsWindowVM(proj.GetUnits(), jointProvider.JointPropertiesLibrary, measuredJointDataList, selectedJointsList, newMeasuredJoint);
            MeasuredJointsWindow win = new MeasuredJointsWindow(vm);

            win.Closing += (object sender, CancelEventArgs args) =>
            {
                if (vm.DialogResult)
                {
                    // Only the first entry in the view model's list is saved. The spreadsheet's
                    // active-worksheet selection is reset before serializing, so the selection
                    // state is not stored in the bytes.
                    MeasuredJointData data = vm.MeasuredJointList.FirstOrDefault();
                    vm.svm.ResetActiveWorksheetSelection();
                    byte[] bytes = vm.svm.SpreadsheetSerialize();
                    data.savedSpreadsheetData = bytes;

                    AddEditMeasuredJointAction action = new AddEditMeasuredJointAction(proj, jointProvider, data);

                    if (!proj.UndoRedoManager.DoAction(action))
                    {
                        MessageBox.Show("Error defining measured joint properties." + "\n\n");
                    }
                }
                // The operation always returns to Idle here, whatever it was before this editor
                // opened.
                proj.ActiveOperation = "Idle";
            };
            // ActiveOperation is set only after the Closing handler is attached and just before
            // the window is shown.
            proj.ActiveOperation = DEFINE_MEASURED_JOINTS_OP;
            // The wait cursor covers only the call to Show. It is released once Show returns,
            // which happens without waiting for the window to close.
            using (new RFC.UserInterface.WaitCursor())
            {
                win.Show();
            }

            // Because Show does not block, this value is read while the window is still open. The
            // outcome of the dialog is acted on only inside the Closing handler.
            return win.ModelessResult;
        }

        /// <summary>
        /// Gives false for a null view instead of throwing, so callers can pass a missing view
        /// directly.
        /// </summary>
        public static bool AnySelectedMeasuredJoints(ISelectableMeasuredJointsView measuredJointsNodeView)
        {
            return measuredJointsNodeView != null && measuredJointsNodeView.AnySelectedJointIDs();
        }

        /// <summary>
        /// Looks up the joint property applied to the selected measured joints. It returns null
        /// when the view or data is null, or when the measured data's shear model is anything other
        /// than USE_JOINT_PROPERTIES.
        /// </summary>
        public static JointData GetSelectedAppliedMeasuredJointData(ISelectableMeasuredJointsView measuredJointsNodeView,
                                                                    MeasuredJointData measuredJointData, IJointActionProvider jointProvider)
        {
            if (measuredJointsNodeView is null || measuredJointData is null)
            {
                return null;
            }

            if (measuredJointData.shearModelOption != MeasuredJointData.ShearModelOption.USE_JOINT_PROPERTIES)
            {
                return null;
            }

            IEnumerable<string> selectedJointIDs = measuredJointsNodeView?.GetSelectedJointIDs();

            // The first selected ID that matches an individual joint decides the result, and later
            // IDs are not examined. For example, with selected IDs "7" and "3" where only "3"
            // exists, the property of "3" is returned.
            foreach (string stringID in selectedJointIDs)
            {
                MeasuredJointData.IndividualMeasuredJoint selectedIndividualMeasuredJoint =
                    measuredJointData.individualMeasuredJoints.FirstOrDefault(x => x.ID == stringID);
                if (selectedIndividualMeasuredJoint != null)
                {
                    PropertyData propData;
                    // The boolean result of TryGet is not checked. The value returned is whatever
                    // the out parameter holds, cast with "as", so anything that is not a JointData
                    // comes back as null.
                    jointProvider.TryGetIndividualMeasuredJointDataFromPropertyID(selectedIndividualMeasuredJoint.JointPropID, out propData);
                    return propData as JointData;
                }
            }
            return null;
        }

        /// <summary>
        /// Lets the user pick one joint property from the library and assign it to the currently
        /// selected measured joints as one undoable action. The reducedEnergy flag records whether
        /// the process finished without error, and it drives the error message at the end.
        /// </summary>
        public static void LaunchAssignJointPropertyToMeasuredJointsWindow(CAD3DProject proj, IJointActionProvider jointProvider, 
                                                                        JointBlock_Model.Model.MeasuredJointsNode measuredJointsNode,
                                                                        ISelectableMeasuredJointsView measuredJointsNodeView)
        {
            IList<PropertyData> existingJointData = jointProvider.JointPropertiesLibrary;
            // The measured data is taken from the provider's first entry. A null provider list
            // gives null here instead of throwing.
            MeasuredJointData measuredJointData = jointProvider.MeasuredJointDatas?.FirstOrDefault();

            bool reducedEnergy = false;
            // If there is no measured data or the joint library is empty, the flag stays false and
            // the error message below is shown without opening any dialog.
            if (measuredJointData != null && existingJointData != null && existingJointData.Count > 0)
            {
                // A null node returns before any message is shown, unlike the empty-library case.
                if (measuredJointsNode == null)
                {
                    return;
                }

                // The dialog's initial choice comes from the node's own measured data, while the
                // assignment below is applied to the provider's first measured data.
                JointData associatedJointData = 
                    GetSelectedAppliedMeasuredJointData(measuredJointsNodeView, measuredJointsNode.measuredJointData, jointProvider);
                AssignMeasuredJointPropertyUCVM vm = 
                    new AssignMeasuredJointPropertyUCVM(existingJointData, associatedJointData);
                (Application.Current as RFC.RFCApp).DialogLauncher.ShowDialog(vm, true, false, Application.Current.MainWindow);

                if (vm.DialogResult)
                {
                    // As in DefineMeasuredJoints, a null view or a null ID list both become an
                    // empty list.
                    IEnumerable<string> selectedJointIDs = measuredJointsNodeView != null ? measuredJointsNodeView.GetSelectedJointIDs() : null;
                    selectedJointIDs = selectedJointIDs != null ? selectedJointIDs : Enumerable.Empty<string>();

                    AssignMeasuredJointsPropertyAction action =
                        new AssignMeasuredJointsPropertyAction(new List<string>(selectedJointIDs), measuredJointData, 
                                                            vm.selectedProperty);
                    // The flag takes the undo manager's result, so a failed action leads to the
                    // error message below. The selection is cleared after the attempt whether it
                    // succeeded or not.
                    reducedEnergy = proj.UndoRedoManager.DoAction(action);
                    proj.GeomGraph.GeometryDisplayControl.ClearSelection(vm);
                }
                else
                {
                    // Cancelling counts as success, so cancelling does not show the error message.
                    reducedEnergy = true;
                }
            }
            if (!reducedEnergy)
            {
                MessageBox.Show("Error assigning joint property to measured joints.\n");
            }
        }

        /// <summary>
        /// Opens the joint statistics dialog on its own, without an owning property window. Unlike
        /// the statistics button inside DefineJointProperties, accepting it commits the resulting
        /// list straight away as a DefinePropertiesAction.
        /// </summary>
        public static void LaunchJointStatisticsWindow(CAD3DProject proj, IList<PropertyData> jointPropertiesList)
        {
            // The same settings are built as for the statistics button: the supplied list plus the
            // project's used joint properties, with "Define Joint Statistics" as the dialog title.
            StatisticsPropertyUCVM_Settings settings = new StatisticsPropertyUCVM_Settings(proj as IPropertyProject, jointPropertiesList,
                                                            proj.UsedProperties.Cast<PropertyData>().Where(x => x is JointData).ToList(), "Define Joint Statistics");

            StatisticsPropertyList3DUCVM spucvm = new StatisticsPropertyList3DUCVM(Application.Current.MainWindow, settings);
            spucvm.Closing += (sender, cancelArgs) =>
            {
                if (spucvm.DialogResult)
                {
                    DefinePropertiesAction action = new DefinePropertiesAction(proj, spucvm.PropertyList, "Joint Property Statistics", typeof(JointData));
                    if (!proj.UndoRedoManager.DoAction(action))
                    {
                        MessageBox.Show("Error defining joint statistics." + "\n\n");
                    }
                }
            };

            (Application.Current as RFCApp).DialogLauncher.ShowDialog(spucvm, true, false, null);
        }
    }

    /// <summary>
    /// This object carries the outcome of a property command to whoever started it. The launchers
    /// fill it in from their Closing handlers and then call Done.
    /// </summary>
    public class PropertyDataCommandArgs : RFC.PropertyChangedRaiser
    {
        /// <summary>
        /// A new instance starts with no selection and both flags false. A cancelled or unfinished
        /// command therefore reads as neither edited nor OK.
        /// </summary>
        public PropertyDataCommandArgs(RFC.IPropertyProject proj)
        {
            Proj = proj;
            SelectedPropertyData = null;
            PropertyDataListEdited = false;
            CommandOK = false;
        }

        /// <summary>
        /// This overload chains to the first constructor and then presets the selection, for
        /// example with the property a command should open on.
        /// </summary>
        public PropertyDataCommandArgs(RFC.IPropertyProject proj, RFC.PropertyData t) : this(proj)
        {
            SelectedPropertyData = t;
        }

        /// <summary>
        /// Proj is fixed by the constructor and cannot be replaced afterwards.
        /// </summary>
        public RFC.IPropertyProject Proj
        {
            get; private set;
        }

        public RFC.PropertyData SelectedPropertyData { get; set; }
        public bool PropertyDataListEdited { get; set; }
        public bool CommandOK { get; set; }

        /// <summary>
        /// Done raises PropertyChanged with the name "Done", which is not one of the class's
        /// property names. Subscribers can use it as a completion signal and then read the other
        /// properties.
        /// </summary>
        public void Done() => RaisePropertyChanged("Done");
    }
}
