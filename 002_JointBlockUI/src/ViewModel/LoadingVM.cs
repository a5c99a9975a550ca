/*
 * Holds WPF value converters that adapt a project's stage list for binding. Two build copies of
 * the stages with a marker stage added at one end. One swaps the BEFORE_FIRST marker for the
 * project's first stage. Two translate between 1-based stage numbers or stage names and Stage
 * objects. The number, name and first-stage converters take the project as an IStagedProject
 * ConverterParameter. Also holds a view model that wraps one LoadStageFactors, writes edits
 * straight into it and raises change notifications.
 */
using System.Windows.Data;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using RFC.GenericViewModel;
using RFC;
using System.Windows;
using RFC.ViewModel;
using System.Globalization;

namespace JointBlock_UI.ViewModel {
    /// <summary>
    /// Appends Stage.AFTER_LAST to the stages as an observable list
    /// </summary>
    class AddNeverConverter : IValueConverter {

        /// <summary>
        /// A new collection is built, so the marker never enters the source list. A value of any
        /// other type becomes null here, and the ObservableCollection constructor then throws
        /// ArgumentNullException.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            ObservableCollection<Stage> stages
                = new ObservableCollection<Stage>(value as ReadOnlyObservableCollection<Stage>);
            // Appended last, so AFTER_LAST shows as the final choice after every real stage.
            stages.Add(Stage.AFTER_LAST);
            return stages;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
            // These converters are one-way only; binding them two-way would throw here.
            throw new NotImplementedException();
        }
    }

    /// <summary>
    /// Changes "Add Before" into an observable list
    /// </summary>
    class AddBeforeConverter : IValueConverter {

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            ObservableCollection<Stage> stages
                = new ObservableCollection<Stage>(value as ReadOnlyObservableCollection<Stage>);
            // Index 0 puts the marker first: for example, [S1, S2] becomes [BEFORE_FIRST, S1, S2].
            stages.Insert(0, Stage.BEFORE_FIRST);
            return stages;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
            throw new NotImplementedException();
        }
    }

    /// <summary>
    /// Converts Stage.BEFORE_FIRST to the first stage in the project,
    /// for purposes of SnapToStage.
    /// If projectVM is not null, returns project.Stages[0] 
    /// if the current selectedItem is stage.BEFORE_FIRST.
    /// </summary>
    class BeforeFirstToStage1Converter : IValueConverter {

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            // Only BEFORE_FIRST with an IStagedProject parameter is replaced. Any other value,
            // including BEFORE_FIRST without a project parameter, passes through unchanged.
            if (value.Equals(Stage.BEFORE_FIRST) && parameter is IStagedProject) {
                var project = parameter as IStagedProject;
                // Requires the project to have at least one stage.
                return project.Stages[0];
            }
            else {
                return value;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
            throw new NotImplementedException();
        }
    }

    /// <summary>
    /// Converts an integer to a stage, assuming that the parameter (if not null)
    /// is a project view model.
    /// </summary>
    class NumberToStageConverter : IValueConverter {

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            // Binding.DoNothing leaves the target at its current value when the input is not an
            // int, no project is given, or the number is out of range.
            object convertedValue = Binding.DoNothing;
            if (value is int) {
                int number = (int)value;
                if (parameter is IStagedProject) {
                    IStagedProject project = (IStagedProject)parameter;
                    // Numbers are 1-based: with 5 stages, 3 maps to Stages[2], while 0 or 6 leaves
                    // DoNothing.
                    if (1 <= number && number <= project.Stages.Count)
                        convertedValue = project.Stages[number - 1];
                }
            }
            return convertedValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
            object backValue = Binding.DoNothing;
            if (value is Stage) {
                Stage stage = (Stage)value;
                if (parameter is IStagedProject) {
                    IStagedProject project = (IStagedProject)parameter;
                    // This is the inverse of Convert: a zero-based index of 0 becomes stage number
                    // 1.
                    backValue = 1 + project.getIndex(stage);
                }
            }
            return backValue;
        }
    }

    /// <summary>
    /// Converts a string to a stage, assuming that the parameter (if not null)
    /// is a project view model.
    /// </summary>
    class StringToStageConverter : IValueConverter {

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            object convertedValue = Binding.DoNothing;
            if (value is string) {
                string str = (string)value;
                if (parameter is IStagedProject) {
                    IStagedProject project = (IStagedProject)parameter;
                    // -1 marks input that is not a number, which sends it to the name lookup
                    // below.
                    int number = -1;
                    try {
                        // Convert.ToInt32 throws on text such as "Stage A", and the catch turns
                        // that into -1; a null string yields 0 rather than throwing.
                        number = System.Convert.ToInt32(str);
                    }
                    catch (Exception) {
                        number = -1;
                    }
                    // The text "-1" also lands here and is matched as a name. "0" parses to 0,
                    // fails the range check and returns DoNothing, even if a stage is named "0".
                    if (number == -1) {
                        // The comparison is exact and case-sensitive, and when names repeat the
                        // first matching stage wins; with no match the result stays DoNothing.
                        foreach (Stage stage in project.Stages) {
                            if (str == stage.Name) {
                                convertedValue = stage;
                                break;
                            }
                        }
                    }
                    else if (1 <= number && number <= project.Stages.Count)
                        convertedValue = project.Stages[number - 1];
                }
            }
            return convertedValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
            object backValue = Binding.DoNothing;
            if (value is Stage) {
                Stage stage = (Stage)value;
                // Converts back to the stage name, not its number, so an input of "2" comes back
                // as that stage's name.
                backValue = stage.Name;
            }
            return backValue;
        }
    }
    /// <summary>
    /// Wraps a LoadStageFactors by reference. Its Stage and MagnitudeFactor properties read and
    /// write the wrapped object directly, so edits change that object at once.
    /// </summary>
    public class IndividualLoadingStageFactorViewModel : ViewModelBase
    {
        LoadStageFactors _stageFactor;

        public IndividualLoadingStageFactorViewModel(LoadStageFactors loadFactor)
        {
            _stageFactor = loadFactor;
            // These assignments go through the setters, which store the values just read back into
            // the same object. The values stay the same and only change notifications are raised.
            FactoredStage = loadFactor.Stage;
            MagnitudeFactor = loadFactor.MagnitudeFactor;
        }

        public Stage FactoredStage
        {
            get { return _stageFactor.Stage; }
            // Notification is raised on every set, even when the value is unchanged.
            set
            {
                _stageFactor.Stage = value;
                NotifyPropertyChanged();
            }
        }

        public double MagnitudeFactor
        {
            get { return _stageFactor.MagnitudeFactor; }
            set
            {
                _stageFactor.MagnitudeFactor = value;
                NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// Selection is kept only in this wrapper and is not stored in the LoadStageFactors.
        /// </summary>
        bool _IsSelected;
        public bool IsSelected
        {
            get { return _IsSelected; }
            set
            {
                _IsSelected = value;
                NotifyPropertyChanged();
            }
        }
    }
}
