/*
 * View model for shotcrete property fields; its properties read and write the wrapped shotcrete
 * data object directly and raise change notices, and Initialize can swap in a new data object.
 */
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using RFC;
using RFC.GenericViewModel;
using RFC.UserInterface;

namespace JointBlock_UI.ViewModel
{
    class ShotcretePropertyUCVM : ViewModelBase, IGeneratedUserControlViewModel
    {
        /// <summary>
        /// data may be null here, in which case the properties throw until Initialize supplies
        /// data.
        /// </summary>
        public ShotcretePropertyUCVM(Units units, JointBlock_Model.ShotcreteData data = null)
        {
            this.units_ = units;
            this.data_ = data;
        }
        public Units units { get { return units_; } }
        public DelayedObservableCollection<DataGridDisplayProperty> gridItems { get; set; } = new DelayedObservableCollection<DataGridDisplayProperty>();
        #region ShearStrength
        /// <summary>
        /// Writes go straight to the wrapped data object, so edits change the model immediately.
        /// </summary>
        public double ShearStrength
        {
            get { return data_.ShearStrength; }
            set
            {
                data_.ShearStrength = value;
                NotifyPropertyChanged("ShearStrength");
            }
        }
        #endregion
        #region UnitWeight
        public double UnitWeight
        {
            get { return data_.UnitWeight; }
            set
            {
                data_.UnitWeight = value;
                NotifyPropertyChanged("UnitWeight");
            }
        }
        #endregion
        #region Thickness
        public double Thickness
        {
            get { return data_.Thickness; }
            set
            {
                data_.Thickness = value;
                NotifyPropertyChanged("Thickness");
            }
        }
        #endregion
        /// <summary>
        /// Expects the shotcrete data as the first argument; a non-matching argument is ignored and
        /// the current data kept, while an empty array throws.
        /// </summary>
        public void Initialize(object[] args)
        {
            JointBlock_Model.ShotcreteData shotcreteData = args[0] as JointBlock_Model.ShotcreteData;
            if (shotcreteData != null)
            {
                this.data_ = shotcreteData;
                NotifyAllPropertiesChanged();
            }
        }
        /// <summary>
        /// Shared by all properties; replacing it in Initialize is followed by a notice for every
        /// property.
        /// </summary>
        private JointBlock_Model.ShotcreteData data_;
        private RFC.Units units_;
    }
}
