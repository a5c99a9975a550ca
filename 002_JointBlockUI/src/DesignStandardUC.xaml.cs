/*
 * Code-behind for a WPF design-standard control, plus a view model that manages the list of design
 * standards held in DesignStandardSettings. Each button binds to a lazily created RelayCommand
 * whose handler calls the DesignStandards library to import, view or edit, add, export or delete
 * entries. Every handler changes the settings' own collection and then moves
 * SelectedDesignStandard. Commands that need an editable selection use it in their can-execute
 * check.
 */
using RFC;
using RFC.GenericViewModel;
using RFC.UserInterface;
using JointBlock_Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
namespace JointBlock_UI
{
	public partial class DesignStandardUC: UserControl
    {
        public DesignStandardUC()
        {
            InitializeComponent();
        }
    }

    public class DesignStandardUCVM : ViewModelBase
    {
        /// <summary>
        /// Kept only to be passed to the export call.
        /// </summary>
        private string projTitle_;
        private Units units_;
        //LOCAL DATA POINTER
        private JointBlock_Model.DesignStandardSettings design_settings_;
        #region INITS
        public DesignStandardUCVM(JointBlock_Model.DesignStandardSettings data, Units units, string projTitle)
        {
            units_ = units;
            design_settings_ = data;

            projTitle_ = projTitle;
        }
        #endregion INITS

        #region PartialFactors
        public DesignStandards.DesignStandard SelectedDesignStandard
        {
            get { return design_settings_.SelectedDesignStandard; }
            set
            {
                design_settings_.SelectedDesignStandard = value;
                NotifyPropertyChanged("SelectedDesignStandard");
            }
        }
        /// <summary>
        /// Returns the settings' own collection, so adds, removals and replacements made here
        /// change the stored list.
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<DesignStandards.DesignStandard> DesignStandards { get { return design_settings_.DesignStandards; } }

        /// <summary>
        /// Created on first access and cached, so every binding receives the same command instance.
        /// </summary>
        RelayCommand _ImportDesignStandard_Click;
        public ICommand ImportDesignStandard_Click
        {
            get
            {
                if (_ImportDesignStandard_Click == null)
                    _ImportDesignStandard_Click = new RelayCommand
                        (p => { OnImportDesignStandard_Click(); });
                return _ImportDesignStandard_Click;
            }
        }
        
        /// <summary>
        /// File-dialog filter in "description|pattern" form, which restricts the dialog to .sldf
        /// files. It is shared by import and export.
        /// </summary>
        const string SOLVETOR_DF_FILTER = "Design Files (*.sldf)|*.sldf";
        void OnImportDesignStandard_Click()
        {
            // A null result skips the whole update, including the selection change.
            var importedDesignStandards = global::DesignStandards.ImportExport.ImportDesignStandards(null, SOLVETOR_DF_FILTER);
            if (importedDesignStandards != null)
            {
                for (int i = 0; i < importedDesignStandards.Count; i++)
                {
                    DesignStandards.Add(importedDesignStandards[i]);
                }
                // Selects the last entry, which after appending is the last imported standard. For
                // example, with 3 existing and 2 imported, index 4 is chosen.
                SelectedDesignStandard = this.DesignStandards[this.DesignStandards.Count - 1];
            }
        }

        RelayCommand _EditViewDesignStandardProps_Click;
        public ICommand EditViewDesignStandardProps_Click
        {
            get
            {
                if (_EditViewDesignStandardProps_Click == null)
                    _EditViewDesignStandardProps_Click = new RelayCommand
                        (p => { OnEditViewDesignStandardProps_Click(); },
                        p => { return CanEditViewDesignStandardProps(); }
                        );
                return _EditViewDesignStandardProps_Click;
            }
        }
        /// <summary>
        /// Enabling depends only on the settings flag, not on whether the selection is editable.
        /// Non-editable standards can still be opened for viewing.
        /// </summary>
        bool CanEditViewDesignStandardProps()
        {
            return design_settings_.EnableViewEditPartialFactors;
        }
        void OnEditViewDesignStandardProps_Click()
        {
            // An editable standard may come back as an edited copy, which replaces the original. A
            // non-editable one is only shown, and any return value is ignored.
            if (SelectedDesignStandard.editable)
            {
                var updatedDesignCode = global::DesignStandards.ManageDesignStandards.ViewPartialFactors(SelectedDesignStandard);
                if (updatedDesignCode != null)
                {
                    // The copy replaces the original at the same index, so list order is kept. The
                    // selection is then moved to the new object because the old one is no longer
                    // in the list.
                    int selected_index = this.DesignStandards.IndexOf(SelectedDesignStandard);
                    this.DesignStandards[selected_index] = updatedDesignCode;
                    SelectedDesignStandard = updatedDesignCode;
                }
            }
            else
            {
                global::DesignStandards.ManageDesignStandards.ViewPartialFactors(SelectedDesignStandard);
            }
        }

        RelayCommand _ExportDesignStandard_Click;
        public ICommand ExportDesignStandard_Click
        {
            get
            {
                if (_ExportDesignStandard_Click == null)
                    _ExportDesignStandard_Click = new RelayCommand
                        (p => { OnExportDesignStandard_Click(); },
                        p => { return CanExportDesignStandard(); }
                        );
                return _ExportDesignStandard_Click;
            }
        }
        bool CanExportDesignStandard()
        {
            // A null selection yields false, so export is disabled when nothing is selected.
            return SelectedDesignStandard?.editable ?? false;
        }
        void OnExportDesignStandard_Click()
        {
            // Exports every editable standard, not just the selected one. The project title goes
            // along with them.
            global::DesignStandards.ImportExport.ExportDesignStandard(
                this.DesignStandards.Where(i => i.editable).ToList(),
                projTitle_, SOLVETOR_DF_FILTER);
        }

        RelayCommand _AddDesignStandard_Click;
        public ICommand AddDesignStandard_Click
        {
            get
            {
                if (_AddDesignStandard_Click == null)
                    _AddDesignStandard_Click = new RelayCommand
                        (p => { OnAddDesignStandard_Click(); });
                return _AddDesignStandard_Click;
            }
        }
        void OnAddDesignStandard_Click()
        {
            var editable_design_standards = this.DesignStandards.Where(i => i.editable).ToList();
            // Receives the full list plus the number of editable standards. A null return means
            // nothing is added and the selection stays as it was.
            var updatedDesignCode = global::DesignStandards.ManageDesignStandards.AddDesignStandard(this.DesignStandards.ToList(), editable_design_standards.Count);
            if (updatedDesignCode != null)
            {
                this.DesignStandards.Add(updatedDesignCode);
                SelectedDesignStandard = this.DesignStandards[this.DesignStandards.Count - 1];
            }
        }
        
        RelayCommand _DeleteDesignStandard_Click;
        public ICommand DeleteDesignStandard_Click
        {
            get
            {
                if (_DeleteDesignStandard_Click == null)
                    _DeleteDesignStandard_Click = new RelayCommand
                        (p => { OnDeleteDesignStandard_Click(); }
                        , p => { return CanDeleteDesignStandard(); }
                        );
                return _DeleteDesignStandard_Click;
            }
        }
        bool CanDeleteDesignStandard()
        {
            // A null or non-editable selection disables delete, which protects the non-editable
            // standards from removal.
            return SelectedDesignStandard?.editable ?? false;
        }
        void OnDeleteDesignStandard_Click()
        {
            // Rechecks editability because the command may still be executed directly without its
            // can-execute test.
            if (SelectedDesignStandard.editable)
            {
                this.DesignStandards.Remove(SelectedDesignStandard);
                // The removal happens first, then the first remaining standard becomes selected.
                SelectedDesignStandard = this.DesignStandards[0];
            }
        }
        #endregion PartialFactors
    }

}
