/*
 * Wraps a list of Stage objects in StageViewModel items and exposes them read-only, so every
 * change goes through AddStage or RemoveStage, which keep the count between 1 and 100. The
 * NumberOfStages setter resizes the list by calling those two methods. Each change raises
 * notifications for the count and the CanAddStage and CanRemoveStage flags. New stages are named
 * by StageNamingSystem from the insertion index and the names already present.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using RFC;
using RFC.GenericViewModel;
namespace JointBlock_UI
{
    public class StageEditorViewModel : DialogViewModelBase
    {
        public class StageViewModel : ViewModelBase
        {
            /// <summary>
            /// Renaming through Name writes into this wrapped Stage, so the caller's Stage objects
            /// are edited in place.
            /// </summary>
            public readonly Stage _stage;

            public StageViewModel(Stage stage)
            {
                _stage = stage;
            }

            public string Name
            {
                get => _stage.Name;
                set
                {
                    _stage.Name = value;
                    NotifyPropertyChanged(nameof(Name));
                }
            }
        }

        private ObservableCollection<StageViewModel> _stages; 

        /// <summary>
        /// Views see insertions and removals on _stages through this wrapper but cannot change the
        /// list themselves.
        /// </summary>
        public ReadOnlyObservableCollection<StageViewModel> Stages { get; }

        public StageEditorViewModel(IList<Stage> existingStages) : base()
        {
            // The same 1 to 100 range that AddStage and RemoveStage keep is enforced on the
            // incoming list.
            if (existingStages == null || existingStages.Count < MinNumberOfStages || existingStages.Count > MaxNumberOfStages)
            {
                throw new ArgumentException($"{nameof(existingStages)} parameter must be non null with count between {MinNumberOfStages} and {MaxNumberOfStages}");
            }

            _stages = new ObservableCollection<StageViewModel>(existingStages.Select(x => new StageViewModel(x)));
            Stages = new ReadOnlyObservableCollection<StageViewModel>(_stages);
        }

        public int NumberOfStages
        {
            get => Stages.Count;
            set
            {
                // Setting 150 becomes 100 and setting 0 becomes 1.
                var clampedValue = Clamp(MinNumberOfStages, MaxNumberOfStages, value);
                if (clampedValue < _stages.Count)
                {
                    // Trims from the end backwards, e.g. going from 5 to 3 removes index 4 and
                    // then 3.
                    for (var index = _stages.Count-1; index >= clampedValue; index--)
                        RemoveStage(index);
                }
                else if (clampedValue > _stages.Count)
                {
                    // New stages are appended after the existing ones.
                    for (var index = _stages.Count; index < clampedValue; index++)
                        AddStage(index);
                }
                NotifyPropertyChanged(nameof(NumberOfStages));
            }
        }

        public int MinNumberOfStages => 1;
        public int MaxNumberOfStages => 100;
        public bool CanAddStage => _stages.Count < MaxNumberOfStages;
        public bool CanRemoveStage => _stages.Count > MinNumberOfStages;
        public override string DefaultTitle => "Stages";

        private string GenerateStageName(int index, IList<string> currentStrings)
        {
            // The current names are rewrapped as temporary Stage objects because the naming helper
            // works on a list of stages.
            return StageNamingSystem.GetDefaultNameForStageInsertion(index, 
                currentStrings.Select(x => new Stage(x)).ToList());
        }
        public void AddStage(int stageIndex)
        {
            if (_stages.Count >= MaxNumberOfStages) return;

            // Negative indices become 0, so -2 inserts at the front.
            var clampedIndex = Clamp(MinNumberOfStages - 1, MaxNumberOfStages, stageIndex);
            var newStage = new StageViewModel(new Stage(GenerateStageName(clampedIndex, _stages.Select(x => x.Name).ToList())));
            _stages.Insert(clampedIndex, newStage);
            
            NotifyPropertyChanged(nameof(NumberOfStages));
            NotifyPropertyChanged(nameof(CanAddStage));
            NotifyPropertyChanged(nameof(CanRemoveStage));
        }

        public void RemoveStage(int stageIndex)
        {
            // Does nothing when only one stage is left, so a multi-row removal stops once the
            // minimum is reached.
            if (_stages.Count <= MinNumberOfStages) return;
            _stages.RemoveAt(stageIndex);
            
            NotifyPropertyChanged(nameof(NumberOfStages));
            NotifyPropertyChanged(nameof(CanAddStage));
            NotifyPropertyChanged(nameof(CanRemoveStage));
        }

        /// <summary>
        /// Bounds val to the range min to max, e.g. Clamp(1, 100, 0) returns 1 and Clamp(1, 100, 7)
        /// returns 7.
        /// </summary>
        private static int Clamp(int min, int max, int val)
        {
            if (val < min) return min;
            return val > max ? max : val;
        }
    }
}
