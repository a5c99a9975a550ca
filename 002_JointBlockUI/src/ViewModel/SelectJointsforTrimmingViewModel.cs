using System.Collections.Generic;
using System.Collections.ObjectModel;
using System;
using System.Windows;
using RFC;
using RFC.GenericViewModel;
using RFC.UserInterface;
using System.Linq;

namespace JointBlock_UI.ViewModel
{
    /// <summary>
    /// First step of joint trimming. Closes through OnOkay only after at least one joint is chosen,
    /// and the result is left in SelectedLeafJointsNodesToTrim.
    /// </summary>
    public class SelectJointsforTrimmingViewModel : DialogViewModelBase, IResizableDialogViewModel
    {
        public override string DefaultTitle => "Select Joints for Trimming";


        //Getter for the list of joints node selected for trimming.
        public List<GeometryNode> SelectedLeafJointsNodesToTrim { get; private set; }

        //A collection of JointsInfoForTrimSelection objects, each representing a geometry node and its selection status.
        public ObservableCollection<JointsInfoForTrimSelection> LeafJointsNodesList { get; } = new ObservableCollection<JointsInfoForTrimSelection>();

        //Command to select all joints in the list.
        public RelayCommand SelectAllCommand { get; }

        //Command to unselect all joints in the list.
        public RelayCommand UnselectAllCommand { get; }

        //Command to proceed to the next step after selecting joints.
        public RelayCommand NextCommand { get; }

        //Indicates whether the dialog is resizable or not.
        public bool isResizable => true;

        //The width of the dialog.
        public double DialogWidth => 400;

        //The height of the dialog.
        public double DialogHeight => 500;

        //List of GeometryNode presenting the joint nodes created from the block, which can be selected for trimming from the list.
        //<param name="allLeafJointsNodes">A collection of all leaf joint nodes that can be selected.</param>
        //<param name="selectedJoints">Optional list of geometry nodes to be pre-selected.</param>
        public SelectJointsforTrimmingViewModel(IEnumerable<GeometryNode> allLeafJointsNodes, List<GeometryNode> selectedJoints = null)
        {
            // Ensure no argument is null
            if (allLeafJointsNodes == null)
            {
                throw new ArgumentNullException(nameof(allLeafJointsNodes), "Input cannot be null.");
            }


            SelectAllCommand = new RelayCommand(ExecuteSelectAll);

            UnselectAllCommand = new RelayCommand(ExecuteUnselectAll);

            NextCommand = new RelayCommand(ExecuteNextCommand);

            HashSet<GeometryNode> selectedJointsSet = null;

            if (selectedJoints != null)
            {
                // Convert the selectedJoints list to a HashSet for faster lookups.
                selectedJointsSet = new HashSet<GeometryNode>(selectedJoints);
            }


            // Populate the LeafJointsNodesList with JointsInfoForTrimSelection objects.
            foreach (GeometryNode node in allLeafJointsNodes)
            {
                // Without a preselection list, every joint starts unselected. Preselected nodes
                // that are not among allLeafJointsNodes are ignored.
                bool selected = selectedJointsSet?.Contains(node) ?? false;

                LeafJointsNodesList.Add(new JointsInfoForTrimSelection(node, selected));
            }
        }


        //Executes when the Next command is invoked.
        private void ExecuteNextCommand(object parameter)
        {
            // Filter the list of all joints nodes to find those that are selected and store the list in SelectedLeafJointsNodesToTrim
            SelectedLeafJointsNodesToTrim = new List<GeometryNode>(LeafJointsNodesList
                .Where(item => item.IsSelected)
                .Select(item => item.Node)
                .ToList());


            // Verify that at least one joint is selected, otherwise show an error message
            if (SelectedLeafJointsNodesToTrim.Count == 0)
            {
                _ = MessageBox.Show("No joint has been selected. Please select at least one joint and try again.", "Selection Error", MessageBoxButton.OK);
                return;
            }

            OnOkay(null);
        }

        //Selects all joints nodes in the list.
        private void ExecuteSelectAll(object parameter)
        {
            // Loop over LeafJointsNodesList and set all to true
            foreach (JointsInfoForTrimSelection joint in LeafJointsNodesList)
            {
                joint.IsSelected = true;
            }
        }

        //Unselects all joints nodes in the list.
        private void ExecuteUnselectAll(object parameter)
        {
            // Loop over LeafJointsNodesList and set all to false
            foreach (JointsInfoForTrimSelection joint in LeafJointsNodesList)
            {
                joint.IsSelected = false;
            }
        }
    }

    //Represents the information needed to identify a joint for trimming purposes.
    public class JointsInfoForTrimSelection : ViewModelBase
    {
        private bool _isSelected;

        //Name of the geometry joint node
        public string NodeName { get; }

        //The associated GeometryNode instance.
        public GeometryNode Node { get; }

        //Indicates whether the joint node is selected or not.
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

        //Initializes a new instance of 'JointsInfoForTrimSelection' class.
        public JointsInfoForTrimSelection(GeometryNode jointNode, bool isSelected)
        {
            Node = jointNode;
            // The name is copied once here, so a later rename of the node is not shown in the
            // list.
            NodeName = jointNode.Name;
            IsSelected = isSelected;
        }
    }
}
