/*
 * Drives a three-page wizard for importing bolts from a CSV file: choose a file and how bolt
 * geometry is defined, assign CSV columns, then assign bolt properties and stages. Next and Back
 * move an internal step index and call UpdateWizardPageViewModel, which builds or reuses the view
 * model for the page now current. The import option type chosen on the first page decides which
 * column headers the column-assignment page asks for, and staging or property columns are appended
 * according to the first page's checkboxes. Each page view model is built from the ones before it,
 * so pages must be reached in order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Drawing;

using RFC;
using RFC.CSVControls;
using RFC.GenericViewModel;
using RFC.ViewModel.ImportBoltsFromCSVFile;
using CSVImportOptionType = RFC.ViewModel.ImportBoltsFromCSVWizardVM.CSVImportOptionType;

namespace JointBlock_UI.ViewModel.ImportBoltsFromCSVFile
{
    public class ImportBoltsFromCSVWizardVM : DialogViewModelBase
    {
        #region Constants
        /// <summary>
        /// Page order matters: Next adds one to a step and Back subtracts one, so the values must
        /// stay in wizard order with no gaps.
        /// </summary>
        public enum ImportBoltsFromCSVWizardSteps
        {
            IMPORT_BOLTS_CSV_WIZARD_FILE_IMPORT_OPTION_SELECT,
            IMPORT_BOLTS_CSV_WIZARD_CSV_ASSIGNMENTS,
            IMPORT_BOLTS_CSV_WIZARD_ASSIGN_PROPERTY_STAGING
        }

        public const string StartXHeader = "Start X";
        public const string StartYHeader = "Start Y";
        public const string StartZHeader = "Start Z";
        public const string EndXHeader = "End X";
        public const string EndYHeader = "End Y";
        public const string EndZHeader = "End Z";
        public const string TrendHeader = "Trend";
        public const string PlungeHeader = "Plunge";
        public const string LengthHeader = "Length";
        public const string DirXHeader = "Direction X";
        public const string DirYHeader = "Direction Y";
        public const string DirZHeader = "Direction Z";
        public const string BoltPropertyHeader = "Bolt Property";
        public const string InstallStageHeader = "Installation Stage";
        public const string RemovalStageHeader = "Removal Stage";
        #endregion

        /// <summary>
        /// Geometry columns required for each way of defining a bolt; GetColumOptions reads this
        /// and then appends optional property or staging columns.
        /// </summary>
        public readonly Dictionary<CSVImportOptionType, List<string>> ImportOptionTypeToColumnNamesDictionary = new Dictionary<CSVImportOptionType, List<string>>
        {
            [CSVImportOptionType.DEFINE_BY_START_END] = new List<string>
            {
                StartXHeader, StartYHeader, StartZHeader,
                EndXHeader, EndYHeader, EndZHeader
            },
            [CSVImportOptionType.DEFINE_BY_START_ORIENTATION_TRP] = new List<string>
            {
                StartXHeader, StartYHeader, StartZHeader,
                TrendHeader, PlungeHeader, LengthHeader
            },
            [CSVImportOptionType.DEFINE_BY_START_ORIENTATION_DIRECTION_VECTOR] = new List<string>
            {
                StartXHeader, StartYHeader, StartZHeader,
                DirXHeader, DirYHeader, DirZHeader, LengthHeader
            }
        };

        #region Fields
        private readonly bool _isMultiStage;
        /// <summary>
        /// Tracks which page is showing; UpdateWizardPageViewModel switches on it to decide which
        /// page view model to build.
        /// </summary>
        private ImportBoltsFromCSVWizardSteps _currentStep;
        #region Modifiable Upon User Input
        /// <summary>
        /// Set from the first page's radio choice when leaving it; passed to the staging page and
        /// used to pick the column list.
        /// </summary>
        private CSVImportOptionType _importOptionType;
        private CSVImporterConstructor _importerConstructorViewModel;
        private AssignPropertyStagingVM _assignPropertyStagingViewModel;
        #endregion
        #region IReadOnly
        private readonly CAD3DProject _proj;
        private readonly System.ComponentModel.ICollectionView _boltPropertiesLibrary;
        #endregion
        #endregion

        #region Constructor
        /// <summary>
        /// The wizard always starts on the file and option selection page, whose view model is
        /// created here.
        /// </summary>
        public ImportBoltsFromCSVWizardVM(CAD3DProject project, System.ComponentModel.ICollectionView boltPropertiesLibrary, bool isMultiStage = false)
        {
            _proj = project;
            _boltPropertiesLibrary = boltPropertiesLibrary;
            _isMultiStage = isMultiStage;
            _currentStep = ImportBoltsFromCSVWizardSteps.IMPORT_BOLTS_CSV_WIZARD_FILE_IMPORT_OPTION_SELECT;

            InitializeFileImportAndOptionSelectionViewModel();
        }
        #endregion

        #region Interfaces
        public override string DefaultTitle => "Import Bolts From CSV";
        #endregion

        #region Properties
        #region ViewModels
        public CSVFileImportAndOptionSelectionVM FileImportAndOptionSelectionViewModel { get; private set; }

        /// <summary>
        /// Set to null by Back so that returning to the assignment page builds a fresh importer
        /// from the possibly changed file and option.
        /// </summary>
        public CSVImporterConstructor ImporterConstructorViewModel
        {
            get => _importerConstructorViewModel;
            private set
            {
                if (_importerConstructorViewModel != value)
                {
                    _importerConstructorViewModel = value;
                    NotifyPropertyChanged(nameof(ImporterConstructorViewModel));
                }
            }
        }

        public AssignPropertyStagingVM AssignPropertyStagingViewModel
        {
            get => _assignPropertyStagingViewModel;
            private set
            {
                if (_assignPropertyStagingViewModel != value)
                {
                    _assignPropertyStagingViewModel = value;
                    NotifyPropertyChanged(nameof(AssignPropertyStagingViewModel));
                }
            }
        }
        #endregion

        #region Others
        /// <summary>
        /// Converts the system warning icon handle into a WPF image source; a new bitmap is created
        /// on every read.
        /// </summary>
        public ImageSource WarningIconSource => Imaging.CreateBitmapSourceFromHIcon(SystemIcons.Warning.Handle, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
        #endregion
        #endregion

        #region Methods
        /// <summary>
        /// The step argument is the page being left; the next page is step + 1. Only leaving the
        /// first page validates input and records the option type, and a failure there returns
        /// false so the page does not change.
        /// </summary>
        public bool Next(ImportBoltsFromCSVWizardSteps step)
        {
            if (_currentStep == ImportBoltsFromCSVWizardSteps.IMPORT_BOLTS_CSV_WIZARD_FILE_IMPORT_OPTION_SELECT)
            {
                if (FileImportAndOptionSelectionViewModel == null)
                {
                    return false;
                }

                // The ?. is redundant after the null check above; this compares FileSelected
                // against false.
                if (FileImportAndOptionSelectionViewModel?.FileSelected == false)
                {
                    MessageBox.Show("No file is chosen.", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return false;
                }

                // If neither radio choice is set, _importOptionType keeps its previous value,
                // which starts as the TRP option.
                if (FileImportAndOptionSelectionViewModel.IsDefineByStartEnd)
                {
                    _importOptionType = CSVImportOptionType.DEFINE_BY_START_END;
                }
                else if (FileImportAndOptionSelectionViewModel.IsDefineByStartOrientation)
                {
                    _importOptionType = FileImportAndOptionSelectionViewModel.OrientationType == Orientation.TRP
                        ? CSVImportOptionType.DEFINE_BY_START_ORIENTATION_TRP
                        : CSVImportOptionType.DEFINE_BY_START_ORIENTATION_DIRECTION_VECTOR;
                }
            }

            // Uses the caller's step rather than _currentStep, so the view must pass the page it
            // is showing.
            _currentStep = step + 1;

            // If building the next page's view model throws, the wizard closes and still reports
            // success to the caller.
            try
            {
                UpdateWizardPageViewModel();
            }
            catch (Exception)
            {
                Close();
                return true;
            }

            return true;
        }

        /// <summary>
        /// Discards the view model of the page being left so that moving forward again rebuilds it
        /// from current choices; the first page cannot go back.
        /// </summary>
        public bool Back(ImportBoltsFromCSVWizardSteps step)
        {
            switch (step)
            {
                case ImportBoltsFromCSVWizardSteps.IMPORT_BOLTS_CSV_WIZARD_FILE_IMPORT_OPTION_SELECT:
                    return false;
                case ImportBoltsFromCSVWizardSteps.IMPORT_BOLTS_CSV_WIZARD_CSV_ASSIGNMENTS:
                    ImporterConstructorViewModel = null;
                    break;
                case ImportBoltsFromCSVWizardSteps.IMPORT_BOLTS_CSV_WIZARD_ASSIGN_PROPERTY_STAGING:
                    // Ends the 3D preview before dropping the staging view model, otherwise the
                    // preview would stay on screen.
                    AssignPropertyStagingViewModel.Previewer?.EndPreview();
                    AssignPropertyStagingViewModel = null;
                    break;
                default:
                    return false;
            }

            _currentStep = step - 1;
            UpdateWizardPageViewModel();
            return true;
        }

        public void Import()
        {
            AssignPropertyStagingViewModel?.Import();
        }

        /// <summary>
        /// Builds the view model for _currentStep. The first and second pages are reused when
        /// present; the staging page is rebuilt every time it is reached.
        /// </summary>
        private void UpdateWizardPageViewModel()
        {
            switch (_currentStep)
            {
                case ImportBoltsFromCSVWizardSteps.IMPORT_BOLTS_CSV_WIZARD_FILE_IMPORT_OPTION_SELECT:
                    if (FileImportAndOptionSelectionViewModel == null)
                    {
                        InitializeFileImportAndOptionSelectionViewModel();
                    }
                    break;
                case ImportBoltsFromCSVWizardSteps.IMPORT_BOLTS_CSV_WIZARD_CSV_ASSIGNMENTS:
                    if (ImporterConstructorViewModel == null)
                    {
                        // Example: TRP option with bolt properties imported on a multi-stage
                        // project gives Start X, Start Y, Start Z, Trend, Plunge, Length, Bolt
                        // Property, Installation Stage, Removal Stage.
                        List<string> columnNames = new List<string>();
                        columnNames.AddRange(GetColumOptions().GetSelectedOptionNames());
                        ImporterConstructorViewModel = new CSVImporterConstructor(FileImportAndOptionSelectionViewModel.FileName, 1, columnNames.ToArray())
                        {
                            PreviewLimit = int.MaxValue
                        };
                    }
                    else
                    {
                        // Returning forward to an importer that still exists reuses it and only
                        // recreates its window.
                        ImporterConstructorViewModel.RecreateWindow();
                    }

                    break;
                case ImportBoltsFromCSVWizardSteps.IMPORT_BOLTS_CSV_WIZARD_ASSIGN_PROPERTY_STAGING:
                    // Built from the column importer, so the assignment page must have run first.
                    AssignPropertyStagingViewModel = new AssignPropertyStagingVM(_proj, _boltPropertiesLibrary, ImporterConstructorViewModel, _isMultiStage, _importOptionType);
                    break;
            }
        }

        private void InitializeFileImportAndOptionSelectionViewModel()
        {
            // Resets the option type to TRP whenever the first page's view model is recreated.
            _importOptionType = CSVImportOptionType.DEFINE_BY_START_ORIENTATION_TRP;
            FileImportAndOptionSelectionViewModel = new CSVFileImportAndOptionSelectionVM(_isMultiStage);
        }

        /// <summary>
        /// Returns null when _importOptionType has no entry in the column dictionary; otherwise the
        /// geometry columns followed by any property or staging columns.
        /// </summary>
        private CSVImportOption GetColumOptions()
        {
            var columnProperties = new List<CSVImportOptionColumn>();
            CSVImportOption columnOptions = null;
            if (ImportOptionTypeToColumnNamesDictionary.ContainsKey(_importOptionType))
            {
                columnProperties.AddRange
                (
                    ImportOptionTypeToColumnNamesDictionary[_importOptionType].Select(colName => new CSVImportOptionColumn(colName))
                );
                columnProperties.AddRange(GetBoltStagingOptions());
                // nameof yields the literal text "_importOptionType" as the option name, not the
                // selected value.
                columnOptions = new CSVImportOption(columnProperties, nameof(_importOptionType));
            }

            return columnOptions;
        }

        /// <summary>
        /// Staging columns are added only when the project is multi-stage and the user asked for
        /// them; bolt property is independent of staging.
        /// </summary>
        private IEnumerable<CSVImportOptionColumn> GetBoltStagingOptions()
        {
            var columnProperties = new List<CSVImportOptionColumn>();
            if (FileImportAndOptionSelectionViewModel != null)
            {
                if (FileImportAndOptionSelectionViewModel.ImportBoltProperties)
                {
                    columnProperties.Add(new CSVImportOptionColumn(BoltPropertyHeader));
                }

                if (_isMultiStage && FileImportAndOptionSelectionViewModel.ImportStagingSettings)
                {
                    columnProperties.Add(new CSVImportOptionColumn(InstallStageHeader));
                    columnProperties.Add(new CSVImportOptionColumn(RemovalStageHeader));
                }
            }

            return columnProperties;
        }
        #endregion
    }
}
