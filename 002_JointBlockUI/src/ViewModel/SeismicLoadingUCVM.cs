/*
 * Backs a seismic loading dialog by wrapping one JointBlockSeismicLoading, exposing its
 * orientation type, coefficient, orientation components and install stage for binding, and editing
 * a table of per-stage coefficient rows. The constructor wraps each stored stage factor in a row
 * view model, then sets InstallStage, which rebuilds AllowableStages (the stages at or after the
 * install stage) and moves any row outside that range to the first allowed stage. The add and
 * delete commands change the rows, and SelectedItemsChanged copies the grid selection into each
 * row's IsSelected flag so that deletion knows which rows to remove. OnOkay checks the rows, then
 * replaces the loading's stage dictionary with entries built from them before closing through the
 * base class.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using RFC.GenericViewModel;
using JointBlock_Model;
using System.Windows.Input;
using RFC;
using RFC.StageFactors;
using RFC.UserInterface;
using System.Windows.Controls;
using devDept.Eyeshot.Labels;
namespace JointBlock_UI.ViewModel
{
    public class SeismicLoadingUCVM : DialogViewModelBase
    {
        public override string DefaultTitle => "Seismic Loading";

        // Private Members
        private JointBlockSeismicLoading _seismicLoading;
        /// <summary>
        /// Rows shown in the stage factor table; OnOkay reads them to rebuild the loading's stage
        /// dictionary.
        /// </summary>
        private ObservableCollection<IndividualSeismicLoadingStageFactorViewModel> _stageFactors;
        private IStagedProject _stagedProject;
        private bool _isStaged;
        /// <summary>
        /// Stages at or after InstallStage, recomputed on every InstallStage set; getLatestStage
        /// reads its first element.
        /// </summary>
        private ObservableCollection<Stage> _allowableStages;

        // Commands
        private RelayCommand _addRowCommand;
        private RelayCommand _deleteRowCommand;
        private RelayCommand _selectedItemsChanged;

        // Public Members
        // The seismic load
        public JointBlockSeismicLoading SeismicLoading
        {
            get { return _seismicLoading; }
            set
            {
                if (_seismicLoading != value)
                {
                    _seismicLoading = value;
                }
            }
        }

        // Orientation
        public JointBlockSeismicLoading.SeismicOrientationType SeismicType
        {
            get
            {
                return _seismicLoading.SeismicType;
            }
            set
            {
                // Notifies only on a real change, and also raises the three flags derived from
                // SeismicType so the view can switch which orientation inputs apply.
                if (_seismicLoading.SeismicType != value)
                {
                    _seismicLoading.SeismicType = value;
                    NotifyPropertyChanged("SeismicType");
                    NotifyPropertyChanged("IsSlidingDirection");
                    NotifyPropertyChanged("IsTrendPlunge");
                    NotifyPropertyChanged("IsVector");
                }
            }
        }

        public bool IsSlidingDirection
        {
            get
            {
                return _seismicLoading.SeismicType == JointBlockSeismicLoading.SeismicOrientationType.SLIDING_DIRECTION;
            }
        }

        public bool IsTrendPlunge
        {
            get
            {
                return _seismicLoading.SeismicType == JointBlockSeismicLoading.SeismicOrientationType.TREND_PLUNGE;
            }
        }

        public bool IsVector
        {
            get
            {
                return _seismicLoading.SeismicType == JointBlockSeismicLoading.SeismicOrientationType.VECTOR;
            }
        }

        /// <summary>
        /// The coefficient and orientation setters write straight into the wrapped loading and
        /// raise no change notification.
        /// </summary>
        public double SeismicCoefficient
        {
            get
            {
                return _seismicLoading.SeismicCoefficient;
            }
            set
            {
                _seismicLoading.SeismicCoefficient = value;
            }
        }

        public double DegTrend
        {
            get
            {
                return _seismicLoading.Orientation.DegTrend;
            }
            set
            {
                _seismicLoading.Orientation.DegTrend = value;
            }
        }

        public double DegPlunge
        {
            get
            {
                return _seismicLoading.Orientation.DegPlunge;
            }
            set
            {
                _seismicLoading.Orientation.DegPlunge = value;
            }
        }

        public double OrientationX
        {
            get
            {
                return _seismicLoading.Orientation.X;
            }
            set
            {
                _seismicLoading.Orientation.X = value;
            }
        }

        public double OrientationY
        {
            get
            {
                return _seismicLoading.Orientation.Y;
            }
            set
            {
                _seismicLoading.Orientation.Y = value;
            }
        }

        public double OrientationZ
        {
            get
            {
                return _seismicLoading.Orientation.Z;
            }
            set
            {
                _seismicLoading.Orientation.Z = value;
            }
        }

        // Stage Factors
        public bool UseStageFactors
        {
            get
            {
                return _seismicLoading.UseStageFactors;
            }
            set
            {
                _seismicLoading.UseStageFactors = value;
                NotifyPropertyChanged("UseStageFactors");
            }
        }

        /// <summary>
        /// Passes the project's stage list through unchanged.
        /// </summary>
        public IReadOnlyObservableCollection<Stage> Stages
        {
            get
            {
                return _stagedProject.Stages;
            }
        }

        public ObservableCollection<IndividualSeismicLoadingStageFactorViewModel> StageFactors
        {
            get { return _stageFactors; }
            set
            {
                if (value != _stageFactors)
                {
                    _stageFactors = value;
                }
            }
        }

        // The staged project
        public IStagedProject StagedProject
        {
            get { return _stagedProject; }
            set { _stagedProject = value; }
        }

        /// <summary>
        /// Is the project staged, if not the UI element is disabled.
        /// </summary>
        public bool IsProjectStaged
        {
            // Fixed by the constructor argument; there is no setter.
            get
            {
                return _isStaged;
            }
        }

        /// <summary>
        /// Picks a stage for a new row. It starts from the first allowable stage, keeps the latest
        /// stage used by any row, then steps one stage past it if a later project stage exists.
        /// With stages S0 to S3, install S1, and rows at S1 and S2, the latest is S2, its index 2
        /// is below 3, so S3 is returned. If the latest is already the last project stage, that
        /// stage is returned again.
        /// </summary>
        private Stage getLatestStage()
        {
            Stage latestStage = AllowableStages[0];
            foreach (IndividualSeismicLoadingStageFactorViewModel sf in _stageFactors)
            {
                if (StagedProject.lessThan(latestStage, sf.FactoredStage))
                {
                    latestStage = sf.FactoredStage;
                }
            }

            // The row count check gives an empty table the first allowable stage itself rather
            // than the stage after it.
            if (_stageFactors.Count != 0 && StagedProject.Stages.Count - 1 > StagedProject.getIndex(latestStage))
            {
                latestStage = StagedProject.Stages[StagedProject.getIndex(latestStage) + 1];
            }

            return latestStage;
        }

        public Stage InstallStage
        {
            get
            {
                return _seismicLoading.StartStage;
            }
            set
            {
                _seismicLoading.StartStage = value;
                NotifyPropertyChanged("InstallStage");

                // update the stages in the combo box
                AllowableStages = new ObservableCollection<Stage>(_stagedProject.Stages.Where(s => _stagedProject.lessThanOrEqual(InstallStage, s)));

                // Rows whose stage now falls before the install stage are moved to the first
                // allowed stage, which can leave two rows on the same stage; checkStageFactors
                // rejects that at OK.
                foreach (IndividualSeismicLoadingStageFactorViewModel sf in StageFactors)
                {
                    if (!AllowableStages.Contains(sf.FactoredStage))
                    {
                        // First throws on an empty sequence, so this needs at least one project
                        // stage at or after the install stage whenever any row is out of range.
                        sf.FactoredStage = AllowableStages.First();
                    }
                }
            }
        }
        public ObservableCollection<Stage> AllowableStages
        {
            get { return _allowableStages; }
            set
            {
                _allowableStages = value;
                NotifyPropertyChanged("AllowableStages");
            }
        }

        /// <summary>
        /// Rows must exist before InstallStage is assigned at the end, because that setter walks
        /// StageFactors.
        /// </summary>
        public SeismicLoadingUCVM(JointBlockSeismicLoading sl, IStagedProject proj, bool isStaged)
        {
            SeismicLoading = sl;
            StagedProject = proj;
            _isStaged = isStaged;
            _stageFactors = new ObservableCollection<IndividualSeismicLoadingStageFactorViewModel>();
            IndividualSeismicLoadingStageFactorViewModel tempSfVm;
            // Each stored factor gets its dictionary key written into its Stage before being
            // wrapped, so the row's FactoredStage matches the key it was stored under.
            foreach (KeyValuePair<Stage, SeismicLoadingStageFactors> i in SeismicLoading.StageFactors.OrderedStageValues())
            {
                SeismicLoadingStageFactors tempSf = i.Value;
                tempSf.Stage = i.Key;
                tempSfVm = new IndividualSeismicLoadingStageFactorViewModel(tempSf);
                _stageFactors.Add(tempSfVm);
            }

            // For edit
            AllowableStages = new ObservableCollection<Stage>(_stagedProject.Stages.Where(s => _stagedProject.lessThanOrEqual(InstallStage, s)));
            // Assigning the loading's own start stage re-runs the setter, which recomputes
            // AllowableStages and brings loaded rows into range.
            InstallStage = sl.StartStage;
        }

        // Dialog window stuff
        public override void OnOkay(object parameter)
        {
            // Check if stage factors are okay
            if (!checkStageFactors())
            {
                // Returning here leaves the dialog open and the loading's stage factors unchanged,
                // since the clear comes after the check.
                System.Windows.Forms.MessageBox.Show("Stage factor stage(s) out of range or duplicated.");
                return;
            }
            // Clear current stage factors
            _seismicLoading.StageFactors.Clear();

            // Input values that are in the UI to the StageFactor for the seismic loading
            IEnumerable<SeismicLoadingStageFactors> stageFactors = _stageFactors.Select(sf => new SeismicLoadingStageFactors
            {
                Stage = sf.FactoredStage,
                SeismicCoefficient = sf.SeismicCoefficient
            });

            // Create a new stage dictionary from the stage factors
            SeismicLoadingStageFactors zeroContour = new SeismicLoadingStageFactors();
            // The rows are projected into fresh SeismicLoadingStageFactors objects, so the new
            // dictionary holds new objects keyed by each row's stage; the Select is lazy and runs
            // during AddRange.
            _seismicLoading.StageFactors = new StageDictionary<SeismicLoadingStageFactors>(_seismicLoading.StagedProject, zeroContour);
            _seismicLoading.StageFactors.AddRange(stageFactors.Select(s => (s.Stage, s)));
            base.OnOkay(parameter);
        }
        /// <summary>
        /// Returns false at the first row whose stage is before the install stage or repeats an
        /// earlier row's stage; an empty table passes. With install S1 and rows S1, S1, the second
        /// row fails as a duplicate.
        /// </summary>
        public bool checkStageFactors()
        {
            List<Stage> foundStages = new List<Stage>();
            foreach (IndividualSeismicLoadingStageFactorViewModel sf in _stageFactors)
            {
                if (!StagedProject.lessThanOrEqual(InstallStage, sf.FactoredStage))
                {
                    return false;
                }
                if (foundStages.Contains(sf.FactoredStage))
                { 
                    return false;
                }
                foundStages.Add(sf.FactoredStage);
            }
            return true;
        }

        // RelayCommands and Other related functions
        public ICommand addRowCommand
        {
            get
            {
                // Created once and cached; its can-execute check is CanAddRow.
                _addRowCommand = _addRowCommand ?? new RelayCommand(p =>
                {
                    OnAddRow();
                }, p =>
                {
                    return CanAddRow();
                });
                return _addRowCommand;
            }
        }
        private bool CanAddRow()
        {
            // Allows a new row while the count is below one more than StagedProject.subtract of
            // the last stage and the install stage, which caps the table at one row per stage from
            // install through last when subtract gives their distance.
            if (StageFactors.Count < StagedProject.subtract(StagedProject.Stages.Last(), InstallStage) + 1)
            {
                return true;
            }
            return false;
        }
        private void OnAddRow()
        {
            // A new row wraps a default-constructed factor, so its coefficient starts at that
            // type's default, and its stage comes from getLatestStage.
            IndividualSeismicLoadingStageFactorViewModel sf = new IndividualSeismicLoadingStageFactorViewModel(new SeismicLoadingStageFactors());
            sf.FactoredStage = getLatestStage();
            StageFactors.Add(sf);
        }
        public ICommand deleteRowCommand
        {
            get
            {
                // Has no can-execute check, so it is always enabled.
                _deleteRowCommand = _deleteRowCommand ?? new RelayCommand(p =>
                {
                    OnDeleteRows();
                });
                return _deleteRowCommand;
            }
        }
        private void OnDeleteRows()
        {
            // ToList builds the list of selected rows before removal starts, so the collection is
            // not changed while the query is still reading it.
            StageFactors.RemoveRange(StageFactors.Where(x => x.IsSelected).ToList());
            Stage latestStage = getLatestStage();
        }

        public ICommand SelectedItemsChanged
        {
            get
            {
                _selectedItemsChanged = _selectedItemsChanged ?? new RelayCommand(p =>
                {
                    OnSelectedItemsChanged(p);
                });
                return _selectedItemsChanged;
            }
        }

        private void ClearAllRowSelection()
        {
            foreach (var row in StageFactors)
            {
                row.IsSelected = false;
            }
        }

        /// <summary>
        /// Clears every row's flag first, so a parameter that is not an IList&lt;object&gt; leaves
        /// no row selected; items that are not rows are ignored.
        /// </summary>
        public void OnSelectedItemsChanged(object parameter)
        {
            ClearAllRowSelection();
            if (parameter is IList<object> selectedItems)
            {
                foreach (var item in selectedItems)
                {
                    if (item is IndividualSeismicLoadingStageFactorViewModel stage)
                    {
                        stage.IsSelected = true;
                    }
                }
            }
        }

        /// <summary>
        /// One table row wrapping a single SeismicLoadingStageFactors; FactoredStage and
        /// SeismicCoefficient read and write that object directly.
        /// </summary>
        public class IndividualSeismicLoadingStageFactorViewModel : ViewModelBase
        {
            // Private Members
            private SeismicLoadingStageFactors _stageFactor;

            // Public Members
            private bool _IsSelected;
            public IndividualSeismicLoadingStageFactorViewModel(SeismicLoadingStageFactors seismicFactor)
            {
                _stageFactor = seismicFactor;
                // Writes the object's own values back through the setters, which changes nothing
                // but raises the change notifications.
                FactoredStage = seismicFactor.Stage;
                SeismicCoefficient = seismicFactor.SeismicCoefficient;
            }

            public Stage FactoredStage
            {
                get { return _stageFactor.Stage; }
                set
                {
                    _stageFactor.Stage = value;
                    NotifyPropertyChanged("FactoredStage");
                }
            }
            public double SeismicCoefficient
            {
                get { return _stageFactor.SeismicCoefficient; }
                set
                {
                    _stageFactor.SeismicCoefficient = value;
                    NotifyPropertyChanged("SeismicCoefficient");
                }
            }
            /// <summary>
            /// Selection lives only in the row, not in the wrapped factor; OnSelectedItemsChanged
            /// sets it and OnDeleteRows reads it.
            /// </summary>
            public bool IsSelected
            {
                get => _IsSelected;
                set
                {
                    _IsSelected = value;
                    NotifyPropertyChanged("IsSelected");
                }
            }
        }
    }
}
