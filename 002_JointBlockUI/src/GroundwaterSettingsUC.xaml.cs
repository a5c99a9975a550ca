/*
 * Code-behind for a WPF groundwater-settings control, plus a view model over GroundwaterSettings.
 * It passes through the groundwater method, the joint water pressure method and the water unit
 * weight. Each setter writes to the model given to the constructor and then notifies under its
 * view-model property name. That name differs from the model member name for every property here.
 */
using RFC;
using RFC.GenericViewModel;
using RFC.UserInterface;
using JointBlock_Model;
using System.Windows;
using System.Windows.Controls;
namespace JointBlock_UI
{
	public partial class GroundwaterSettingsUC: UserControl
    {
        public GroundwaterSettingsUC()
        {
            InitializeComponent();
        }
    }

    public class GroundwaterSettingsUCVM : ViewModelBase
    {
        private GroundwaterSettings data_;
        #region INITS
        public GroundwaterSettingsUCVM(Units _units, GroundwaterSettings data)
        {
            units = _units;
            data_ = data;
        }

        public Units units { get; private set; }
        
        #endregion INITS

        /// <summary>
        /// Reads and writes the model's Method member, but notifies as "gwMethod".
        /// </summary>
        public GroundwaterSettings.GroundwaterMethod gwMethod
        {
            get { return data_.Method; }
            set
            {
                data_.Method = value;
                NotifyPropertyChanged("gwMethod");
            }
        }

        public GroundwaterSettings.JointWaterPressureMethod jointWaterMethod
        {
            get { return data_.jointWaterPressureMethod; }
            set
            {
                data_.jointWaterPressureMethod = value;
                NotifyPropertyChanged("jointWaterMethod");
            }
        }

        /// <summary>
        /// No sign or range check is applied to the unit weight before it is stored.
        /// </summary>
        public double waterUnitWeight
        {
            get { return data_.WaterUnitWeight; }
            set
            {
                data_.WaterUnitWeight = value;
                NotifyPropertyChanged("waterUnitWeight");
            }
        }
        
    }

}
