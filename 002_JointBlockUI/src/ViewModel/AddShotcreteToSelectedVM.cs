/*
 * Backs the dialog that adds shotcrete to selected entities or edits an existing shotcrete node.
 * Its bindable name, property and staging values read from and write straight into the shared
 * AddLoadToSelectedModel. The constructor fills the property list from the project's ShotcreteData
 * entries and, in edit mode, hides the edited node until the window closes. Property edits go
 * through a caller-assigned propertiesAction delegate that returns a replacement list and
 * selection. With auto-preview and a view context, this object's changes and the context's
 * CurrentStage changes route to PreviewLoad; OnOkay validates, detaches that handler and records
 * the load name before closing.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using RFC;
using RFC.GenericViewModel;
using RFC.UserInterface;

namespace JointBlock_UI.ViewModel
{
    public class AddShotcreteToSelectedVM : DialogViewModelBase
    {
        #region Constructors
        /// <summary>
        /// Arguments are stored and wired here; editedNode is used only when isEdit is also true,
        /// and viewContext together with autoPreview decides whether preview handlers are attached
        /// at all.
        /// </summary>
        public AddShotcreteToSelectedVM(CAD3DProject proj, JointBlock_Model.IShotcreteActionProvider shotcreteProvider, AddLoadToSelectedModel model,
            EntityLevel appliedOn, bool isEdit = false, CADProjectViewContext viewContext = null, bool autoPreview = false, JointBlock_Model.Model.ShotcreteGeometryNode editedNode = null)
        {
            _proj = proj;
            _shotcreteProvider = shotcreteProvider;
            _model = model;
            _appliedOn = appliedOn;

            _isEdit = isEdit;
            _WindowTitle = isEdit ? "Edit Shotcrete" : "Add Shotcrete to Selected";

            _autoPreview = autoPreview;
            _viewContext = viewContext;
            _editedNode = editedNode;

            CollectionUtil.AddRange(propertyList, from x in proj.PropertyLibrary where x is JointBlock_Model.ShotcreteData select x);
            // In edit mode the selection comes from the model's existing ShotcreteConditions, so
            // it is null if the load data is of another type; otherwise the first library entry is
            // chosen, or null when the project has no shotcrete data.
            selectedProperty = isEdit ? (model.LoadPropertyData as JointBlock_Model.ShotcreteConditions)?.ShotcreteProperty : propertyList.FirstOrDefault();

            // Handlers are attached only in auto-preview mode; the view-context subscription is
            // removed again in OnOkay.
            if (_viewContext != null && _autoPreview)
            {
                _viewContext.PropertyChanged += PropertyChanged_PreviewLoad;
                PropertyChanged += (s, e) => { PreviewLoad(); }; // When a value on the parent window changes, reload.
            }

            // Hiding the node being edited keeps it out of the visibility tree while the dialog is
            // open; ShowHiddenLoad reverses this when Closing fires.
            if (_isEdit && _editedNode != null) { _editedNode.hide_from_visibility_tree = true; }
            // The removal stage is cached locally so the RemovalStage binding starts from the
            // model's current value.
            _removalStage = _model.RemovalStage;
            this.Closing += (_, _) => OnWindowClosed();
        }
        #endregion

        #region Members
        private CAD3DProject _proj { get; set; }

        private AddLoadToSelectedModel _model;

        private EntityLevel _appliedOn;

        private bool _isEdit;
        private bool _autoPreview;
        readonly CADProjectViewContext _viewContext;

        private JointBlock_Model.Model.ShotcreteGeometryNode _editedNode;

        private string _WindowTitle;

        private PropertyData _selectedProperty;
        /// <summary>
        /// Assigned by the caller; while it is null the edit-properties command does nothing.
        /// </summary>
        public editPropertiesDelegate<JointBlock_Model.IGraphActionProvider, PropertyData> propertiesAction;

        private RelayCommand _editPropertiesCommand;

        private JointBlock_Model.IShotcreteActionProvider _shotcreteProvider;

        public delegate bool editPropertiesDelegate<P, T>(CAD3DProject proj, P provider, T selectedProp,
                                                                out List<T> newProperties, out T newSelectedProp);
        #endregion Members

        #region Properties
        public override string DefaultTitle
        {
            get
            {
                return "Add Shotcrete to Selected";
            }
        }

        public string WindowTitle
        {
            get
            {
                if (_WindowTitle != "") { return _WindowTitle; }
                return DefaultTitle;
            }

            set
            {
                if (_WindowTitle != value)
                {
                    _WindowTitle = value;
                    NotifyPropertyChanged("WindowTitle");
                }
            }
        }

        public string LoadName
        {
            get
            {
                // The name lives on the model's load data, so edits here change that object
                // directly.
                return _model.LoadPropertyData.Name;
            }

            set
            {
                if (_model.LoadPropertyData.Name != value)
                {
                    _model.LoadPropertyData.Name = value;
                    NotifyPropertyChanged("LoadName");
                }
            }
        }

        public bool showPropertySelector { get; set; }

        public string propertyHeader { get; set; }


        public string editPropertiesTooltip { get => "Edit Shotcrete Properties"; }

        public ObservableCollection<PropertyData> propertyList { get; set; } = new ObservableCollection<PropertyData>();

        public PropertyData selectedProperty
        {
            get
            {
                return _selectedProperty;
            }
            set
            {
                _selectedProperty = value;
                NotifyPropertyChanged("selectedProperty");
            }
        }

        public ICommand editPropertiesCommand
        {
            get
            {
                if (_editPropertiesCommand == null)
                {
                    _editPropertiesCommand = new RelayCommand(p => OnEditProperties());
                }
                return _editPropertiesCommand;
            }
        }

        /// <summary>
        /// When the delegate reports success, the list is rebuilt from the returned properties and
        /// the entry whose ID matches the returned selection becomes selected, with that ID also
        /// written into the model's shotcrete conditions; on a false result the list and selection
        /// stay unchanged.
        /// </summary>
        private void OnEditProperties()
        {
            if (propertiesAction == null) { return; }
            PropertyData col_prop;
            if (propertiesAction(_proj, _shotcreteProvider, selectedProperty, out List<PropertyData> propList, out col_prop))
            {
                propertyList.Clear();
                foreach (PropertyData prop in propList)
                {
                    propertyList.Add(prop);
                    if (prop.ID == col_prop.ID)
                    {
                        selectedProperty = prop;
                        (_model.LoadPropertyData as JointBlock_Model.ShotcreteConditions).ShotcretePropertyID = prop.ID;
                    }
                }
            }
        }


        #region  Staging Properties
        public bool IsProjectStaged { get { return _model.IsProjectStaged; } }

        public IReadOnlyObservableCollection<Stage> Stages
        {
            get
            {
                if (!IsProjectStaged)
                {
                    // Unstaged projects expose no stage list, so bindings receive null.
                    return null;
                }
                return _model.LoadPropertyData.StagedProject.Stages;
            }
        }

        public Stage InstallStage
        {
            get { return _model.InstallStage; }
            set
            {
                if (_model.InstallStage != value)
                {
                    _model.InstallStage = value;
                    // If the staged project's lessThanOrEqual check of the current removal stage
                    // against the new install stage holds, the removal stage is pushed to
                    // Stage.AFTER_LAST; RemovalStages is then re-announced so bound lists refresh
                    // from the model.
                    if (_model.LoadPropertyData.StagedProject.lessThanOrEqual(this.RemovalStage, value)) { this.RemovalStage = Stage.AFTER_LAST; }
                    NotifyPropertyChanged("InstallStage");
                    NotifyPropertyChanged("RemovalStages");
                }
            }
        }

        public ObservableCollection<Stage> RemovalStages
        {
            get { return _model.RemovalStages; }
        }

        private Stage _removalStage;
        public Stage RemovalStage
        {
            get { return _removalStage; }
            set
            {
                if (_removalStage != value)
                {
                    // Writes both the local cache and the model so they stay in step.
                    _removalStage = _model.RemovalStage = value;
                    NotifyPropertyChanged("RemovalStage");
                }
            }
        }

        #endregion Staging Properties

        #region AutoPreview Logic
        /// <summary>
        /// The manual preview button is shown only when previews are not automatic.
        /// </summary>
        public bool PreviewButtonVisibility { get { return !_autoPreview; } }

        private ICommand _previewCommand;

        public ICommand PreviewCommand
        {
            get
            {
                return _previewCommand ??
                        (_previewCommand = new RelayCommand(param => OnPreview(param), param => CanPreview(param)));
            }
        }

        private bool CanPreview(object obj)
        {
            // Preview is enabled only with a view context and parameters that pass
            // ValidateParameters called with false as its second argument, unlike the true used in
            // OnOkay.
            if (_viewContext == null || _model.ValidateParameters(_appliedOn, false) == false)
            {
                return false;
            }
            return true;
        }

        private void OnPreview(object obj)
        {
            PreviewLoad();
        }

        private void PropertyChanged_PreviewLoad(object sender, PropertyChangedEventArgs e)
        {
            // Only CurrentStage changes on the view context trigger a preview, and only in
            // auto-preview mode.
            if (e.PropertyName == "CurrentStage" && _autoPreview)
            {
                PreviewLoad();
            }
        }

        private void PreviewLoad()
        {
        }

        private void ShowHiddenLoad()
        {
            if (_isEdit && _editedNode != null) { _editedNode.hide_from_visibility_tree = false; }
        }

        public void OnWindowClosed()
        {
            ShowHiddenLoad();
        }

        public override void OnOkay(object parameter)
        {
            // A failed validation returns early, leaving the dialog open and the preview
            // subscription still attached.
            if (!_model.ValidateParameters(_appliedOn, true))
            {
                return;
            }
            if (_viewContext != null) { _viewContext.PropertyChanged -= PropertyChanged_PreviewLoad; }
            // The load name is added to the geometry graph's node names before the base class
            // completes the dialog.
            _model.Project.GeomGraph.NodeNames.Add(_model.LoadPropertyData.Name);
            base.OnOkay(parameter);
        }
        #endregion AutoPreview logic
        #endregion Properties
    }
}
