/*
 * Supplies a generated property grid for one joint's data. The joint may come through the
 * constructor or later through Initialize. Changing the strength type refreshes the read-only
 * strength formula and then asks the host, through RegenerateAction, to rebuild the grid.
 */
using System;
using RFC;
using RFC.GenericViewModel;
using RFC.UserInterface;

namespace JointBlock_UI.ViewModel
{
    public class JointPropertyUCVM : ViewModelBase, IGeneratedUserControlViewModel, IRegeneratingPropertyGridHandler
    {
        private JointBlock_Model.JointData data_;
        private Units units_;

        public JointPropertyUCVM(Units units, JointBlock_Model.JointData data = null)
        {
            units_ = units;
            data_ = data;
        }

        /// <summary>
        /// Scans every argument and ignores non-JointData values. Each JointData found replaces the
        /// current one and triggers a full refresh, so the last match wins.
        /// </summary>
        void IGeneratedUserControlViewModel.Initialize(object[] args)
        {
            foreach (var arg in args)
            {
                JointBlock_Model.JointData data = arg as JointBlock_Model.JointData;
                if (data != null)
                {
                    data_ = data;
                    NotifyAllPropertiesChanged();
                }
            }
        }

        public Units units
        {
            get
            {
                return units_;
            }
        }

        public JointBlock_Model.JointStrengthType jointStrengthType
        {
            get
            {
                // Requires data_ to have been set by the constructor or by Initialize.
                return data_.StrengthType;
            }
            set
            {
                data_.StrengthType = value;
                NotifyPropertyChanged("jointStrengthType");
                NotifyPropertyChanged("Formula");
                // Regeneration runs after the notifications, and only when a host has assigned the
                // action.
                RegenerateAction?.Invoke();
            }
        }

        public string Formula
        { get
            {
                return data_.Strength.Formula;
            }
        }

        public Action RegenerateAction { get; set; }
    }
}
