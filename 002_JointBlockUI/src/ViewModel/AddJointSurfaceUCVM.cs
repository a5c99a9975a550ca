/*
 * Dialog view model for picking the joint property of a joint surface from the provider's joint
 * property library. The constructor fills InterfacePropertyData and picks the initial selection,
 * and the title depends on whether it edits or adds. A command opens the joint property definition
 * dialog and, on success, reloads the library and reselects.
 */
using RFC;
using RFC.GenericViewModel;
using RFC.UserInterface;
using JointBlock_Model;
using JointBlock_Model.Model;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using DesignStandards;

namespace JointBlock_UI.ViewModel
{
    public class AddJointSurfaceUCVM : DialogViewModelBase
    {
        #region Private Fields

        private PropertyData _selectedJointData;
        private RelayCommand _defineJointPropertiesCommand;
        private CAD3DProject _proj;
        private bool _isProbabilistic;
        private IJointActionProvider _jointProvider;
        private JointSurfaceGeometryNode _jointNode;

        #endregion

        #region Public Override Properties

        public override string DefaultTitle
        {
            get { return "Add Joint Surface"; }
        }

        #endregion

        #region Constructor

        public AddJointSurfaceUCVM(CAD3DProject project, IJointActionProvider jointProvider, JointSurfaceGeometryNode jNode, bool isProbabilistic, bool isEdit)
        {
            this._proj = project;
            _isProbabilistic = isProbabilistic;
            _jointNode = jNode;
            _jointProvider = jointProvider;

            this.Title = isEdit ? "Edit Joint Surface" : "Add Joint Surface";

            var jointData = jointProvider.JointPropertiesLibrary;
            this.InterfacePropertyData = new ObservableCollection<PropertyData>(jointData);
            // An empty library gives null. Otherwise a node with no interface property gets the
            // first entry, and a node with one gets the entry whose ID matches the node's
            // JointProperty; First throws InvalidOperationException if no entry matches.
            this.SelectedInterfaceProperty = this.InterfacePropertyData.Any()
                ? (_jointNode.InterfaceProperty == null
                    ? this.InterfacePropertyData.First()
                    : this.InterfacePropertyData.First(p => p.ID == _jointNode.JointProperty.ID)) //if it has an interface, we just need to compare it to the joint property
                : null;
        }

        #endregion

        #region Public Properties

        public ObservableCollection<PropertyData> InterfacePropertyData { get; private set; }

        public PropertyData SelectedInterfaceProperty
        {
            get { return _selectedJointData; }
            set
            {
                // Notifies only when the reference actually changes.
                if (_selectedJointData != value)
                {
                    _selectedJointData = value;
                    NotifyPropertyChanged("SelectedInterfaceProperty");
                }
            }
        }

        public ICommand DefineJointPropertiesCommand
        {
            get
            {
                if (_defineJointPropertiesCommand == null)
                {
                    _defineJointPropertiesCommand = new RelayCommand(
                        delegate (object p) { OnDefineJointProperties(p); },
                        delegate (object p) { return CanDefineJointProperties(p); });
                }
                return _defineJointPropertiesCommand;
            }
        }

        #endregion

        #region Private methods

        private void OnDefineJointProperties(object parameter)
        {
            // The current selection is the starting property; only a true return reloads the list.
            if (CommandEvents.PropertyCommands.DefineJointProperties(_proj, _jointProvider, _isProbabilistic,
                Workspace.This, out PropertyData newSelectedProp, null, SelectedInterfaceProperty))
            {
                var jData = _jointProvider.JointPropertiesLibrary;
                InterfacePropertyData.Clear();
                InterfacePropertyData.AddRange(jData);

                // A null returned property falls back to the first library entry, or null for an
                // empty library.
                if (newSelectedProp == null)
                {
                    SelectedInterfaceProperty = jData.FirstOrDefault();
                }
                else
                {
                    SelectedInterfaceProperty = jData.First(x => x.ID == newSelectedProp.ID);
                }
            }
            
        }

        /// <summary>
        /// Always enabled.
        /// </summary>
        private bool CanDefineJointProperties(object parameter)
        {
            return true;
        }

        #endregion
    }
}
