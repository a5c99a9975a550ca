/*
 * Dialog view model listing joint properties and holding the chosen one, starting from the given
 * property when the list contains it and from the first entry otherwise.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using RFC;
using RFC.GenericViewModel;
using RFC.UserInterface;
using System.Windows;
using JointBlock_Model;

namespace JointBlock_UI.ViewModel
{
    public class AssignMeasuredJointPropertyUCVM : DialogViewModelBase
    {

        private JointData _selectedProperty;

        public override string DefaultTitle
        {
            get { return "Assign Joint Property"; }
        }

        public AssignMeasuredJointPropertyUCVM(IList<PropertyData> propData, PropertyData selectedPropData)
        {
            jointPropertyList = new ObservableCollection<PropertyData>(propData);

            if(jointPropertyList.Contains(selectedPropData))
            {
                selectedProperty = selectedPropData as JointData;
            }
            else
            {
                // propData must not be empty here or the indexer throws; an entry that is not
                // JointData leaves selectedProperty null.
                selectedProperty = propData[0] as JointData;
            }

            this.showHelpButton = false;
        }
        public ObservableCollection<PropertyData> jointPropertyList { get; set; }

        public JointData selectedProperty
        {
            get { return _selectedProperty; }
            set
            {
                _selectedProperty = value;
                NotifyPropertyChanged("selectedProperty");
            }
        }

    }
}
