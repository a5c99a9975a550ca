/*
 * Lets the user place bolts on selected geometry, either as one bolt at a point snapped onto the
 * input pieces or as a pattern over a surface built from face pieces and laid out along a primary
 * path and an optional secondary path. The window does not change the model itself: it raises
 * AddSingle, AddPattern, EndAction, LabelUpdate and SelectDrillPoint, and the host carries out the
 * work. The host reads Preview, PatternLocations, ValidLocation and the stage pickers to get its
 * results. Path end points pass through setters that snap them onto the input pieces, update a
 * text box and a viewport label, and then rebuild the path through PatternApplication.
 */
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Eyeshot.Labels;
using devDept.Geometry;
using devDept.Graphics;
using Eyeshot3DView;
using EntityOperators;
using JointBlock_Model;
using JointBlock_UI;
using JointBlock_UI.CommandEvents;
using JointBlock_UI.ViewModel;
using OperationFrameworkWPF;
using RFC;
using RFC.UserInterface;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace JointBlock_UI.View
{
    /// <summary>
    /// Interaction logic for AddBoltsWindow.xaml
    /// </summary>
    public partial class AddBoltsWindow : ModelessGeometryWindow
    {
        /// <summary>
        /// Built in the constructor with the window offset and stored as the resource
        /// "pointStringConverter". The private setter means only this class can replace it.
        /// </summary>
        public PointStringConverter PointTextConverter

        {
            get;
            private set;
        }

        public const string NAME_OF_APPLIED_ELEMENT = "Bolt";

        public const double MinSpacing = 0.001;

        /// <summary>
        /// Static, so every window instance shares one Font and one colour. SetupLabels uses both
        /// for all four path labels.
        /// </summary>
        private static System.Drawing.Font _font = new System.Drawing.Font("Arial", 8);
        private static System.Drawing.Color _text_color = System.Drawing.Color.FromArgb(255, 0, 0, 0);

        /// <summary>
        /// The project supplies units, the active-operation name, the undo/redo manager and the
        /// geometry graph that point text and hovered curves come from.
        /// </summary>
        private CAD3DProject _project;
        private IMaterialsLibraryProvider _materialsLibraryProvider;
        private IBoltPropertiesLibraryProvider _boltPropertiesLibraryProvider;
        private bool _isDesignStandardInUse;

        /// <summary>
        /// Set by addButtonHandler, and by AddConstruct when a handler was attached. While it is
        /// false, checkAndShowAddedBoltWarning may ask before the window closes.
        /// </summary>
        private bool hasAdded = false;

        private int _cancelActionsCount = 0;
        private BoltApplicationProperties _app_props;

        /// <summary>
        /// These are public delegate fields, not events, so any holder can assign or invoke them.
        /// Each raise site checks for null, so an unattached handler is simply skipped.
        /// </summary>
        public EventHandler AddSingle;
        public EventHandler AddPattern;
        public EventHandler EndAction;
        public EventHandler LabelUpdate;
        public EventHandler SelectDrillPoint;

        /// <summary>
        /// The order matters here. Fields, the pattern tool and the preview entities are set up
        /// first. The converter is registered before InitializeComponent so XAML lookups of its key
        /// resolve while loading. Code that touches named controls (ok_button, bolt_prop_picker,
        /// Freehand, GlobalXYZ) runs only after InitializeComponent creates them.
        /// </summary>
        public AddBoltsWindow(Window parent, Vector3D offset,
          CAD3DProject proj,
          IMaterialsLibraryProvider materialsLibraryProvider,
          IBoltPropertiesLibraryProvider boltPropertiesLibraryProvider,
          bool isDesignStandardInUse,
          BoltApplicationProperties boltAppProps,
          List<EntityPiece> pieces,
          string previewLayerName,
          bool isStaging,
          bool editmode = false) : base(parent, offset)
        {
            AppProps = boltAppProps;
            PreviewLayerName = previewLayerName;
            _project = proj;
            _materialsLibraryProvider = materialsLibraryProvider;
            _boltPropertiesLibraryProvider = boltPropertiesLibraryProvider;
            _isDesignStandardInUse = isDesignStandardInUse;
            _isStaged = isStaging;
            EditMode = editmode;
            SetLocation = true;
            _input_pieces = pieces;
            // PatternApplication receives the same pieces, and its Surface becomes this window's
            // Surface. EnableBoltPatternMode offers pattern mode only when that surface is
            // non-null.
            _pattern_application = new PatternApplication(pieces);
            Surface = _pattern_application.Surface;
            // Fills _input_entities, which Preview shows as "Selected Geometry" in single-bolt
            // mode.
            store_entities(pieces);
            PointTextConverter = new PointStringConverter()
            {
                Offset = new Point3D(offset.X, offset.Y, offset.Z)
            };

            this.Resources.Add("pointStringConverter", PointTextConverter);

            InitializeComponent();

            if (!editmode)
            {
                ok_button.Content = "Done";
            }

            // SelectedBoltData reads this picker. Index 0 is chosen so preview bolts have bolt
            // data from the start.
            bolt_prop_picker.ItemsSource = boltPropertiesLibraryProvider.BoltPropertiesLibrary;
            bolt_prop_picker.SelectedIndex = 0;

            // Goes through the LocationGlobal setter, so the origin is snapped to the nearest
            // input piece. That gives an initial single-bolt location and piece. If no piece
            // yields a projection, both stay null.
            LocationGlobal = new Point3D();

            // Add mode starts in freehand placement and edit mode in typed global coordinates.
            // GlobalXYZ_Checked then sets SetLocation to match the checked button.
            Freehand.IsChecked = !EditMode;
            GlobalXYZ.IsChecked = EditMode ? true : false;

            // The labels start hidden at the origin. PointOnEntityPieceAndLabel moves each one and
            // shows it once its point is accepted.
            SetupLabels(ref _pl0, "Primary Direction: P0");
            SetupLabels(ref _pl1, "Primary Direction: P1");
            SetupLabels(ref _sl0, "Secondary Direction: S0");
            SetupLabels(ref _sl1, "Secondary Direction: S1");
        }

        public bool AddMode => !EditMode;
        public bool EditMode { get; private set; }

        private string PreviewLayerName { get; set; }

        public bool EnableSingleBoltMode => !EditMode;

        /// <summary>
        /// Pattern mode needs the mesh that PatternApplication built from the face pieces. Edit
        /// mode never allows it.
        /// </summary>
        public bool EnableBoltPatternMode
        {
            get
            {
                return !EditMode && Surface != null;
            }
        }

        public Units Units { get { return _project.Units; } }

        public int cancelActionsCount
        {
            get { return _cancelActionsCount; }
            set
            {
                _cancelActionsCount = value;
            }
        }

        /// <summary>
        /// Returns null when nothing is selected or the selected item is not BlockJointBoltData.
        /// The setter only changes the picker's selection.
        /// </summary>
        public BlockJointBoltData SelectedBoltData
        {
            get { return bolt_prop_picker.SelectedItem as BlockJointBoltData; }
            set { bolt_prop_picker.SelectedItem = value; }
        }

        /// <summary>
        /// To throwback the calculated data to the parent
        /// </summary>
        public BoltApplicationProperties AppProps
        {
            get { return _app_props; }
            set
            {
                // Replaces the reference without copying it, so the host and the window share one
                // BoltApplicationProperties object. Edits made through bindings are visible to
                // both.
                _app_props = value;
                // NOTIFY
                NotifyPropertyChanged("BoltAppProps");
            }
        }

        /// <summary>
        /// Any choice other than "Normal" clears FlipOrientation. Changing to "Radial" from another
        /// item with no drill point set asks for one and raises SelectDrillPoint. The RemovedItems
        /// check skips the first selection, which has nothing removed. Items are compared with
        /// strings, so the combo box holds plain strings.
        /// </summary>
        private void orientationComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!orientationComboBox.SelectedItem.Equals("Normal"))
            {
                AppProps.FlipOrientation = false;
            }

            if (orientationComboBox.SelectedItem.Equals("Radial") &&
              e.RemovedItems.Count > 0 &&
              AppProps.RadialPoint == null)
            {
                MessageBox.Show("Please select a drill point.");
                if (SelectDrillPoint != null)
                {
                    SelectDrillPoint(this, new EventArgs());
                }
            }
        }

        /// <summary>
        /// To receive staging information from the parent
        /// </summary>
        public IStagedProject StagedProject
        {
            get { return _stagedProject; }
            // The install picker is bound first because load_remove_stages reads InstallStage from
            // it. The removal list is then rebuilt and bound.
            set
            {
                _stagedProject = value;
                installStagePicker.ItemsSource = _stagedProject.Stages;
                load_remove_stages();
                removeStagePicker.ItemsSource = _removeStages;
            }
        }

        /// <summary>
        /// Keeps the removal choices consistent whenever the install stage changes.
        /// </summary>
        public void InstallStageChanged(object sender, EventArgs e)
        {
            load_remove_stages();
        }

        /// <summary>
        /// Keeps only stages for which lessThanOrEqual(stage, InstallStage) is false, then appends
        /// Stage.AFTER_LAST. The previous removal stage is restored if it is still listed;
        /// otherwise AFTER_LAST is selected. For example, with stages A, B, C ordered in that
        /// sequence, install B and removal A, the list becomes C and AFTER_LAST, and the selection
        /// falls back to AFTER_LAST. The collection is cleared and refilled rather than replaced,
        /// so the picker bound to it sees the change.
        /// </summary>
        private void load_remove_stages()
        {
            Stage rem = RemoveStage;
            if (_removeStages == null)
            {
                _removeStages = new ObservableCollection<Stage>();
            }
            else
            {
                _removeStages.Clear();
            }
            foreach (var stage in _stagedProject.Stages)
            {
                if (!StagedProject.lessThanOrEqual(stage, InstallStage)) //Remove should occur AFTER Install
                    _removeStages.Add(stage);
            }
            _removeStages.Add(Stage.AFTER_LAST);
            if (rem != null && _removeStages.Contains(rem))
            {
                RemoveStage = rem;
            }
            else
            {
                RemoveStage = Stage.AFTER_LAST;
            }
        }

        /// <summary>
        /// True for any removal choice other than AFTER_LAST, including a null selection.
        /// </summary>
        private bool is_removed
        {
            get
            {
                return RemoveStage != Stage.AFTER_LAST;
            }
        }

        /// <summary>
        /// To receive installation stage from project
        /// </summary>
        public Stage InstallStage
        {
            get { return installStagePicker.SelectedItem as Stage; }
            set
            {
                installStagePicker.SelectedItem = value;
            }
        }

        /// <summary>
        /// To receive removal stage from the parent
        /// </summary>
        public Stage RemoveStage
        {
            set
            {
                removeStagePicker.SelectedItem = value;
            }
            get
            {
                return removeStagePicker.SelectedItem as Stage;
            }
        }

        /// <summary>
        /// To organize and temporarily save duration for a single/pattern
        /// </summary>
        public BoundaryApplicationDuration Duration
        {
            // Builds a new object on every read, so callers get a snapshot of the pickers. If the
            // removal picker has no selection, is_removed is true and RemovalStage becomes null
            // rather than AFTER_LAST.
            get
            {
                BoundaryApplicationDuration d = new BoundaryApplicationDuration();
                d.InstallationStage = InstallStage;
                if (is_removed)
                {
                    d.RemovalStage = RemoveStage;
                }
                else
                {
                    d.RemovalStage = Stage.AFTER_LAST;
                }
                return d;
            }
        }

        public bool IsProjectStaged { get { return _isStaged; } }

        /// <summary>
        /// The flag is set here even if neither add handler is attached, which silences the close
        /// warning.
        /// </summary>
        public void addButtonHandler(object sender, RoutedEventArgs e)
        {
            AddConstruct();
            hasAdded = true;
        }

        /// <summary>
        /// In edit mode, closing requires a positive length and, for a custom direction, a non-zero
        /// vector. In add mode the user may be asked to confirm. Each early return skips
        /// base.okayButtonHandler, so the window stays open.
        /// </summary>
        public override void okayButtonHandler(object sender, RoutedEventArgs args)
        {
            if (EditMode)
            {
                if (AppProps.Length <= 0)
                {
                    MessageBox.Show("Bolt length cannot be zero.");
                    return;
                }

                if (AppProps.Orientation == LineElementProperty.OrientationType.CustomDirection && AppProps.vector.IsZero)
                {
                    MessageBox.Show("Vector definition is not valid.");
                    return;
                }
            }
            else if (!checkAndShowAddedBoltWarning())
            {
                return;
            }

            base.okayButtonHandler(sender, args);
        }

        /// <summary>
        /// Returns false only when nothing was added, the user has started setting something up,
        /// and the user answers No. In pattern mode, "started" means a primary path exists. In
        /// single mode it means the GlobalXYZ option is chosen. A Yes answer, or no warning at all,
        /// lets the close go ahead.
        /// </summary>
        private bool checkAndShowAddedBoltWarning()
        {
            if (!hasAdded)
            {
                bool showWarning = false;

                // Make sure it's not new user that hasn't added a bolt
                if (AppProps.IsPattern)
                {
                    if (AppProps.PrimaryPath != null)
                    {
                        showWarning = true;
                    }
                }
                else
                {
                    if (GlobalXYZ.IsChecked == true)
                    {
                        showWarning = true;
                    }                    
                }

                if (showWarning)
                {
                    string msg = "You have not added any bolts - do you wish to close the dialog?";

                    if (MessageBoxResult.No == MessageBox.Show(msg, "Warning", MessageBoxButton.YesNo))
                        return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Picks the single or pattern handler from AppProps.IsPattern. The host does the actual
        /// insertion using the window's properties.
        /// </summary>
        public void AddConstruct()
        {
            if (!AppProps.IsPattern)
            {
                if (AddSingle != null)
                {
                    AddSingle(this, new EventArgs());
                    hasAdded = true;
                }
            }
            else
            {
                if (AddPattern != null)
                {
                    AddPattern(this, new EventArgs());
                    hasAdded = true;
                }
            }
        }

        public void OnLengthChanged(object sender, EventArgs args)
        {

        }

        /// <summary>
        /// EndAction is raised first so the host can end the current picking action before the
        /// active operation name changes. Pattern mode turns off freehand location setting. An
        /// unparameterizable surface only triggers an explanatory message. In single mode,
        /// SetLocation follows the Freehand button; the null-conditional covers the time before
        /// InitializeComponent creates it.
        /// </summary>
        public void OperationChanged(object sender, RoutedEventArgs e)
        {
            EndAction?.Invoke(this, new EventArgs());
            _project.ActiveOperation = AppProps.IsPattern ? "AddBoltPattern" : "AddBolts";
            if (_app_props.IsPattern)
            {
                SetLocation = false;
                if (_pattern_application != null && !_pattern_application.IsParameterized)
                {
                    MessageBox.Show("The provided surface may not be parameterized due to its curvature or defects\nPlease try:\n1. repairing the surface before using it in the model\n2. adding a Primary Path to define a seam that will cut through the surface\n3. OR selecting a surface patch that can be unfolded\n");
                    return;
                }
            }
            else
            {
                SetLocation = Freehand?.IsChecked ?? false;
            }
        }

        /// <summary>
        /// Runs after the window first renders, when each unit-aware text box fetches its unit.
        /// </summary>
        void ModelessWindow_ContentRendered(object sender, EventArgs e)
        {
            BoltLengthText.ObtainUnit();
            HSpacingText.ObtainUnit();
            VSpacingText.ObtainUnit();
            HOffsetText.ObtainUnit();
            VOffsetText.ObtainUnit();
        }

        /// <summary>
        /// Opens the bolt property editor modally, preselecting the current bolt. If the editor
        /// closes with ModelessResult set, the edited list is committed through the undo/redo
        /// manager as one DefinePropertiesAction, and the action log is shown if that fails. The
        /// picker is then pointed at the edited list and reselects by ID. If no editor selection is
        /// BlockJointBoltData, the ID is empty and index 0 stays selected.
        /// </summary>
        private void ShowProps(object parameter, EventArgs e)
        {
            _project.ActiveOperation = "DefineBolts";
            BoltPropertyUCVM viewModel;
            GenericPropertyWindow BoltWindow = PropertyCommands.SetupBoltPropertiesWindow(out viewModel, _project, _materialsLibraryProvider, _boltPropertiesLibraryProvider,
              _isDesignStandardInUse, Workspace.This, bolt_prop_picker.SelectedItem as BlockJointBoltData);
            BoltWindow.Closing += (sender, args) =>
            {
                if (BoltWindow.ModelessResult)
                {
                    List<BoltDataLE> propList = BoltWindow.PropertyList.Cast<BoltDataLE>().ToList();

                    DefinePropertiesAction action = new DefinePropertiesAction(_project, BoltWindow.PropertyList, "Bolt Property",
                      typeof(BlockJointBoltData));

                    if (!_project.UndoRedoManager.DoAction(action))
                        MessageBox.Show("Error defining bolts.\n\n" + action.Log);

                    string selected_bolt_id = BoltWindow.selectedProp is BlockJointBoltData bd ? bd.ID : "";

                    bolt_prop_picker.ItemsSource = propList;
                    bolt_prop_picker.SelectedIndex = 0;

                    //The user can modify the List so need to set the selected item again
                    foreach (BlockJointBoltData item in propList)
                    {
                        if (item.ID == selected_bolt_id)
                        {
                            bolt_prop_picker.SelectedItem = item;
                            break;
                        }
                    }
                }
            };
            BoltWindow.ShowDialog();
        }

        /*
        * Wpf textbox binding only updates when winform textbox lose focus
        * To fix this, we need to detect whether user click enter
        */
        private void UpdateBindingOnEnter(object sender, KeyEventArgs e)
        {
            // Only Return pushes the text into the bound source. Other keys, or a sender that is
            // not a TextBox, leave the binding untouched.
            TextBox tb = sender as TextBox;
            if (e.Key == Key.Return)
            {
                if (tb != null)
                {
                    System.Windows.Data.BindingExpression bindingExpression =
                      System.Windows.Data.BindingOperations.GetBindingExpression
                      (tb, TextBox.TextProperty);
                    if (bindingExpression != null)
                    {
                        bindingExpression.UpdateSource();
                    }
                }
            }
        }

        #region Labels
        /// <summary>
        /// Passed by ref so the caller's label field is assigned. Fill and text colours come from
        /// the viewport theme, and the label stays invisible until a point is picked.
        /// </summary>
        private void SetupLabels(ref LeaderAndText pL, string text)
        {
            pL = new LeaderAndText(Point3D.Origin, text, _font, _text_color, new Vector2D(10, 10));
            pL.FillColor = RFC.UserInterface.ThemeControl.GetViewportColor("ViewportBackgroundColor");
            pL.Color = RFC.UserInterface.ThemeControl.GetViewportColor("NodeTextColor");
            pL.Visible = false;
        }
        #endregion Labels
        #region Preview
        /// <summary>
        /// Collects tuples of entity and description, with the last two members always null, for
        /// the host to draw. It returns an empty list when AppProps is null. Pattern mode adds the
        /// paths, their arrow cones, the surface, the pattern points and the bolt lines. Single
        /// mode adds the one bolt and the selected geometry. Arrows, bolt lines and the single bolt
        /// are rebuilt on every read.
        /// </summary>
        public List<Tuple<Entity, string, PropertyData, LabelModel>> Preview
        {
            get
            {
                List<Tuple<Entity, string, PropertyData, LabelModel>> ret =
                  new List<Tuple<Entity, string, PropertyData, LabelModel>>();
                if (AppProps == null)
                {
                    return ret;
                }

                if (AppProps.IsPattern)
                {
                    if (AppProps.PrimaryPath != null)
                    {
                        ret.Add(Tuple.Create<Entity, string, PropertyData, LabelModel>(
                          (Entity)AppProps.PrimaryPath,
                          "Primary Path Preview", null, null));
                    }

                    // PathArrow is read once into a local because each read of the property builds
                    // a new cone mesh.
                    Mesh pathArrow = PathArrow;
                    if (pathArrow != null)
                    {
                        ret.Add(Tuple.Create<Entity, string, PropertyData, LabelModel>(
                          (Entity)pathArrow,
                          "Primary Path Preview", null, null));
                    }

                    if (AppProps.SecondaryPath != null)
                    {
                        ret.Add(Tuple.Create<Entity, string, PropertyData, LabelModel>(
                          (Entity)AppProps.SecondaryPath,
                          "Secondary Path Preview", null, null));
                    }

                    Mesh secondaryPathArrow = SecondaryPathArrow;
                    if (secondaryPathArrow != null)
                    {
                        ret.Add(Tuple.Create<Entity, string, PropertyData, LabelModel>(
                          (Entity)secondaryPathArrow,
                          "Secondary Path Preview", null, null));
                    }

                    if (Surface != null)
                    {
                        ret.Add(Tuple.Create<Entity, string, PropertyData, LabelModel>(
                          (Entity)Surface,
                          "Pattern Surface Preview", null, null));
                    }

                    if (Pattern != null)
                    {
                        ret.Add(Tuple.Create<Entity, string, PropertyData, LabelModel>(
                          (Entity)Pattern,
                          "Pattern Preview", null, null));
                    }

                    // PatternLines builds a bolt line for each pattern point, so this is the
                    // costliest part of the preview.
                    MultiLinearPath multiLinePath = PatternLines;

                    if (multiLinePath != null)
                    {
                        ret.Add(Tuple.Create<Entity, string, PropertyData, LabelModel>((Entity)multiLinePath, "Pattern Lines", null, null));
                    }
                }
                else
                {
                    // OneConstruct is null until a valid location and its piece are known.
                    if (OneConstruct != null)
                        ret.Add(Tuple.Create<Entity, string, PropertyData, LabelModel>(
                          OneConstruct,
                          "Single Bolt", null, null));

                    if (_input_entities != null && _input_entities.Any())
                    {
                        foreach (Entity e in _input_entities)
                        {
                            ret.Add(Tuple.Create<Entity, string, PropertyData, LabelModel>(
                          e, "Selected Geometry", null, null));
                        }
                    }
                }
                return ret;
            }
        }
        #endregion Preview
        #region Labels

        /// <summary>
        /// The same label objects are added to every viewport in the layout. The Contains check
        /// keeps repeated calls from adding duplicates. A null layout or a null label is skipped.
        /// </summary>
        public void AddLabels(RFCViewportLayout vl)
        {
            if (vl != null)
            {
                if (_pl0 != null)
                {
                    foreach (Viewport vp in vl.Viewports)
                    {
                        if (!vp.Labels.Contains(_pl0))
                        {
                            vp.Labels.Add(_pl0);
                        }
                    }
                }
                if (_pl1 != null)
                {
                    foreach (Viewport vp in vl.Viewports)
                    {
                        if (!vp.Labels.Contains(_pl1))
                        {
                            vp.Labels.Add(_pl1);
                        }
                    }
                }
                if (_sl0 != null)
                {
                    foreach (Viewport vp in vl.Viewports)
                    {
                        if (!vp.Labels.Contains(_sl0))
                        {
                            vp.Labels.Add(_sl0);
                        }
                    }
                }
                if (_sl1 != null)
                {
                    foreach (Viewport vp in vl.Viewports)
                    {
                        if (!vp.Labels.Contains(_sl1))
                        {
                            vp.Labels.Add(_sl1);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Mirrors AddLabels: each label is removed from every viewport that holds it, so calling
        /// this twice is harmless.
        /// </summary>
        public void RemoveLabels(RFCViewportLayout vl)
        {
            if (vl != null)
            {
                if (_pl0 != null)
                {
                    foreach (Viewport vp in vl.Viewports)
                    {
                        if (vp.Labels.Contains(_pl0))
                        {
                            vp.Labels.Remove(_pl0);
                        }
                    }
                }
                if (_pl1 != null)
                {
                    foreach (Viewport vp in vl.Viewports)
                    {
                        if (vp.Labels.Contains(_pl1))
                        {
                            vp.Labels.Remove(_pl1);
                        }
                    }
                }
                if (_sl0 != null)
                {
                    foreach (Viewport vp in vl.Viewports)
                    {
                        if (vp.Labels.Contains(_sl0))
                        {
                            vp.Labels.Remove(_sl0);
                        }
                    }
                }
                if (_sl1 != null)
                {
                    foreach (Viewport vp in vl.Viewports)
                    {
                        if (vp.Labels.Contains(_sl1))
                        {
                            vp.Labels.Remove(_sl1);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The host redraws labels in response. Label objects are changed in place, so viewports
        /// need that prompt.
        /// </summary>
        private void request_for_label_regen()
        {
            LabelUpdate?.Invoke(this, new EventArgs());
        }
        #endregion Labels

        #region PickPaths

        /**
        * This function will convert any points on the boundary to internal points.
        * For example, an edge point will slightly be moved inside.
        * The main purpose is to bypass an error in the pattern preview process
        */
        private Point3D nearest_to_entity_piece(Point3D pt)
        {
            // A point already on a piece is returned unchanged. Otherwise it is projected onto the
            // nearest piece. Null is returned for null input, or when no piece yields a
            // projection.
            if (pt == null)
            {
                return null;
            }
            EntityPiece ep;
            if (!VerifyPoint(pt, out ep))
            {
                return SnapToNearestPiece(pt);
            }
            return pt;
        }

        public Point3D PointOnEntityPieceAndLabel(Point3D src, TextBox text_box, LeaderAndText label)
        {
            // The source is cloned before snapping so the caller's point object is not handed on
            // or kept. A null result, whether from a null source or a failed snap, counts as not
            // picked.
            Point3D clean = nearest_to_entity_piece(src?.Clone() as Point3D);
            bool isPointPicked = !(clean == null);

            if (!isPointPicked)
            {
                MessageBox.Show("Point is not on selected faces");
            }

            if (text_box != null)
            {
                // On failure the text box is cleared and the label hidden, so the UI never shows a
                // point that was rejected.
                text_box.Text = (isPointPicked) ? Guide.ParsePoint(clean, _project.GeomGraph.GlobalOffset, 2) : "";
            }

            if (label != null)
            {
                label.Visible = isPointPicked;
                if (isPointPicked)
                {
                    // The label's anchor is updated in place, then LabelUpdate asks the host to
                    // redraw.
                    Custom.UpdateCoordinates(label.AnchorPoint, clean);
                }
                request_for_label_regen();
            }
            return clean;
        }

        /// <summary>
        /// A two-point path is built only when both primary end points exist; otherwise null is
        /// passed to ConfigurePrimary. Its result, possibly null, replaces AppProps.PrimaryPath.
        /// Any message it returns is shown to the user.
        /// </summary>
        public void ConfigurePrimaryPath()
        {
            if (_pattern_application != null)
            {
                string msg;
                AppProps.PrimaryPath = _pattern_application.ConfigurePrimary((PAxisStartPoint != null && PAxisEndPoint != null) ?
                  new LinearPath(new Point3D[] { PAxisStartPoint, PAxisEndPoint }) : null, out msg);
                if (!string.IsNullOrEmpty(msg))
                {
                    MessageBox.Show(msg);
                }
            }
        }

        /// <summary>
        /// Same as ConfigurePrimaryPath, for the secondary axis and AppProps.SecondaryPath.
        /// </summary>
        public void ConfigureSecondaryPath()
        {
            if (_pattern_application != null)
            {
                string msg;
                AppProps.SecondaryPath = _pattern_application.ConfigureSecondary((SAxisStartPoint != null && SAxisEndPoint != null) ?
                  new LinearPath(new Point3D[] { SAxisStartPoint, SAxisEndPoint }) : null, out msg);
                if (!string.IsNullOrEmpty(msg))
                {
                    MessageBox.Show(msg);
                }
            }
        }

        /// <summary>
        /// These four go through the axis setters, so each input is snapped, shown in its text box
        /// and label, and reconfigures its path.
        /// </summary>
        public void UpdatePrimaryStartPoint(Point3D input)
        {
            PAxisStartPoint = input;
        }

        public void UpdatePrimaryEndPoint(Point3D input)
        {
            PAxisEndPoint = input;
        }

        public void UpdateSecondaryStartPoint(Point3D input)
        {
            SAxisStartPoint = input;
        }

        public void UpdateSecondaryEndPoint(Point3D input)
        {
            SAxisEndPoint = input;
        }

        /// <summary>
        /// Returns the node under the cursor only if its clean entity is a curve. Any missing link
        /// in the project, graph or display chain gives null.
        /// </summary>
        public GeometryNode HighlightedPolyline()
        {
            if (_project == null || _project.GeomGraph == null || _project.GeomGraph.GeometryDisplayControl == null ||
              _project.GeomGraph.GeometryDisplayControl.HitNode == null || !(_project.GeomGraph.GeometryDisplayControl.HitNode.CleanEntity is ICurve))
            {
                return null;
            }
            return _project.GeomGraph.GeometryDisplayControl.HitNode;
        }

        /// <summary>
        /// Takes the first selected node whose entity is a LinearPath, or null if none is.
        /// </summary>
        private GeometryNode get_path()
        {
            GeometryNode ret = null;
            if (_project != null && _project.GeomGraph != null && _project.GeomGraph.GeometryDisplayControl != null &&
              _project.GeomGraph.GeometryDisplayControl.SelectedNodes != null)
            {
                List<GeometryNode> ent_versions = _project.GeomGraph.GeometryDisplayControl.SelectedNodes.Where(
                  (IViewIndependentEntityWrapper gn) => { return (gn.Entity != null && (gn.Entity is LinearPath)); }).
                  Select(gn => (gn as GeometryNode)).ToList();
                if (ent_versions.Count > 0)
                {
                    ret = ent_versions[0];
                }
            }
            return ret;
        }

        public void PickPrimaryPathHandler()
        {
            pick_primary_control_handler(null, null);
        }

        /// <summary>
        /// A hovered curve that is not a LinearPath becomes null, so SetPrimaryPatternPath ignores
        /// it, but the node is still deselected.
        /// </summary>
        private void pick_primary_control_handler(object sender, RoutedEventArgs e)
        {
            GeometryNode gn = HighlightedPolyline();
            if (gn != null)
            {
                SetPrimaryPatternPath(gn.Entity as LinearPath);
                gn.IsSelected = false;
            }
        }

        /// <summary>
        /// The end-point setters snap the points, fill the text boxes and labels, and each rebuild
        /// the path from two points. The last call then configures the whole input polyline, so
        /// intermediate vertices survive in AppProps.PrimaryPath. Messages may appear from each of
        /// these configure calls.
        /// </summary>
        public void SetPrimaryPatternPath(LinearPath input)
        {
            if (input != null && _pattern_application != null)
            {
                // Set the textboxes
                PAxisStartPoint = input.StartPoint.Clone() as Point3D;
                PAxisEndPoint = input.EndPoint.Clone() as Point3D;
                string msg;
                AppProps.PrimaryPath = _pattern_application.ConfigurePrimary(input, out msg);
                if (!string.IsNullOrEmpty(msg))
                {
                    MessageBox.Show(msg);
                }
            }
        }

        public void PickSecondaryPathHandler()
        {
            pick_secondary_control_handler(null, null);
        }

        private void pick_secondary_control_handler(object sender, RoutedEventArgs e)
        {
            GeometryNode gn = HighlightedPolyline();
            if (gn != null)
            {
                SetSecondaryPatternPath(gn.Entity as LinearPath);
                gn.IsSelected = false;
            }
        }

        /// <summary>
        /// Same sequence as SetPrimaryPatternPath, for the secondary axis.
        /// </summary>
        public void SetSecondaryPatternPath(LinearPath input)
        {
            if (input != null && _pattern_application != null)
            {
                // Set the textboxes
                SAxisStartPoint = input.StartPoint.Clone() as Point3D;
                SAxisEndPoint = input.EndPoint.Clone() as Point3D;
                string msg;
                AppProps.SecondaryPath = _pattern_application.ConfigureSecondary(input, out msg);
                if (!string.IsNullOrEmpty(msg))
                {
                    MessageBox.Show(msg);
                }
            }
        }

        public void SetSecondaryPathEnabled(bool enabled)
        {
            SecondaryPathCheckBox.IsEnabled = enabled;
        }

        #endregion PickPaths
        #region Pattern
        /// <summary>
        /// InputNodes and FacePieces pass through PatternApplication's lists and are null without
        /// it.
        /// </summary>
        public List<GeometryNode> InputNodes
        {
            get
            {
                if (_pattern_application == null)
                {
                    return null;
                }
                return _pattern_application.Nodes;
            }
        }


        public List<EntityPiece> FacePieces
        {
            get
            {
                if (_pattern_application == null)
                {
                    return null;
                }
                return _pattern_application.Pieces;
            }
        }


        /// <summary>
        /// Converts the current application properties into a pattern specification, lets
        /// PatternApplication compute points, then publishes them through Pattern. The setter
        /// notifies only when the reference changes.
        /// </summary>
        public void CreatePattern()
        {
            if (_pattern_application != null && AppProps != null)
            {
                _pattern_application.CreatePattern(AppProps.ConvertToPatternSpecification());
                Pattern = _pattern_application.Pattern;
            }
        }


        /// <summary>
        /// Maps each pattern point index to the index of the face piece it lies on. PatternLines
        /// uses it to pick the piece for a point's bolt direction.
        /// </summary>
        public Dictionary<int, int> PointIndexToPieceIndex
        {
            get
            {
                if (_pattern_application == null)
                {
                    return null;
                }

                return _pattern_application.PointIndexToPieceIndex;
            }
        }

        /// <summary>
        /// Returns a new list copied from the pattern's vertices on each read, or null before a
        /// pattern exists.
        /// </summary>
        public List<Point3D> PatternLocations
        {
            get
            {
                List<Point3D> ret = null;
                if (Pattern != null)
                {
                    ret = Pattern.Vertices.ToList();
                }

                return ret;
            }
        }

        /// <summary>
        /// PreviewPattern and the preview button both just recompute the pattern.
        /// </summary>
        public void PreviewPattern()
        {
            CreatePattern();
        }

        private void preview_pattern_button(object sender, RoutedEventArgs e)
        {
            CreatePattern();
        }

        #endregion Pattern
        #region Entities
        /// <summary>
        /// Sorts pieces by level. Face pieces are converted to meshes, nulls are dropped and the
        /// rest combined into one mesh. Vertex pieces holding Point entities become one point
        /// cloud. Each edge is cloned so the heavier line weight applies only to the preview copy.
        /// Pieces at other levels are ignored. A null list leaves _input_entities null, which
        /// Preview checks.
        /// </summary>
        private void store_entities(List<EntityPiece> pcs)
        {
            if (pcs != null)
            {
                _input_entities = new List<Entity>();

                List<EntityPiece> mesh_pieces = new List<EntityPiece>();
                List<EntityPiece> line_pieces = new List<EntityPiece>();
                List<EntityPiece> point_pieces = new List<EntityPiece>();
                foreach (EntityPiece o in pcs)
                {
                    switch (o.EntityLevel)
                    {
                        case EntityLevel.Face:
                            mesh_pieces.Add(o);
                            break;
                        case EntityLevel.Edge:
                            line_pieces.Add(o);
                            break;
                        case EntityLevel.Vertex:
                            point_pieces.Add(o);
                            break;
                    }
                }

                if (mesh_pieces.Count > 0)
                {
                    Mesh total_mesh = MeshUtility.CombineMesh(mesh_pieces.Select(
                      fpc => { return Geometer.ConvertToMesh(fpc.Entity); }).Where((m => { return !(m is null); })).ToArray()
                    );
                    if (total_mesh != null)
                    {
                        _input_entities.Add(total_mesh);
                    }
                }

                if (point_pieces.Count > 0)
                {
                    PointCloud pc = new PointCloud(point_pieces.Where(vertex => vertex.Entity is devDept.Eyeshot.Entities.Point).
                            Select((vertex) =>
                            {
                                return ((devDept.Eyeshot.Entities.Point)vertex.Entity).Position;
                            }).ToList());

                    if (pc != null)
                    {
                        pc.LineWeightMethod = colorMethodType.byLayer;
                        pc.LineWeight = 10;
                        _input_entities.Add(pc);
                    }
                }

                foreach (EntityPiece edg in line_pieces)
                {
                    LinearPath cln = (LinearPath)edg.Entity.Clone();
                    cln.LineWeightMethod = colorMethodType.byLayer;
                    cln.LineWeight = 10;
                    _input_entities.Add(cln);
                }
            }
        }
        #endregion Entities
        #region Input Pieces

        public List<EntityPiece> InputPieces
        {
            get { return _input_pieces; }
        }

        /// <summary>
        /// Compares pieces with Equals, so the result depends on how EntityPiece defines equality.
        /// </summary>
        public bool IsInputEntityPiece(EntityPiece input)
        {
            if (_input_pieces != null)
            {
                foreach (EntityPiece p in _input_pieces)
                {
                    if (p.Equals(input))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        #endregion Input Pieces
        #region Properties

        /// <summary>
        /// Set by the StagedProject setter; load_remove_stages reads it.
        /// </summary>
        private IStagedProject _stagedProject;

        /// <summary>
        /// Removal stage list
        /// </summary>
        private ObservableCollection<Stage> _removeStages = null;

        /// <summary>
        /// To indicate whether the parent is currently staged
        /// </summary>
        private bool _isStaged = false;

        // ##### Preview #####

        // Labels
        private LeaderAndText _pl0 = null;//laberl for the start point
        /// <summary>
        /// _pl0 and _pl1 label the primary path's start and end. _sl0 and _sl1 label the secondary
        /// path's start and end.
        /// </summary>
        private LeaderAndText _pl1 = null;//laberl for the end point
        private LeaderAndText _sl0 = null;
        private LeaderAndText _sl1 = null;

        /**
        * Internal processing tool
        */
        private PatternApplication _pattern_application = null;

        private List<Entity> _input_entities = null;
        private List<EntityPiece> _input_pieces = null;

        /// <summary>
        /// These hold points already snapped onto the input pieces, or null after a failed pick.
        /// UpdatePathPoint uses null to find the next slot to fill.
        /// </summary>
        private Point3D _p_axis_start_point = null;
        private Point3D _p_axis_end_point = null;
        private Point3D _s_axis_start_point = null;
        private Point3D _s_axis_end_point = null;
        private PointCloud _pattern = null;
        public MultiLinearPath _patternLines = null;
        private Mesh _surface = null;
        /// <summary>
        /// Set by CreatePattern. Its vertices are the pattern's bolt locations.
        /// </summary>
        public PointCloud Pattern
        {
            get { return _pattern; }
            set
            {
                PointCloud temp = _pattern;
                if (temp != value)
                {
                    _pattern = value;
                    NotifyPropertyChanged(nameof(Pattern));
                }
            }
        }

        /// <summary>
        /// Piece indices are listed in ascending point-index order; for example, the map {2:0, 0:1,
        /// 1:1} gives [1, 1, 0]. For each non-null point, a direction comes from the points, pieces
        /// and that list, and a preview bolt is built. Only results that are a Line become a
        /// two-point path. Null is returned when any input is missing or no lines result.
        /// </summary>
        public MultiLinearPath PatternLines
        {
            get
            {
                if (PatternLocations == null || FacePieces == null || PointIndexToPieceIndex == null || AppProps == null)
                {
                    return null;
                }

                List<int> pointIDs = PointIndexToPieceIndex.OrderBy(kv => kv.Key).Select(kv => kv.Value).ToList();

                List<LinearPath> lines = new List<LinearPath>();

                for (int i = 0; i < PatternLocations.Count; ++i)
                {
                    Point3D point = PatternLocations[i];

                    if (point == null)
                    {
                        continue;
                    }

                    Vector3D dir = BoltGeometryNode.GetDirection(i, PatternLocations, FacePieces, pointIDs, AppProps);

                    if (dir == null)
                    {
                        continue;
                    }

                    Line bolt = BoltNodeView.construct_bolt_simple(AppProps, point, dir, SelectedBoltData, PreviewLayerName, true) as Line;

                    if (bolt != null)
                    {
                        lines.Add(new LinearPath(new Point3D[] { bolt.StartPoint, bolt.EndPoint }));
                    }
                }
                if (lines.Count == 0)
                {
                    return null;
                }
                return new MultiLinearPath(lines);
            }
        }


        /// <summary>
        /// Notifies under the name "Pattern Surface" only when the reference changes.
        /// </summary>
        public Mesh Surface
        {
            set
            {
                Mesh temp = _surface;
                if (temp != value)
                {
                    _surface = value;
                    NotifyPropertyChanged("Pattern Surface");
                }
            }
            get
            {
                return _surface;
            }
        }

        /// <summary>
        /// Puts a cone at the primary path's end, pointing along its end tangent, with radius
        /// tapering to zero. Size scales with the square root of the pattern area: an area of 25
        /// gives 5, so radius 0.1 and height 0.5. Without a pattern tool the scale is 1.
        /// Zero-length or missing paths give null.
        /// </summary>
        public Mesh PathArrow
        {
            get
            {
                Mesh ret = null;
                if (AppProps.PrimaryPath != null && AppProps.PrimaryPath.Length() > 0)
                {
                    double abs = (_pattern_application != null) ? Math.Sqrt(Math.Abs(_pattern_application.Area)) : 1.0;
                    double rr = 0.02 * abs, hh = 0.1 * abs;
                    ret = Mesh.CreateCone(rr, 0, AppProps.PrimaryPath.EndPoint, AppProps.PrimaryPath.EndPoint + AppProps.PrimaryPath.EndTangent * hh, 10);
                }
                return ret;
            }
        }

        public Mesh SecondaryPathArrow
        {
            get
            {
                Mesh ret = null;
                if (AppProps.SecondaryPath != null && AppProps.SecondaryPath.Length() > 0)
                {
                    double abs = (_pattern_application != null) ? Math.Sqrt(Math.Abs(_pattern_application.Area)) : 1.0;
                    double rr = 0.02 * abs, hh = 0.1 * abs;
                    ret = Mesh.CreateCone(rr, 0, AppProps.SecondaryPath.EndPoint, AppProps.SecondaryPath.EndPoint + AppProps.SecondaryPath.EndTangent * hh, 10);
                }
                return ret;
            }
        }

        /// <summary>
        /// The stored value is the snapped point, or null if the pick failed. The primary path is
        /// rebuilt at once. The other three axis setters follow the same steps for their slot.
        /// </summary>
        public Point3D PAxisStartPoint
        {
            get { return _p_axis_start_point; }
            set
            {
                _p_axis_start_point = PointOnEntityPieceAndLabel(value, StartPointTextBox, _pl0);
                ConfigurePrimaryPath();
            }
        }

        public Point3D PAxisEndPoint
        {
            get { return _p_axis_end_point; }
            set
            {
                _p_axis_end_point = PointOnEntityPieceAndLabel(value, EndPointTextBox, _pl1);
                ConfigurePrimaryPath();
            }
        }

        public Point3D SAxisStartPoint
        {
            get { return _s_axis_start_point; }
            set
            {
                _s_axis_start_point = PointOnEntityPieceAndLabel(value, SecondaryStartPointTextBox, _sl0);
                ConfigureSecondaryPath();
            }
        }

        public Point3D SAxisEndPoint
        {
            get { return _s_axis_end_point; }
            set
            {
                _s_axis_end_point = PointOnEntityPieceAndLabel(value, SecondaryEndPointTextBox, _sl1);
                ConfigureSecondaryPath();
            }
        }

        /// <summary>
        /// Fills the first empty slot in order: primary start, primary end, then secondary start
        /// and end only when UseSecondary is set. For example, with both primary points set and
        /// UseSecondary on, a click sets SAxisStartPoint. It returns true only if that slot now
        /// holds a point, and false outside pattern mode or once all slots are used.
        /// </summary>
        public bool UpdatePathPoint(Point3D pt)
        {
            bool isPathUpdated = false;
            if (AppProps != null && AppProps.IsPattern)
            {
                if (PAxisStartPoint == null)
                {
                    UpdatePrimaryStartPoint(pt);
                    isPathUpdated = PAxisStartPoint != null;
                }
                else if (PAxisEndPoint == null)
                {
                    UpdatePrimaryEndPoint(pt);
                    isPathUpdated = PAxisEndPoint != null;
                }
                else if (AppProps.UseSecondary)
                {
                    if (SAxisStartPoint == null)
                    {
                        UpdateSecondaryStartPoint(pt);
                        isPathUpdated = SAxisStartPoint != null;
                    }
                    else if (SAxisEndPoint == null)
                    {
                        UpdateSecondaryEndPoint(pt);
                        isPathUpdated = SAxisEndPoint != null;
                    }
                }
            }
            return isPathUpdated;
        }
        #endregion Properties
        #region Single


        /// <summary>
        /// Stops at the first piece containing the point, so with overlapping pieces the earlier
        /// one in InputPieces wins.
        /// </summary>
        public bool VerifyPoint(Point3D pt, out EntityPiece found_piece)
        {
            found_piece = null;
            if (pt == null)
            {
                return false;
            }

            foreach (EntityPiece ep in InputPieces)
            {
                if (Geometer.IsPointOnSubEntity(ep, pt))
                {
                    found_piece = ep;
                    break;
                }
            }

            return found_piece != null;
        }

        public Point3D SnapToNearestPiece(Point3D pt)
        {
            return SnapToNearestPiece(pt, out EntityPiece found);
        }

        /// <summary>
        /// Projects the point onto each piece and keeps the closest. The strict comparison keeps
        /// the earlier piece on ties. Pieces with no projection are skipped; if none yields one,
        /// both outputs are null.
        /// </summary>
        public Point3D SnapToNearestPiece(Point3D pt, out EntityPiece found_piece)
        {
            Point3D ret = null;
            found_piece = null;

            if (pt == null)
            {
                return null;
            }

            double mindist = double.MaxValue;
            foreach (EntityPiece ep in InputPieces)
            {
                Point3D projpt = Geometer.NearestPointOnSubEntity(ep, pt);
                if (projpt != null)
                {
                    double dist = Math.Abs(projpt.DistanceTo(pt));
                    if (dist < mindist)
                    {
                        found_piece = ep;
                        ret = projpt;
                        mindist = dist;
                    }
                }
            }

            return ret;
        }


        public EntityPiece PieceAtLocation
        {
            get { return _piece_at_location; }
        }

        public Point3D ValidLocation
        {
            get { return _valid_location; }
        }

        /// <summary>
        /// The point is cloned so later changes to the caller's point do not move the bolt. The
        /// notification lets the single-bolt preview be rebuilt.
        /// </summary>
        public void UpdateLocationAndPiece(Point3D pt, EntityPiece piece)
        {
            _valid_location = (pt != null) ? pt.Clone() as Point3D : null;
            _piece_at_location = piece;
            NotifyPropertyChanged("One Construct");
        }

        /// <summary>
        /// Snapping writes _piece_at_location directly through the out argument. A failed snap sets
        /// both the location and the piece to null but leaves _valid_location as it was. Because
        /// OneConstruct needs a piece, the preview bolt disappears in that case.
        /// </summary>
        public Point3D LocationGlobal
        {
            get
            {
                return _location_global;
            }
            set
            {
                _location_global = SnapToNearestPiece(value, out _piece_at_location);
                if (_location_global != null)
                {
                    UpdateLocationAndPiece((_piece_at_location != null) ? _location_global : null, _piece_at_location);
                }
            }
        }

        private Point3D _location_global;

        private EntityPiece _piece_at_location = null;

        private Point3D _valid_location = null;

        /// <summary>
        /// Builds a new preview bolt on each read. The direction is derived from the application
        /// properties and the face or edge piece under the location. Null is returned until both
        /// location and piece are known.
        /// </summary>
        public Entity OneConstruct
        {
            get
            {
                Entity ret = null;


                if (AppProps != null && bolt_prop_picker != null && _valid_location != null && _piece_at_location != null)
                {
                    Vector3D dir = PointCloudPatternGeometryNode.GetDirection(AppProps, _piece_at_location, _valid_location);
                    ret = BoltNodeView.construct_bolt_simple(AppProps, _valid_location, dir, SelectedBoltData, PreviewLayerName, true);
                }

                return ret;
            }
        }

        /// <summary>
        /// True means clicks in the viewport place the single bolt. OperationChanged and the
        /// radio-button handler switch it.
        /// </summary>
        public bool SetLocation { get; set; }
        #endregion Single

        /// <summary>
        /// Both radio buttons share this handler and are told apart by Name. Only the button
        /// becoming checked changes SetLocation.
        /// </summary>
        private void GlobalXYZ_Checked(object sender, RoutedEventArgs e)
        {
            if (sender is RadioButton)
            {
                RadioButton rb = sender as RadioButton;
                if (rb.Name == "GlobalXYZ")
                {
                    if (rb.IsChecked == true)
                    {
                        SetLocation = false;
                    }
                }
                else if (rb.Name == "Freehand")
                {
                    if (rb.IsChecked == true)
                    {
                        SetLocation = true;
                    }
                }
            }
        }

        /// <summary>
        /// Clearing the drill point means the next change to the "Radial" orientation prompts for a
        /// new one and raises SelectDrillPoint.
        /// </summary>
        private void changeRadialDrillPoint(object sender, RoutedEventArgs e)
        {
            AppProps.RadialPoint = null;
        }
    }
}
