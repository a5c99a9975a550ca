/*
 * Wraps a Stage for a checkable tree whose children are MaterialWrapper items. The stage's
 * tri-state check is pushed down to its materials and recomputed from them, and its selected water
 * can be pushed to all materials or set on the stage alone. Events go out as PropertyChanged and,
 * when a value is given, also as PropertyChangedExtended.
 */
using RFC;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace JointBlock_Model
{
    public class StageWrapper : INotifyPropertyChanged
    {
        private PhreaticCondition selected_water_;
        public bool IsChecked_
        {
            get { return IsChecked.GetValueOrDefault(); }
        }

        private bool? _isChecked = false;
        public bool? IsChecked
        {
            get {
                return _isChecked;
            }
            set { SetIsChecked(value, true, true); }
        }

        void SetIsChecked(bool? value, bool updateChildren, bool updateParent)
        {
            if (value == _isChecked) { return; }

            _isChecked = value;

            // Only a definite true or false is pushed down, and each material is told not to call
            // back up, so the recompute happens once below; null is never pushed to the materials.
            if (updateChildren && _isChecked.HasValue)
            {
                materials.ForEach(c => c.SetIsChecked(_isChecked, true, false));
            }

            if (updateParent){VerifyCheckState();}


            OnPropertyChanged("IsChecked");
            OnPropertyChanged("IsCheckedFinal");

        }

        /// <summary>
        /// Sets the stage to the value its materials share, or null when they differ, e.g. [true,
        /// true] gives true and [true, false] gives null; with no materials the state also becomes
        /// null.
        /// </summary>
        public void VerifyCheckState()
        {
            bool? state = null;

            for (int i = 0; i < materials.Count; ++i)
            {
                bool? current = materials[i].IsChecked;
                if (i == 0) { state = current; }
                else if (state != current) { state = null; break; }
            }

      
            SetIsChecked(state, false, true);
        }


        /// <summary>
        /// Changes the stage's selection without pushing it to the materials.
        /// </summary>
        public void SetParentOnly(PhreaticCondition value)
        {
            selected_water_ = value;
            OnPropertyChanged("selected_water", this);
            }
        

        public PhreaticCondition selected_water {
            get { return selected_water_; }
            set
            {
                selected_water_ = value;
                    // Each material with its parent set raises its own event and calls
                    // CallWaterOnPropertyChanged here, so a stage with three such materials sends
                    // three watere_assignment_children events before its own.
                    foreach (var item in materials) { item.selected_water = value; }
                    OnPropertyChanged("selected_water", this);
            }
        }
        public ObservableCollection<PhreaticCondition> Water{ get; set; }

        public string Name {
            get { return stage.Name; }
            set {
                stage.Name = value;
            }
        }




        public StageWrapper(Stage s) {
            stage = s;
            materials = new List<MaterialWrapper>();
            Water= new ObservableCollection<PhreaticCondition>();
        }

        public Stage stage { get; set;}
        public List<MaterialWrapper> materials { get; set; }

        /// <summary>
        /// Passes the material as the extended event's value so listeners can tell which one
        /// changed.
        /// </summary>
        public void CallWaterOnPropertyChanged(MaterialWrapper link) {
            OnPropertyChanged("watere_assignment_children", link);
        }

        public event PropertyChangedEventHandler PropertyChanged;
        public event RFC.PropertyChangedExtendedEventHandler PropertyChangedExtended;
        /// <summary>
        /// The extended event carries this wrapper and new_val, and fires only when new_val is not
        /// null.
        /// </summary>
        private void OnPropertyChanged(string prop, object new_val=null)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(prop));
            }
            if (PropertyChangedExtended != null && new_val != null) {
                PropertyChangedExtended(this, new RFC.PropertyChangedExtendedEventArgs(prop, this, new_val));
            }
        }
    }
}
