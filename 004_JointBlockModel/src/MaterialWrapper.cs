/*
 * Wraps a material for a stage's checkable list, holding a tri-state check, a collection of
 * phreatic conditions and a selected one. Changes are reported upward: a check change asks the
 * parent StageWrapper to recompute its own state, and a new selected water is passed on to the
 * parent through CallWaterOnPropertyChanged.
 */
using RFC;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace JointBlock_Model
{
    public class MaterialWrapper : INotifyPropertyChanged
    {
        public StageWrapper _parent;

        public bool IsChecked_
        {
            get { return IsChecked.GetValueOrDefault(); }
        }

        private bool? _isChecked = false;
        
        public bool? IsChecked
        {
            get
            {
                return _isChecked;
            }
            set { SetIsChecked(value, true, true); }
        }

        /// <summary>
        /// The setter ignores its value; the getter reads the check as a plain bool, with null
        /// giving false.
        /// </summary>
        public bool IsCheckedFinal {
            get { return IsChecked.GetValueOrDefault(); }
            set {
            }
        }

        /// <summary>
        /// updateChildren is not read, since a material has no children. An unchanged value returns
        /// early, so neither the parent nor any listener hears of it.
        /// </summary>
        public void SetIsChecked(bool? value, bool updateChildren, bool updateParent)
        {
            if (value == _isChecked) { return; }

            _isChecked = value;

            if (updateParent && _parent != null) { _parent.VerifyCheckState(); }

            OnPropertyChanged("IsChecked");
            OnPropertyChanged("IsCheckedFinal");
        }

        void VerifyCheckState()
        {
            SetIsChecked(null, false, true);
        }

        private PhreaticCondition selected_water_;
        public PhreaticCondition selected_water
        {
            get { return selected_water_; }
            // Raises its own event and alerts the parent on every assignment, even of the same
            // condition.
            set {
                selected_water_ = value;
                OnPropertyChanged("selected_water");
                if (_parent != null)
                {
                    _parent.CallWaterOnPropertyChanged(this);
                }
            }
        }
        public ObservableCollection<PhreaticCondition> Water { get; set; }


        /// <summary>
        /// Copies the Water entries into a new collection and shares the same material; the parent
        /// link, check state and selection start fresh.
        /// </summary>
        public MaterialWrapper(MaterialWrapper m) {
            Water = new ObservableCollection<PhreaticCondition>();
            
                foreach (PhreaticCondition phr in m.Water) {
                    Water.Add(phr);
                }
            
            material = m.material;
        }
        public MaterialWrapper(MaterialData m)
        {
            material = m;
            Water = new ObservableCollection<PhreaticCondition>();
        }

        public MaterialData material { get; set; }




        private void OnPropertyChanged(string prop)
        {
            if (PropertyChanged != null) {
                PropertyChanged(this, new PropertyChangedEventArgs(prop));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
