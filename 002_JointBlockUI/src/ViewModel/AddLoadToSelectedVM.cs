/*
 * Backs the dialog that adds or edits a load or support pressure on the selected faces, edges or
 * vertices, passing each edit straight through to the wrapped AddLoadToSelectedModel and its
 * LoadPropertyData. Staged projects get a grid of per-stage magnitude factors, limited to the
 * stages from the install stage up to, but not including, the removal stage. When auto-preview is
 * on and a view context is given, changes to this view model, to the linear direction or to the
 * viewport's current stage redraw temporary arrows and magnitude labels through the geometry
 * graph's TemporaryGeom. On OK the grid rows are checked and written back into the load's stage
 * factors. Closing the window restores the hidden edited node and detaches the preview handlers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using RFC;
using RFC.GenericViewModel;
using RFC.UserInterface;
using JointBlock_Model;
using devDept.Geometry;
using devDept.Eyeshot.Entities;
using devDept.Eyeshot;
using devDept.Eyeshot.Labels;
using System.Drawing;
using System.Collections.ObjectModel;

namespace JointBlock_UI.ViewModel
{
    /// <summary>
    /// Lives for one dialog session. In edit mode the edited node stays hidden from the visibility
    /// tree until the window closes.
    /// </summary>
    public class AddLoadToSelectedVM : DialogViewModelBase
    {
        /// <summary>
        /// Holds the load being edited, so every property below reads and writes through it rather
        /// than keeping its own copy, apart from the cached removal stage.
        /// </summary>
        private AddLoadToSelectedModel _model;
        /// <summary>
        /// Selection level (face, edge or vertex) that picks the unit text, the validation rules
        /// and the preview geometry.
        /// </summary>
        private EntityLevel _appliedOn;
        private bool _isEdit;
        /// <summary>
        /// Empty means no specific title was chosen, and WindowTitle then falls back to
        /// DefaultTitle.
        /// </summary>
        private string _WindowTitle = "";
        /// <summary>
        /// With auto-preview the manual Preview button is hidden, and the preview follows property
        /// changes instead.
        /// </summary>
        private bool _autoPreview;

        private readonly CADProjectViewContext _viewContext;
        /// <summary>
        /// Tree node of the existing load in edit mode, hidden while the dialog is open so that its
        /// arrows don't overlap the preview.
        /// </summary>
        private BoundaryApplicationGeometryNode _editedNode;

        public AddLoadToSelectedVM(AddLoadToSelectedModel model, EntityLevel appliedOn, bool isEdit = false, CADProjectViewContext viewContext = null, bool autoPreview = false, BoundaryApplicationGeometryNode editedNode = null)
        {
            // The title depends on the runtime type of the load data. A type that is neither
            // support pressure nor joint-block load keeps the empty title.
            if (model.LoadPropertyData is SupportPressureConditions)
                _WindowTitle = isEdit ? "Edit Support Pressure" : "Add Support Pressure to Selected";
            else if (model.LoadPropertyData is JointBlockLoadConditionsBase)
                _WindowTitle = isEdit ? "Edit Load" : "Add Load to Selected";

            _model = model;
            _appliedOn = appliedOn;
            _isEdit = isEdit;
            _autoPreview = autoPreview;

            _viewContext = viewContext;
            _editedNode = editedNode;

            // Reasons for not subscribing when PreviewLoad()'s viewContext == null
            // - Because you're prompting UpdateGeomGraphBoundariesForEditPreview() to add/remove a node anyways
            // - Because you're prompting a preview from within a Toolbar Add Command, the geometry has not been added to the GeomGraph yet (trap #1) and so it will break
            // - Because you're potentially subscribing to one and only one AddLoadToSelectedVM (the wrong one)
            if (_viewContext != null && _autoPreview)
            {
                // Fires for any change on the current LinearDir object, but only previews when the
                // model has flagged a direction change. It then clears the flag so the next
                // unrelated change on that object doesn't redraw.
                LinearDir.PropertyChanged += delegate (object s, System.ComponentModel.PropertyChangedEventArgs e)
                {
                    if (_model.LinearDirChanged)
                    {
                        PreviewLoad();
                        _model.LinearDirChanged = false;
                    }
                };

                // Redraws when the user steps the viewport to another stage, because load
                // visibility and stage factors depend on the current stage.
                _viewContext.PropertyChanged += PropertyChanged_PreviewLoad;
                // Every notification this view model raises, including whole-object refreshes, now
                // triggers PreviewLoad.
                this.PropertyChanged += changedProperty;
            }

            // Undone in ShowHiddenLoad when the window closes.
            if (_isEdit && _editedNode != null)
                _editedNode.hide_from_visibility_tree = true;

            _stageFactors = new ObservableCollection<IndividualLoadingStageFactorViewModel>();
            // Builds one grid row per stage already factored on the load, in stage order, with
            // each row's Stage set from its dictionary key.
            foreach (var stageFactor in _model.LoadPropertyData.StageFactors.OrderedStageValues())
            {
                var stageFactors = new LoadStageFactors();
                stageFactors = stageFactor.Value;
                stageFactors.Stage = stageFactor.Key;
                _stageFactors.Add(new IndividualLoadingStageFactorViewModel(stageFactors));
            }

            // Must be cached before AllowableStages is built below, because the RemovalStage
            // getter reads this field.
            _removalStage = _model.RemovalStage;

            // Allowable stages run from InstallStage inclusive to RemovalStage exclusive; for
            // example, install at stage 2 and removal at stage 5 gives stages 2, 3 and 4.
            AllowableStages = new ObservableCollection<Stage>(_model.LoadPropertyData.StagedProject.Stages.Where(s => _model.LoadPropertyData.StagedProject.lessThanOrEqual(InstallStage, s) && _model.LoadPropertyData.StagedProject.lessThan(s, RemovalStage)));

            // Closing by any route, OK or cancel, restores the hidden node and unsubscribes the
            // handlers.
            Closing += delegate (object sender, EventArgs e) { OnWindowClosed(); };
        }

        public override string DefaultTitle => "Add Load to Selected";
        public string WindowTitle
        {
            get
            {
                // An empty title from the constructor yields DefaultTitle.
                if (_WindowTitle == "")
                    return DefaultTitle;
                return _WindowTitle;
            }
            set
            {
                if (_WindowTitle != value)
                {
                    _WindowTitle = value;
                    NotifyPropertyChanged(nameof(WindowTitle));
                }
            }
        }

        /// <summary>
        /// Support pressure keeps its load type fixed, so the combo is disabled for it.
        /// </summary>
        public bool IsLoadTypeEnabled
        {
            get
            {
                return !(_model.LoadPropertyData is SupportPressureConditions);
            }
        }
        /// <summary>
        /// The active/passive choice only applies to support pressure and is shown only then.
        /// </summary>
        public bool IsForceApplicationVisible
        {
            get
            {
                return _model.LoadPropertyData is SupportPressureConditions;
            }
        }
        /// <summary>
        /// For other loads the getter reports PASSIVE and the setter does nothing, so the binding
        /// stays harmless.
        /// </summary>
        public SupportPressureConditions.eForceApplication forceApplication
        {
            get
            {
                var supportPressure = _model.LoadPropertyData as SupportPressureConditions;
                if (supportPressure != null)
                    return supportPressure.forceApplication;
                return SupportPressureConditions.eForceApplication.PASSIVE;
            }
            set
            {
                var supportPressure = _model.LoadPropertyData as SupportPressureConditions;
                if (supportPressure != null)
                    supportPressure.forceApplication = value;
            }
        }

        public string LoadName
        {
            get { return _model.LoadPropertyData.Name; }
            set
            {
                if (_model.LoadPropertyData.Name != value)
                {
                    _model.LoadPropertyData.Name = value;
                    NotifyPropertyChanged(nameof(LoadName));
                }
            }
        }
        public System.Windows.Media.Color LoadColour
        {
            get { return _model.LoadPropertyData.Colour; }
            set
            {
                if (_model.LoadPropertyData.Colour != value)
                {
                    _model.LoadPropertyData.Colour = value;
                    NotifyPropertyChanged(nameof(LoadColour));
                }
            }
        }

        /// <summary>
        /// Comes from the model; the combo is shown only when more than one choice exists.
        /// </summary>
        public List<LoadConditions.LoadType> LoadTypes => _model.LoadTypes;

        public bool LoadComboVisibility => LoadTypes.Count > 1;

        /// <summary>
        /// Changing the type makes the model rebuild its load data for the current selection level
        /// and resets the colour.
        /// </summary>
        public LoadConditions.LoadType LoadTypeIndex
        {
            get
            {
                return _model.LoadPropertyData.LoadTypeIndex;
            }
            set
            {
                if (_model.LoadPropertyData.LoadTypeIndex != value)
                {
                    _model.LoadPropertyData.LoadTypeIndex = value;

                    _model.UpdateLoadType(_appliedOn);
                    // Always uses the colour at the UNIFORM index of DEFAULT_COLOURS, whatever the
                    // new type is.
                    SetDefaultLoadColour();

                    // A null property name tells bindings to refresh every property, since
                    // headers, visibilities and magnitudes all depend on the load type.
                    NotifyPropertyChanged(null);
                }
            }
        }

        private void SetDefaultLoadColour()
        {
            var defaultColour = LoadConditions.DEFAULT_COLOURS;
            LoadColour = defaultColour[(int)LoadConditions.LoadType.UNIFORM];
        }

        /// <summary>
        /// Types other than UNIFORM and ELEVATION get an empty header.
        /// </summary>
        public string MagnitudeHeader
        {
            get
            {
                switch (LoadTypeIndex)
                {
                    case LoadConditions.LoadType.UNIFORM: return "Magnitude";
                    case LoadConditions.LoadType.ELEVATION: return "Top Magnitude/Delta";
                    default: return "";
                }
            }
        }

        /// <summary>
        /// Unit label for the elevation delta, force per length, because the delta is the change of
        /// magnitude per unit length.
        /// </summary>
        public string DeltaUnitText => $"({_model.LoadPropertyData.StagedProject.GetUnits().force(Units.LabelLength.FULL)}/{_model.LoadPropertyData.StagedProject.GetUnits().length(Units.LabelLength.FULL)})";


        public bool UniformMagnitudeVisibility => LoadTypeIndex == LoadConditions.LoadType.UNIFORM;

        /// <summary>
        /// Setting the value also pushes it to every magnitude the model holds, and the model is
        /// told whether this is an edit.
        /// </summary>
        public double UniformMagnitude
        {
            get { return _model.LoadPropertyData.UniformLoad.Magnitude; }
            set
            {
                if (_model.LoadPropertyData.UniformLoad.Magnitude != value)
                {
                    _model.LoadPropertyData.UniformLoad.Magnitude = value;
                    _model.ChangeAllMagnitudes(_isEdit, value);
                    NotifyPropertyChanged(nameof(UniformMagnitude));
                }
            }
        }

        /// <summary>
        /// A new ToolTip is built on every read, and only elevation loads get one; the others
        /// return null so no tip shows.
        /// </summary>
        public System.Windows.Controls.ToolTip MagnitudeToolTip
        {
            get
            {
                var toolTip = new System.Windows.Controls.ToolTip();
                switch (LoadTypeIndex)
                {
                    case LoadConditions.LoadType.ELEVATION: toolTip.Content = "Magnitude at \"Top\" of geometry"; return toolTip;
                    default: return null;
                }
            }
        }

        /// <summary>
        /// The magnitude is a pressure on faces, a line load on edges and a point force otherwise.
        /// A face shows force over length followed by 2, an edge force over length, and a vertex
        /// force alone.
        /// </summary>
        public string MagnitudeUnitText
        {
            get
            {
                var units = _model.LoadPropertyData.StagedProject.GetUnits();
                switch (_appliedOn)
                {
                    case EntityLevel.Face: return $"({units.force(Units.LabelLength.FULL)}/{units.length(Units.LabelLength.FULL)}2)";
                    case EntityLevel.Edge: return $"({units.force(Units.LabelLength.FULL)}/{units.length(Units.LabelLength.FULL)})";
                    default: return $"({units.force(Units.LabelLength.FULL)})";
                }
            }
        }

        public bool TopDeltaVisibility => LoadTypeIndex == LoadConditions.LoadType.ELEVATION;

        /// <summary>
        /// After the value changes, the model recomputes the elevation magnitudes that depend on
        /// the top magnitude and the delta.
        /// </summary>
        public double TopElevationMagnitude
        {
            get { return _model.LoadPropertyData.ElevationLoad.TopElevationMagnitude; }
            set
            {
                if (_model.LoadPropertyData.ElevationLoad.TopElevationMagnitude != value)
                {
                    _model.LoadPropertyData.ElevationLoad.TopElevationMagnitude = value;

                    NotifyPropertyChanged(nameof(TopElevationMagnitude));

                    _model.SetElevationMagnitudes();
                }
            }
        }

        /// <summary>
        /// Same recompute as TopElevationMagnitude, since each load point's magnitude depends on
        /// both values.
        /// </summary>
        public double DeltaElevationPerUnitLength
        {
            get { return _model.LoadPropertyData.ElevationLoad.DeltaElevationPerUnitLength; }
            set
            {
                if (_model.LoadPropertyData.ElevationLoad.DeltaElevationPerUnitLength != value)
                {
                    _model.LoadPropertyData.ElevationLoad.DeltaElevationPerUnitLength = value;
                    NotifyPropertyChanged(nameof(DeltaElevationPerUnitLength));

                    _model.SetElevationMagnitudes();
                }
            }
        }

        public static System.Windows.Controls.ToolTip DeltaToolTip => new System.Windows.Controls.ToolTip() { Content = "Change of magnitude per unit length" };

        /// <summary>
        /// Replacing the object here doesn't move the constructor's subscription, which stays on
        /// the object present at construction.
        /// </summary>
        public LinearDirection LinearDir
        {
            get { return _model.LinearDir; }
            set
            {
                if (_model.LinearDir != value)
                {
                    _model.LinearDir = value;
                    NotifyPropertyChanged(nameof(LinearDir));
                }
            }
        }
        public bool IsProjectStaged => _model.IsProjectStaged;
        /// <summary>
        /// Null signals an unstaged project, where the stage pickers have nothing to list.
        /// </summary>
        public IReadOnlyObservableCollection<Stage> Stages
        {
            get
            {
                if (!IsProjectStaged)
                    return null;
                return _model.LoadPropertyData.StagedProject.Stages;
            }
        }

        /// <summary>
        /// Install and removal stages must stay ordered with removal after install. Moving install
        /// to or past removal resets removal to AFTER_LAST, which also recomputes the allowable
        /// stages through the RemovalStage setter.
        /// </summary>
        public Stage InstallStage
        {
            get
            {
                return _model.InstallStage;
            }
            set
            {
                if (_model.InstallStage != value)
                {
                    _model.InstallStage = value;

                    if (_model.LoadPropertyData.StagedProject.lessThanOrEqual(RemovalStage, value))
                        RemovalStage = Stage.AFTER_LAST;

                    NotifyPropertyChanged(nameof(InstallStage));
                    NotifyPropertyChanged(nameof(RemovalStages));
                    // Rows whose stage falls outside the new window are moved to the first allowed
                    // stage.
                    UpdateAllowableStagesInStageFactors();
                }
            }
        }

        public System.Collections.ObjectModel.ObservableCollection<Stage> RemovalStages => _model.RemovalStages;

        /// <summary>
        /// Cached copy of the model's removal stage, written in step with it by the setter.
        /// </summary>
        private Stage _removalStage;

        public Stage RemovalStage
        {
            get { return _removalStage; }
            set
            {
                if (_removalStage != value)
                {
                    // The cache and the model are updated together, so the getter never disagrees
                    // with what OnOkay sees.
                    _removalStage = _model.RemovalStage = value;
                    NotifyPropertyChanged(nameof(RemovalStage));
                    UpdateAllowableStagesInStageFactors();
                }
            }
        }

        /// <summary>
        /// Called after either stage bound changes. Any row left outside [install, removal) is
        /// moved onto the first allowable stage, which needs at least one allowable stage whenever
        /// such a row exists, since First() throws on an empty collection.
        /// </summary>
        private void UpdateAllowableStagesInStageFactors()
        {
            AllowableStages = new ObservableCollection<Stage>(_model.LoadPropertyData.StagedProject.Stages.Where(s => _model.LoadPropertyData.StagedProject.lessThanOrEqual(InstallStage, s) && _model.LoadPropertyData.StagedProject.lessThan(s, RemovalStage)));

            foreach (var stageFactor in StageFactors)
                if (!AllowableStages.Contains(stageFactor.FactoredStage))
                    stageFactor.FactoredStage = AllowableStages.First();
        }

        /// <summary>
        /// Replaced as a whole rather than changed in place. The setter always notifies, which also
        /// triggers a preview when auto-preview is on.
        /// </summary>
        private ObservableCollection<Stage> _allowableStages;
        public ObservableCollection<Stage> AllowableStages
        {
            get { return _allowableStages; }
            set { _allowableStages = value; NotifyPropertyChanged(nameof(AllowableStages)); }
        }

        public bool ApplyStageFactors
        {
            get { return _model.LoadPropertyData.ApplyStageFactors; }
            set
            {
                if (_model.LoadPropertyData.ApplyStageFactors != value)
                {
                    _model.LoadPropertyData.ApplyStageFactors = value;
                    NotifyPropertyChanged(nameof(ApplyStageFactors));
                }
            }
        }
        /// <summary>
        /// Edited only in this view model and copied into the load's stage factors on OK. The
        /// setter raises no notification.
        /// </summary>
        private ObservableCollection<IndividualLoadingStageFactorViewModel> _stageFactors;
        public ObservableCollection<IndividualLoadingStageFactorViewModel> StageFactors
        {
            get { return _stageFactors; }
            set
            {
                if (value != _stageFactors)
                {
                    _stageFactors = value;
                }
            }
        }

        private RelayCommand _addRowCommand;
        public ICommand addRowCommand
        {
            get
            {
                if (_addRowCommand == null)
                {
                    _addRowCommand = new RelayCommand(p => OnAddRow(), p => CanAddRow());
                }
                return _addRowCommand;
            }
        }

        /// <summary>
        /// Rows are capped at the number of stages a factor can apply to. With a set removal stage
        /// the cap is subtract(RemovalStage, InstallStage). With AFTER_LAST it is measured to the
        /// last real stage plus one, so the last stage itself can also carry a factor.
        /// </summary>
        private bool CanAddRow()
        {
            if (!IsProjectStaged)
                return false;

            // If there are already rows at all the previous stages between the install/remove stages
            if (RemovalStage != Stage.AFTER_LAST)
            {
                if (StageFactors.Count < _model.LoadPropertyData.StagedProject.subtract(RemovalStage, InstallStage))
                    return true;
            }
            else if (StageFactors.Count < _model.LoadPropertyData.StagedProject.subtract(_model.LoadPropertyData.StagedProject.Stages[_model.LoadPropertyData.StagedProject.Stages.Count - 1], InstallStage) + 1)
                return true;

            return false;
        }
        /// <summary>
        /// New rows start with magnitude defaults from a fresh LoadStageFactors and the first
        /// allowable stage not yet used.
        /// </summary>
        private void OnAddRow()
        {
            var sf = new IndividualLoadingStageFactorViewModel(new LoadStageFactors());
            sf.FactoredStage = GetLatestStage();
            StageFactors.Add(sf);
        }

        private RelayCommand _deleteRowCommand;
        public ICommand deleteRowCommand
        {
            get
            {
                if (_deleteRowCommand == null)
                {
                    _deleteRowCommand = new RelayCommand(p => OnDeleteRows(), p => CanDeleteRows());
                }
                return _deleteRowCommand;
            }
        }

        /// <summary>
        /// Deleting is offered whenever rows exist, even if none is selected. In that case
        /// OnDeleteRows removes nothing.
        /// </summary>
        private bool CanDeleteRows()
        {
            if (!IsProjectStaged)
                return false;
                
            if (StageFactors.Count != 0)
                return true;
            return false;
        }
        /// <summary>
        /// Selection comes from the IsSelected flags kept by OnSelectedItemsChanged. ToList takes a
        /// snapshot before removal starts.
        /// </summary>
        private void OnDeleteRows()
        {
            StageFactors.RemoveRange(StageFactors.Where(x => x.IsSelected).ToList());
        }

        private RelayCommand _selectedItemsChanged;
        public ICommand SelectedItemsChanged
        {
            get
            {
                if (_selectedItemsChanged == null)
                {
                    _selectedItemsChanged = new RelayCommand(p => OnSelectedItemsChanged(p));
                }
                return _selectedItemsChanged;
            }
        }

        private void ClearAllRowSelection()
        {
            foreach (var stageFactor in StageFactors)
                stageFactor.IsSelected = false;
        }

        /// <summary>
        /// Replaces the whole selection. Flags are cleared first and then set only for rows in the
        /// new list. A parameter that isn't an IList&lt;object&gt; leaves no row selected.
        /// </summary>
        public void OnSelectedItemsChanged(Object parameter)
        {
            ClearAllRowSelection();
            IList<object> updatedSelectedItems = parameter as IList<object>;
            if (updatedSelectedItems != null)
            {
                foreach (var item in updatedSelectedItems)
                {
                    if (item is IndividualLoadingStageFactorViewModel factoredLoad)
                        factoredLoad.IsSelected = true;
                }
            }
        }

        /// <summary>
        /// Rows fail if their stage is before install, after removal, or already used by an earlier
        /// row. For example, two rows both on stage 3 fail at the second one. Unstaged projects
        /// always pass because the grid isn't used.
        /// </summary>
        public bool VerifyStageFactors()
        {
            if (!IsProjectStaged)
                return true;

            // Collects stages already seen, to catch duplicates in a single pass.
            var stagesFactoredSet = new HashSet<Stage>();

            foreach (var stageFactor in StageFactors)
                if (_model.LoadPropertyData.StagedProject.lessThan(stageFactor.FactoredStage, InstallStage) || 
                    _model.LoadPropertyData.StagedProject.lessThan(RemovalStage, stageFactor.FactoredStage) || 
                    stagesFactoredSet.Contains(stageFactor.FactoredStage))
                {
                    // Just so that whenever a window is closed and this method returns false...
                    // The Verify Go Back & Fix button won't be looking for null and you won't get into this trap again 
                    // where the notification is a must.
                    // It's a method notification then.
                    NotifyPropertyChanged(nameof(VerifyStageFactors));
                    // Stops at the first bad row, so later rows are not checked.
                    return false;
                }
                else
                    stagesFactoredSet.Add(stageFactor.FactoredStage);

            return true;
        }

        /// <summary>
        /// Returns the first allowable stage that has no stage factor yet
        /// </summary>
        private Stage GetLatestStage()
        {
            foreach (var stage in AllowableStages)
                if (!StageFactors.Select(sf => sf.FactoredStage).Contains(stage))
                    return stage;

            // When every allowable stage already has a row, the first one is reused. The resulting
            // duplicate is rejected by VerifyStageFactors on OK. Indexing an empty AllowableStages
            // throws.
            return AllowableStages[0];
        }

        public bool PreviewButtonVisibility => !_autoPreview;
        #region Preview Command
        private RelayCommand _previewCommand;
        public ICommand PreviewCommand => _previewCommand ?? (_previewCommand = new RelayCommand(OnPreview, CanPreview));

        /// <summary>
        /// Preview needs a viewport to draw into and parameters that are valid for the selection
        /// level.
        /// </summary>
        private bool CanPreview(object obj)
        {
            if (_viewContext == null)
                return false;
            if (!_model.ValidateParameters(_appliedOn))
                return false;
            return true;
        }

        private void OnPreview(object obj)
        {
            PreviewLoad();
        }

        /// <summary>
        /// Only stage switches in the viewport matter here. Other view context changes are ignored.
        /// </summary>
        private void PropertyChanged_PreviewLoad(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(_viewContext.CurrentStage) && _autoPreview)
            {
                PreviewLoad();
            }
        }

        /// <summary>
        /// Handles every property notification from this view model, and each one rebuilds the
        /// whole preview.
        /// </summary>
        public void changedProperty(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            PreviewLoad();
        }

        /// <summary>
        /// Builds temporary arrows and labels for the current viewport stage. It draws nothing
        /// before the install stage or from the removal stage on. Invalid parameters, no view
        /// context, or no points to draw all end any preview that is already showing.
        /// </summary>
        private void PreviewLoad()
        {
            if (_viewContext == null || !_model.ValidateParameters(_appliedOn))
            {
                _model.Project.GeomGraph.TemporaryGeom.EndPreview();
                return;
            }

            List<Tuple<Entity, string, PropertyData, LabelModel>> PointL = null;

            // A null InstallStage or RemovalStage skips its check, so the load is treated as
            // active at that end.
            if (InstallStage != null && _model.Project.lessThan(_viewContext.CurrentStage, InstallStage))
            {
                // Do nothing since the current stage is before the install stage
            }
            else if (RemovalStage != null && _model.Project.lessThanOrEqual(RemovalStage, _viewContext.CurrentStage))
            {
                // No load arrows either since the load has been removed
            }
            else
            {
                PointL = new List<Tuple<Entity, string, PropertyData, LabelModel>>();

                // Sets the spacing of the sample points along edges and face boundaries.
                var pointDiscretization = this.GetPointDiscretization();

                BoundaryBCDrawData drawData = null;

                if (_appliedOn == EntityLevel.Edge)
                    drawData = UpdateLoadEdgeDrawData(pointDiscretization);
                else if (_appliedOn == EntityLevel.Vertex)
                    drawData = UpdateLoadVertexDrawData();
                else if (_appliedOn == EntityLevel.Face)
                    drawData = UpdateLoadFaceDrawData(pointDiscretization);

                // Null draw data comes from the edge or vertex builders when the load data is
                // null, or when the level is none of the three handled ones.
                if (drawData != null)
                {
                    var pointList = drawData.draw_pts;

                    if (pointList != null && pointList.Count > 0)
                    {
                        //Add arrow and text for expected uplift support reaction
                        System.Drawing.Font arialFont = new System.Drawing.Font("Arial", 8, System.Drawing.FontStyle.Bold);
                        System.Drawing.Color textColour = ThemeControl.GetViewportColor("NodeTextColor");
                        System.Drawing.Color outlineColour = ThemeControl.GetViewportColor("ViewCubeText");

                        //Support Pressure Arrows same code.
                        for (int i = 0; i < drawData.draw_pts.Count; i++)
                        {
                            string txt = drawData.draw_magnitudes[i];
                            // Each label is offset on screen from its point by the Point2D(0, 30)
                            // offset so that it sits apart from the arrow.
                            TextLabelWithOffset supportPressureNodeTextLabel = new TextLabelWithOffset(drawData.draw_pts[i], txt, arialFont, textColour, outlineColour, new Point2D(0, 30));
                            supportPressureNodeTextLabel.is_nodal = false;
                            supportPressureNodeTextLabel.is_custom = true;
                            supportPressureNodeTextLabel.Alignment = ContentAlignment.MiddleCenter;
                            // The point's string form serves as the label model's name.
                            BCTextLabelModel labelModel = new BCTextLabelModel(drawData.draw_pts[i].ToString(), drawData.draw_pts[i], supportPressureNodeTextLabel);

                            //Add Reaction Arrow
                            Vector3D normal = drawData.draw_normals[i];
                            // Each entry pairs the arrow mesh with an empty string, the load data
                            // and its label, as SetLoadForSelectedPreview expects.
                            var reactionArrow = new Tuple<Entity, string, PropertyData, LabelModel>(CreateOneArrow(drawData.draw_pts[i], normal), "", _model.LoadPropertyData, labelModel);
                            PointL.Add(reactionArrow);
                        }
                    }
                }                
            }
            if (PointL != null && PointL.Any())
            {
                // Replaces whatever preview was shown before with the new arrows.
                _model.Project.GeomGraph.TemporaryGeom.SetLoadForSelectedPreview(PointL);
            }
            else
            {
                _model.Project.GeomGraph.TemporaryGeom.EndPreview();
            }
        }

        /// <summary>
        /// Samples about ten segments across the model: a bounding-box diagonal of 50 gives a
        /// spacing of 5. Without an external shell bounding box, 100 is used.
        /// </summary>
        private double GetPointDiscretization()
        {
            Point3D point1, point2;
            if (!_model.Project.GeomGraph.BoundingBoxOfExternalShell(out point1, out point2))
                return 100;

            return Math.Abs(point1.DistanceTo(point2)) / 10;
        }

        /// <summary>
        /// A load with a constant normal uses it as is, and the linear direction flip is not
        /// applied. Other loads take the piece's own normal, reversed when LinearDir.FlipDirection
        /// is set.
        /// </summary>
        private Vector3D GetNormal(EntityPiece piece, LoadConditions prop)
        {
            if (prop.isConstantNormal()) return prop.getConstantNormal();

            var normal = new Vector3D((piece.GetNormal()).ToArray());
            if (LinearDir.FlipDirection)
                normal *= -1;

            return normal;
        }

        /// <summary>
        /// Builds one arrow mesh anchored at the load point, in the load's colour.
        /// </summary>
        private Mesh CreateOneArrow(Point3D one, Vector3D normal)
        {
            // The arrow is first made pointing against the normal.
            Vector3D arrowDir = new Vector3D(-normal.X, -normal.Y, -normal.Z);
            var arrow = Mesh.CreateArrow(one, arrowDir, 0.015, 0.4, 0.1, 0.3, 4, Mesh.natureType.Smooth, Mesh.edgeStyleType.Sharp);
            arrow.Rotate(Math.PI, one, one);
            var mirrorTransform = new Transformation();
            // The mirror plane is perpendicular to the arrow direction and passes through one +
            // normal·0.35, halfway between the anchor and one + normal·0.7, so it moves the arrow
            // to the far side of that plane.
            var origin = one + normal * 0.7 / 2;
            mirrorTransform.Mirror(origin, arrowDir);
            arrow.TransformBy(mirrorTransform);

            // Converts the WPF load colour to the System.Drawing colour the mesh uses, keeping
            // alpha.
            arrow.Color = System.Drawing.Color.FromArgb(_model.LoadPropertyData.Colour.A, _model.LoadPropertyData.Colour.R, _model.LoadPropertyData.Colour.G, _model.LoadPropertyData.Colour.B);
            arrow.ColorMethod = colorMethodType.byLayer;
            // Bounds and normals are refreshed after the transforms so that the mesh draws and
            // shades correctly.
            Geometer.UpdateBoundingBox(arrow);
            arrow.UpdateNormals();

            return arrow;
        }

        /// <summary>
        /// Samples each selected edge that is a LinearPath every pointDiscretization along its
        /// length. Each sample gets the piece's normal and a label. Pieces of other curve types add
        /// nothing.
        /// </summary>
        private BoundaryBCDrawData UpdateLoadEdgeDrawData(double pointDiscretization)
        {
            LoadConditions prop = _model.LoadPropertyData;
            if (prop == null) return null;

            List<Point3D> pointList = new List<Point3D>();
            List<Vector3D> normalList = new List<Vector3D>();
            List<string> valueList = new List<string>();

            double mag = 1;
            // The stage factor of the current viewport stage scales the elevation text. Uniform
            // labels come from prop.Magnitude for the stage and point instead.
            if (prop.ApplyStageFactors)
                mag = prop.StageFactors[_viewContext.CurrentStage].MagnitudeFactor;

            if (prop.LoadTypeIndex == LoadConditions.LoadType.UNIFORM)
            {
                foreach (EntityPiece piece in _model.EditedSubents)
                {
                    if (piece.Entity != null)
                    {
                        var one = piece.Entity as LinearPath;
                        var pointArray = one?.GetPointsByLength(pointDiscretization);
                        if (pointArray != null)
                        {
                            foreach (Point3D loadPoint in pointArray)
                            {
                                Vector3D normal = GetNormal(piece, prop);
                                normalList.Add(normal);
                                // G4 keeps four significant digits, so 12.34567 is shown as 12.35.
                                valueList.Add(string.Format("{0:G4}", prop.Magnitude(_viewContext.CurrentStage, loadPoint)));
                            }
                            pointList.AddRange(pointArray);
                        }
                    }
                }
            }
            else if (prop.LoadTypeIndex == LoadConditions.LoadType.ELEVATION)
            {
                foreach (EntityPiece piece in _model.EditedSubents)
                {
                    var one = piece.Entity as LinearPath;
                    var pointArray = one?.GetPointsByLength(pointDiscretization);
                    if (piece.Entity != null && pointArray != null)
                    {
                        for (int i = 0; i < pointArray.Length; i++)
                        {
                            Vector3D normal = GetNormal(piece, prop);
                            normalList.Add(normal);
                            // Every point on the edge shows the same top/delta pair. For example,
                            // a top of 12.34567, a delta of 0.5 and a factor of 2 give "24.69 /
                            // 1".
                            var valueString = $"{string.Format("{0:G4}", prop.ElevationLoad.TopElevationMagnitude * mag)} / " + $"{string.Format("{0:G4}", prop.ElevationLoad.DeltaElevationPerUnitLength * mag)}";
                            valueList.Add(valueString);
                        }
                        pointList.AddRange(pointArray);
                    }
                }
            }
            return new BoundaryBCDrawData(pointList, normalList, valueList);
        }

        /// <summary>
        /// Only vertex-level pieces are drawn. Each is one arrow at the point's position, for
        /// pieces whose entity is a Point.
        /// </summary>
        private BoundaryBCDrawData UpdateLoadVertexDrawData()
        {
            var currentSelectedList = _model.EditedSubents.Where(s => s.EntityLevel == EntityLevel.Vertex).ToList();

            LoadConditions prop = _model.LoadPropertyData;
            if (prop == null) return null;

            List<Point3D> pointList = new List<Point3D>();
            List<Vector3D> normalList = new List<Vector3D>();
            List<string> valueList = new List<string>();

            double mag = 1;
            if (prop.ApplyStageFactors)
                mag = prop.StageFactors[_viewContext.CurrentStage].MagnitudeFactor;

            if (prop.LoadTypeIndex == LoadConditions.LoadType.UNIFORM)
            {
                foreach (EntityPiece piece in currentSelectedList)
                {
                    if (piece.Entity != null)
                    {
                        var normal = GetNormal(piece, prop);
                        normalList.Add(normal);

                        // The normal was already added above, before this type check.
                        if (piece.Entity is devDept.Eyeshot.Entities.Point point)
                        {
                            pointList.Add(point.Position);
                            valueList.Add(string.Format("{0:G4}", prop.Magnitude(_viewContext.CurrentStage, point.Position)));
                        }
                    }
                }
            }
            else if (prop.LoadTypeIndex == LoadConditions.LoadType.ELEVATION)
            {
                foreach (EntityPiece piece in currentSelectedList)
                {
                    if (piece.Entity != null)
                    {
                        var normal = GetNormal(piece, prop);
                        normalList.Add(normal);

                        if (piece.Entity is devDept.Eyeshot.Entities.Point point)
                        {
                            pointList.Add(point.Position);
                        }
                        var valueString = $"{string.Format("{0:G4}", prop.ElevationLoad.TopElevationMagnitude * mag)} / " + $"{string.Format("{0:G4}", prop.ElevationLoad.DeltaElevationPerUnitLength * mag)}";
                        valueList.Add(valueString);
                    }
                }
            }
            return new BoundaryBCDrawData(pointList, normalList, valueList);
        }

        /// <summary>
        /// Face loads draw either at the load's precomputed points or, with no uniform points,
        /// along each face boundary. The arrow normal at each point is looked up from the selected
        /// faces' planes, regions and normals.
        /// </summary>
        private BoundaryBCDrawData UpdateLoadFaceDrawData(double pointDiscretization)
        {
            var currentSelectedList = _model.EditedSubents.Where(s => s.EntityLevel == EntityLevel.Face).ToList();

            LoadConditions prop = _model.LoadPropertyData;

            List<Point3D> pointList = new List<Point3D>();
            List<Vector3D> normalList = new List<Vector3D>();
            List<string> valueList = new List<string>();

            double mag = 1;
            if (prop.ApplyStageFactors)
                mag = prop.StageFactors[_viewContext.CurrentStage].MagnitudeFactor;


            // Each selected face's plane, bounding curves and region go in with its normal at the
            // same index, so LoadFaceView.getNormal can match a point to its face.
            var listOfBoundingCurvesPlaneRegion = new List<Tuple<Plane, List<ICurve>, devDept.Eyeshot.Entities.Region>>();
            var normals = new List<Vector3D>();
            foreach (EntityPiece piece in currentSelectedList)
            {
                Plane pieceFlatPolygonalPlane = null; List<ICurve> boundingCurves = null; devDept.Eyeshot.Entities.Region pieceRegion = null;
                RFC.Geometer.getFaceGeometry(piece, ref pieceFlatPolygonalPlane, ref boundingCurves, ref pieceRegion);
                listOfBoundingCurvesPlaneRegion.Add(new Tuple<Plane, List<ICurve>, devDept.Eyeshot.Entities.Region>(pieceFlatPolygonalPlane, boundingCurves, pieceRegion));
                normals.Add(GetNormal(piece, prop));
            }

            if (prop.LoadTypeIndex == LoadConditions.LoadType.UNIFORM)
            {
                // Precomputed uniform points carry their own magnitude, which is scaled by the
                // current stage factor.
                if (prop.UniformLoad.Points.Count > 0)
                {
                    foreach (LoadPoint loadPoint in prop.UniformLoad.Points)
                    {
                        Vector3D normal = LoadFaceView.getNormal(loadPoint.Point, listOfBoundingCurvesPlaneRegion, normals, prop);
                        normalList.Add(normal);
                        pointList.Add(loadPoint.Point);
                        valueList.Add(string.Format("{0:G4}", loadPoint.Magnitude * mag));
                    }
                }
                else
                {
                    // Adds in a uniform line on each entity face
                    var listOfEntitiesWithFaceIndexes = RFC.Geometer.getEntityFromEntityPieces(_model.EditedSubents);

                    foreach (var entityT in listOfEntitiesWithFaceIndexes)
                    {
                        var loadPointDraw = Geometer.ConvertToMesh(entityT.Item1);
                        Curve[] loadBoundingCurves = Geometer.getBoundingCurves(loadPointDraw);
                        // Boundary curves that aren't LinearPath give null and are skipped in the
                        // loop below.
                        var curveArrays = loadBoundingCurves.Select(one => (one as LinearPath)?.GetPointsByLength(pointDiscretization));
                        foreach (Point3D[] pointArray in curveArrays)
                        {
                            if (pointArray != null)
                            {
                                foreach (Point3D point in pointArray)
                                {
                                    Vector3D normal = LoadFaceView.getNormal(point, listOfBoundingCurvesPlaneRegion, normals, prop);
                                    normalList.Add(normal);
                                    valueList.Add(string.Format("{0:G4}", prop.Magnitude(_viewContext.CurrentStage, point)));
                                }
                                pointList.AddRange(pointArray);
                            }
                        }
                    }
                }
            }
            else if (prop.LoadTypeIndex == LoadConditions.LoadType.ELEVATION)
            {
                // Elevation loads draw only at their stored points. Each shows the same scaled
                // top/delta text.
                foreach (LoadPoint loadPoint in prop.ElevationLoad.Points)
                {
                    Vector3D normal = LoadFaceView.getNormal(loadPoint.Point, listOfBoundingCurvesPlaneRegion, normals, prop);
                    normalList.Add(normal);
                    pointList.Add(loadPoint.Point);

                    var valueString = $"{string.Format("{0:G4}", prop.ElevationLoad.TopElevationMagnitude * mag)} / " + $"{string.Format("{0:G4}", prop.ElevationLoad.DeltaElevationPerUnitLength * mag)}";
                    valueList.Add(valueString);
                }
            }

            return new BoundaryBCDrawData(pointList, normalList, valueList);
        }

        /// <summary>
        /// Reverses the hiding done in the constructor for edit mode.
        /// </summary>
        private void ShowHiddenLoad()
        {
            if (_isEdit && _editedNode != null)
                _editedNode.hide_from_visibility_tree = false;
        }

        /// <summary>
        /// Wired to Closing in the constructor, so it runs however the window closes.
        /// </summary>
        public void OnWindowClosed()
        {
            ShowHiddenLoad();
            Cleanup();
        }

        #endregion
        /// <summary>
        /// Commits only when the parameters pass full validation and the stage rows are in range
        /// and unique. On failure the dialog stays open. Validation here passes true as its second
        /// argument, unlike the preview checks.
        /// </summary>
        public override void OnOkay(object parameter)
        {
            if (!_model.ValidateParameters(_appliedOn, true))
                return;

            if (!VerifyStageFactors())
            {
                MessageBox.Show("Stage factor stage(s) out of range or duplicated.");
                return;
            }
                

            // Registers the load's name with the geometry graph's node names.
            _model.Project.GeomGraph.NodeNames.Add(_model.LoadPropertyData.Name);

            // The stored factors are rebuilt from the grid rows, keyed by stage.
            // VerifyStageFactors has already made the keys unique, so each Add gets a new stage.
            // New LoadStageFactors objects are made rather than the rows' own being stored.
            _model.LoadPropertyData.StageFactors.Clear();
            foreach (var factoredLoad in StageFactors)
                _model.LoadPropertyData.StageFactors.Add(factoredLoad.FactoredStage, new LoadStageFactors() { Stage = factoredLoad.FactoredStage, MagnitudeFactor = factoredLoad.MagnitudeFactor });

            base.OnOkay(parameter);
        }

        /// <summary>
        /// Removes the view context and self subscriptions made in the constructor. The removals
        /// are harmless even when nothing was subscribed.
        /// </summary>
        public override void Cleanup()
        {
            if (_viewContext != null)
                _viewContext.PropertyChanged -= PropertyChanged_PreviewLoad;
            this.PropertyChanged -= changedProperty;
            base.Cleanup();
        }
    }
}
