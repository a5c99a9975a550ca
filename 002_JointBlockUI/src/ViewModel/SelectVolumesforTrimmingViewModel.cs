using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Data;
using System.Windows;
using RFC;
using RFC.GenericViewModel;
using RFC.UserInterface;
using System;
using System.ComponentModel;
using System.Linq;

namespace JointBlock_UI.ViewModel
{
    /// <summary>
    /// The fixed set of grouping choices. The private constructor means only the static instances
    /// exist, so comparing options by reference is enough. The property names must match the public
    /// properties of VolumesInfoForTrimSelection.
    /// </summary>
    public class VolumesGroupingOptions
    {
        public string name { get; }
        public GroupDescription groupDescription { get; }

        private static GroupDescription _materialGrouping = new PropertyGroupDescription("MaterialName");
        private static GroupDescription _volumeTypeGrouping = new PropertyGroupDescription("VolumeType");

        public static VolumesGroupingOptions materials { get; } = new VolumesGroupingOptions("Materials", _materialGrouping );
        public static VolumesGroupingOptions volumeType { get; } = new VolumesGroupingOptions("Volume type", _volumeTypeGrouping );

        private VolumesGroupingOptions(string optionName, GroupDescription groupingDescription)
        {
            name = optionName;
            groupDescription = groupingDescription;
        }
    }


    /// <summary>
    /// Second trimming step. The dialog closes through OnOkay both on OK and on Back, and
    /// BackButtonPressed tells the caller which of the two happened.
    /// </summary>
    public class SelectVolumesforTrimmingViewModel : DialogViewModelBase, IResizableDialogViewModel
    {
        public override string DefaultTitle => "Select Volumes to Trim Joints";

        /// <summary>
        /// Options for how to group the volumes in the list.
        /// </summary>
        public ObservableCollection<VolumesGroupingOptions> VolumesGroupingOptionsList { get; set; }

        /// <summary>
        /// List of GeometryNode created from the Block.
        /// </summary>
        public ObservableCollection<VolumesInfoForTrimSelection> LeafVolumeNodesList { get; set; }

        //Getter for the list of volume nodes selected for trimming.
        public List<GeometryNode> SelectedLeafVolumeNodesToTrim { get; private set; }

        public string SelectedJointsNames { get; }

        //Getter for the command to select all volumes in the list.
        public RelayCommand SelectAll { get; }

        //Getter for the command to unselect all volumes in the list.
        public RelayCommand UnselectAll { get; }

        //Getter for the command to confirm the selection.
        public RelayCommand OKCommand { get; }

        //Getter for the command to go back to the previous dialog.
        public RelayCommand BackCommand { get; }

        //Indicates whether the dialog is resizable or not.
        public bool isResizable => true;

        //Getter for the width of the dialog.
        public double DialogWidth => 450;

        //Getter for the height of the dialog.
        public double DialogHeight => 550;



        private bool canShowBackButton;
        private CollectionViewSource _volumes;
        public SelectVolumesforTrimmingViewModel(IEnumerable<GeometryNode> allLeafVolumeNodes, List<GeometryNode> selectedJoints, bool canShowBackButton, List<GeometryNode> selectedVolumes = null)
        {
            // Ensure no argument is null
            if (allLeafVolumeNodes == null)
            {
                throw new ArgumentNullException(nameof(allLeafVolumeNodes), "Input cannot be null.");
            }
            if (selectedJoints == null)
            {
                throw new ArgumentNullException(nameof(selectedJoints), "Input cannot be null.");
            }


            // Join names of selected joints in a single string
            int numSelectedJoints = selectedJoints.Count;
            // Builds the list of joint names. Example: for A, B and C it gives "A, B and C". With
            // an empty list, Last() throws, so callers must pass at least one joint.
            if (numSelectedJoints == 1)
            {
                SelectedJointsNames = selectedJoints[0].Name;
            }
            else
            {
                SelectedJointsNames = string.Join(", ", selectedJoints.Take(numSelectedJoints - 1).Select(joint => joint.Name))
                                    + " and " + selectedJoints.Last().Name;
            }



            // Command to select all volumes in LeafVolumeNodesList
            SelectAll = new RelayCommand(ExecuteSelectAll);

            // Command to unselect all volumes in LeafVolumeNodesList
            UnselectAll = new RelayCommand(ExecuteUnselectAll);

            // Command to confirm the selection and close the dialog
            OKCommand = new RelayCommand(ExecuteOK);

            // Command to go back to the previous dialog
            BackCommand = new RelayCommand(ExecuteBackCommand, CanExecuteBackCommand);

            // Options for displaying the list
            VolumesGroupingOptionsList = new ObservableCollection<VolumesGroupingOptions> { VolumesGroupingOptions.materials };

            // List of volumes to be displayed
            LeafVolumeNodesList = new ObservableCollection<VolumesInfoForTrimSelection>();

            // Whether to the back button is shown
            this.canShowBackButton = canShowBackButton;

            // Collection used by the view
            _volumes = new CollectionViewSource()
            {
                Source = LeafVolumeNodesList
            };

            // By default the list is grouped by material
            SelectedVolumesGroupingMethod = VolumesGroupingOptions.materials;


            //Displays grouped volumes, if any.
            GroupedVolumes = _volumes.View;
            GroupedVolumes.Refresh();



            HashSet<GeometryNode> selectedVolumesSet = null;

            if (selectedVolumes != null)
            {
                // Convert the selectedVolumes list to a HashSet for faster lookups
                selectedVolumesSet = new HashSet<GeometryNode>(selectedVolumes);
            }



            // Populate the LeafVolumeNodesList with VolumesInfoForTrimSelection objects.
            foreach (GeometryNode node in allLeafVolumeNodes)
            {
                bool selected = false;

                if (selectedVolumesSet != null)
                {
                    if (selectedVolumesSet.Contains(node))
                    {
                        selected = true;
                    }
                }

                LeafVolumeNodesList.Add(new VolumesInfoForTrimSelection(node, selected));
            }
        }

        //Determine whether to show the back button and handle the click event
        private bool CanExecuteBackCommand(object obj)
        {
            return canShowBackButton;
        }
        private void ExecuteBackCommand(object obj)
        {
            // Compute list of user-selected volumes
            SelectedLeafVolumeNodesToTrim = new List<GeometryNode>(LeafVolumeNodesList
                .Where(item => item.IsSelected)
                .Select(item => item.Node)
                .ToList());

            BackButtonPressed = true;
            OnOkay(null);
        }

        /// <summary>
        /// Set ListBox items according to the SelectedVolumesGroupingMethod
        /// </summary>
        private void UpdateListBoxItems()
        {
            // Remove any grouping
            _volumes.GroupDescriptions.Clear();

            // Add the grouping of the selected method.
            _volumes.GroupDescriptions.Add(SelectedVolumesGroupingMethod.groupDescription);

            GroupedVolumes = _volumes.View;
            GroupedVolumes.Refresh();
        }
        #region Command Functions
        /// <summary>
        /// Selects all volume nodes in the list.
        /// </summary>
        private void ExecuteSelectAll(object parameter)
        {
            // Loop over LeafVolumeNodesList and set all to true
            foreach (VolumesInfoForTrimSelection volume in LeafVolumeNodesList)
            {
                volume.IsSelected = true;
            }
        }

        //Unselects all volume nodes in the list.
        private void ExecuteUnselectAll(object parameter)
        {
            // Loop over LeafVolumeNodesList and set all to false
            foreach (VolumesInfoForTrimSelection volume in LeafVolumeNodesList)
            {
                volume.IsSelected = false;
            }
        }

        // Confirm selection and close the dialog window
        private void ExecuteOK(object obj)
        {
            // Compute list of user-selected volumes
            SelectedLeafVolumeNodesToTrim = new List<GeometryNode>(LeafVolumeNodesList.Where(item => item.IsSelected).Select(item => item.Node).ToList()); ;


            // Verify that at least one volume is selected, otherwise show an error message
            if (SelectedLeafVolumeNodesToTrim.Count == 0)
            {
                _ = MessageBox.Show("No volume has been selected.\nSelect at least one volume and try again.");
                return;
            }            

            OnOkay(null);
        }

        #endregion
        /// <summary>
        /// Criteria for grouping the volumes in the list.
        /// </summary>
        private VolumesGroupingOptions _selectedVolumesGroupingMethod;
        public VolumesGroupingOptions SelectedVolumesGroupingMethod
        {
            get => _selectedVolumesGroupingMethod;
            set
            {
                if (_selectedVolumesGroupingMethod != value)
                {
                    _selectedVolumesGroupingMethod = value;
                    UpdateListBoxItems();
                    NotifyPropertyChanged(nameof(SelectedVolumesGroupingMethod));
                }
            }
        }

        private ICollectionView _groupedVolumes;
        public ICollectionView GroupedVolumes
        {
            get => _groupedVolumes;
            set
            {
                _groupedVolumes = value;
                NotifyPropertyChanged(nameof(GroupedVolumes));
            }
        }

        public bool BackButtonPressed = false;
    }

    //Define what appears in the volume list
    public class VolumesInfoForTrimSelection : ViewModelBase
    {
        private bool _isSelected;
        
        public static class VolumeTypeDefinitions
        {
            public const string external = "External volumes";
            public const string other = "Other volumes";
        }


        // Get the volume type of the node: external or other.
        public string VolumeType { get; }

        // Get the name of the material assigned to the node.
        public string MaterialName { get; }

        // Get the name of the geometry volume node
        public string NodeName { get; }

        // Get the associated GeometryNode instance
        public GeometryNode Node { get; }

        // Indicates whether the volume node is selected or not.
        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                if (_isSelected != value)
                {
                    _isSelected = value;
                    NotifyPropertyChanged(nameof(IsSelected));
                }
            }
        }

        // Initializes a new instance of 'VolumesInfoForTrimSelection' class.
        public VolumesInfoForTrimSelection(GeometryNode volume, bool isSelected)
        {
            Node = volume;
            NodeName = volume.Name;
            // Uses the material from the first stage entry. If anything along the chain is
            // missing, the name is null and those volumes fall into one group with a null key.
            MaterialName = volume?.AppliedProperties?.StageValues?.FirstOrDefault().Value?.Name;
            IsSelected = isSelected;

            // Every node is placed in exactly one of the two volume type groups.
            bool isExternal = CAD3DGraph.GetIsExternalPiece(volume);
            if (isExternal)
            {
                VolumeType = VolumeTypeDefinitions.external;
            }
            else if (!isExternal)
            {
                VolumeType = VolumeTypeDefinitions.other;
            }
        }
    }
}
