/*
 * Backs a dialog for editing measured joints, with a spreadsheet view model (svm) holding the
 * working data. The constructor binds the first joint set in the list to svm, optionally clears
 * it, restores its saved spreadsheet, and then listens for svm's "workbook" change to load the
 * item's rows into the sheet. The strength-type and shear-option properties write straight into
 * the selected item and refresh which columns are visible. Text/CSV and Dips imports turn file
 * contents into rows or IndividualMeasuredJoint objects and hand them to svm.DataToSpreadsheet.
 * OnOkay reads the sheet back, validates it, and replaces the stored joints and their IDs before
 * closing.
 */
using RFC;
using RFC.UserInterface;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Drawing.Text;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Microsoft.Win32;
using JointBlock_Model;
using System.Windows.Media;
using JointBlock_UI.View;
using System.Xml.Serialization;
using System.Security.Policy;
using System.IO;
using RFC.GenericViewModel;
using System.ComponentModel;
using DevExpress.Xpf.Spreadsheet;
using DevExpress.Spreadsheet;
using DipsAPI;
using DipsFileReader;
using System.Runtime.CompilerServices;
using DevExpress.Xpf.Editors;
using Rocscience.DataSharing;

namespace JointBlock_UI.ViewModel
{
    /// <summary>
    /// ViewModel for extended property measured joints window.
    /// </summary>
    public partial class MeasuredJointsWindowVM : DialogViewModelBase
    {
        /// <summary>
        /// Units passed to the spreadsheet view model and to Dips9ResultsHelper when reading
        /// .dipsresults files.
        /// </summary>
        private RFC.Units _units;

        /// <summary>
        /// Backing field for selectedItem; the property setter also refreshes column visibility.
        /// </summary>
        private MeasuredJointData _selectedItem;
        
        /// <summary>
        /// Sets/Gets the title.
        /// </summary>
        public override string DefaultTitle => "Define Measured Joints";

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="units"></param>
        /// <param name="jointPropertiesList"></param>
        /// <param name="mjList"></param>
        public MeasuredJointsWindowVM(
            RFC.Units units,
            IList<PropertyData> jointPropertiesList,
            ObservableCollection<MeasuredJointData> mjList,
            IList<string> selectedJointIDs_,
            bool clearSavedData)
        {
            _units = units;
            MeasuredJointList = mjList;
            // First() throws InvalidOperationException on an empty list, so mjList must hold at
            // least one item. svm is still null here, so the setter's svm?. call skips the
            // column-visibility update; visibility is set later when "workbook" fires.
            selectedItem = MeasuredJointList.First();

            // svm is built around the same selectedItem object, so later edits through svm and
            // through this view model act on one instance.
            svm = new MeasuredJointsSpreadsheetViewModel(units, jointPropertiesList, selectedItem);

            // The null check covers only a null first element; the svm constructor above has
            // already received that value.
            if (selectedItem != null)
            {
                // Clearing runs before the saved-data check, so with clearSavedData true nothing
                // earlier saved is restored unless clearAllData leaves savedSpreadsheetData in
                // place.
                if (clearSavedData)
                {
                    selectedItem.clearAllData();
                }

                if (selectedItem.savedSpreadsheetData != null)
                {
                    svm.SetSavedDocumentData(selectedItem.savedSpreadsheetData);
                }
            }

            // The joint IDs chosen by the caller go to svm after the saved document is restored.
            svm.selectedJointIDs = selectedJointIDs_;
            // The handler is attached last. Any PropertyChanged raised by svm earlier, during
            // construction or SetSavedDocumentData, is not handled here.
            svm.PropertyChanged += Svm_PropertyChanged;
        }
        /// <summary>
        /// Reacts only to the "workbook" property name. Any other svm change is ignored.
        /// </summary>
        private void Svm_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if(e.PropertyName == "workbook")
            {
                // SpreadsheetDeSerialize returns whether the sheet was populated from
                // selectedItem. Column visibility is refreshed either way, and the row and name
                // syncs below run only on success.
                bool resultPopulate = svm.SpreadsheetDeSerialize(selectedItem);
                svm.UpdateColumnVisibility(selectedItem, selectedItem.shearModelOption, jointStrengthType);

                if (resultPopulate)
                {
                    svm.SyncIndividualMeasuredJointRows(selectedItem);
                    svm.SyncJointPropertyNames(selectedItem);
                }
            }
        }

        // MV

        public MeasuredJointsSpreadsheetViewModel svm { get; set; }

        // VM


        public ObservableCollection<MeasuredJointData> MeasuredJointList { get; set; }

        /// <summary>
        /// Assigning a new item writes the field first, so UpdateColumnVisibility reads the new
        /// item's shearModelOption and, through jointStrengthType, its strength type.
        /// </summary>
        public MeasuredJointData selectedItem
        {
            get
            {
                return _selectedItem;
            }
            set
            {
                _selectedItem = value;
                // The null guard is needed because the update dereferences the new item. svm?.
                // covers the call from the constructor, where svm does not exist yet.
                if (value != null)
                    svm?.UpdateColumnVisibility(selectedItem, selectedItem.shearModelOption, jointStrengthType);
                NotifyPropertyChanged(nameof(selectedItem));
            }
        }

        /// <summary>
        /// Exposes the selected item's Colour through its PropertyData view. Reading or writing it
        /// needs a non-null selectedItem.
        /// </summary>
        public System.Windows.Media.Color measuredJointDefaultColor
        {
            get { return ((PropertyData)selectedItem).Colour; }
            set { ((PropertyData)selectedItem).Colour = value; NotifyPropertyChanged(nameof(measuredJointDefaultColor)); }
        }

        /// <summary>
        /// The value lives on selectedItem. The setter stores it before refreshing columns because
        /// the refresh reads jointStrengthType back from the item.
        /// </summary>
        public JointStrengthType jointStrengthType
        {
            get { return selectedItem.jointStrengthType; }
            set
            {
                selectedItem.jointStrengthType = value;
                NotifyPropertyChanged(nameof(jointStrengthType));
                svm.UpdateColumnVisibility(selectedItem, selectedItem.shearModelOption, jointStrengthType);
            }
        }
                
        /// <summary>
        /// useShearModel and useJointProperties are two views of the single shearModelOption field.
        /// Setting either to true selects its option and refreshes columns. Setting false only
        /// raises the notification and leaves the option unchanged.
        /// </summary>
        public bool useShearModel
        {
            get { return selectedItem.shearModelOption == MeasuredJointData.ShearModelOption.USE_SHEAR_MODEL; }
            set
            {
                if (value)
                {
                    selectedItem.shearModelOption = MeasuredJointData.ShearModelOption.USE_SHEAR_MODEL;
                    svm.UpdateColumnVisibility(selectedItem, selectedItem.shearModelOption, jointStrengthType);
                }
                NotifyPropertyChanged(nameof(useShearModel));
            }
        }

        /// <summary>
        /// Counterpart of useShearModel: true only when shearModelOption is USE_JOINT_PROPERTIES.
        /// </summary>
        public bool useJointProperties
        {
            get { return selectedItem.shearModelOption == MeasuredJointData.ShearModelOption.USE_JOINT_PROPERTIES; }
            set
            {
                if (value)
                {
                    selectedItem.shearModelOption = MeasuredJointData.ShearModelOption.USE_JOINT_PROPERTIES;
                    svm.UpdateColumnVisibility(selectedItem, selectedItem.shearModelOption, jointStrengthType);
                }
                NotifyPropertyChanged(nameof(useJointProperties));
            }
        }

        /// <summary>
        /// Event handler for applying spreadsheet changes.
        /// </summary>
        public override void OnOkay(object parameter)
        {
            // Perform Validation

            List<MeasuredJointData.IndividualMeasuredJoint> individualMeasuredJoints;
            // Filled by SpreadsheetToData along with isValid; shown to the user only when
            // validation fails.
            string message;
            // Converts the sheet into IndividualMeasuredJoint objects using the current
            // shear-model and strength settings. The joints come back in individualMeasuredJoints,
            // and the error text comes back in message.
            bool isValid = svm.SpreadsheetToData(out individualMeasuredJoints, useJointProperties, jointStrengthType, useShearModel, out message, false);

            // On failure the message box is shown and the method returns before base.OnOkay, so
            // the dialog stays open for correction.
            if (!isValid)
            {
                MessageBox.Show(message);
                return;
            }

            // An empty result leaves the existing joints and saved IDs untouched, but the dialog
            // still closes.
            if (individualMeasuredJoints.Count > 0)
            {
                // The lists are cleared and refilled in place rather than replaced, so any other
                // holder of these list objects sees the new contents.
                svm.measuredJointData.individualMeasuredJoints.Clear();
                svm.measuredJointData.individualMeasuredJoints.AddRange(individualMeasuredJoints);

                // Saved IDs are rebuilt in the same order as the joints. For example, three
                // imported joints with IDs 4, 7, 9 leave savedMeasuredJointIDs as 4, 7, 9.
                svm.measuredJointData.savedMeasuredJointIDs.Clear();
                svm.measuredJointData.savedMeasuredJointIDs.AddRange(individualMeasuredJoints.Select(x => x.ID));
            }

            //closing this window
            base.OnOkay(parameter);
        }


        /// <summary>
        /// Import command for MeasuredJointsWindowVM.
        /// </summary>
        public ICommand ImportCommand
        {
            // The RelayCommand is created on first access and the same instance is returned
            // afterwards.
            get
            {
                if (_ImportCommand == null)
                {
                    _ImportCommand = new RelayCommand(p =>
                    {
                        this.OnImport();
                    }
                        );
                }
                return _ImportCommand;
            }
        }

        /// <summary>
        /// Lazily created backing field for ImportCommand.
        /// </summary>
        private RelayCommand _ImportCommand;

        /// <summary>
        /// OnImport logic.
        /// </summary>
        private void OnImport()
        {
            // Single-file picker limited to .txt and .csv. Cancelling returns without changing the
            // sheet.
            OpenFileDialog dlg = new OpenFileDialog();
            dlg.FileName = ""; // Default file name
            dlg.DefaultExt = ".txt"; // Default file extension
            dlg.Filter = "Text files (*.txt, *.csv)|*.txt;*.csv;"; // Filter files by extension
            dlg.Multiselect = false; // not multiselect

            // Show open file dialog box
            var result = dlg.ShowDialog().GetValueOrDefault();

            // Process open file dialog box results
            if (result == false)
                return;

            // Get selected file name
            string filename = dlg.FileName;

            // Load data
            LoadDataFromFile(filename);
        }

        /// <summary>
        /// Maps the columns of a delimited text file onto the spreadsheet columns through a
        /// column-importer dialog, reads every row, and writes them into the sheet.
        /// </summary>
        private void LoadDataFromFile(string filename)
        {
            // Identify Col Header
            var headerNames = svm.GetColumnHeaders();
            // A zero-column result is treated as a warning rather than an error; the user may
            // choose to continue.
            var allCols = CSVFileReader.GetAllColumns(filename, 1);
            if (allCols.Count == 0)
            {
                var result = System.Windows.MessageBox.Show(
                    $"{filename} either has invalid data or is open in another process, and this may affect the CSV import. It is recommended that you close the other process, if applicable. Continue importing?", "Warning", MessageBoxButton.YesNo, MessageBoxImage.Exclamation);
                
                if(result != MessageBoxResult.Yes)
                    return;
            }
            // Import titles start with the spreadsheet's own headers so that file columns can be
            // assigned to them.
            var titles = headerNames.ToList();

            // Number of spreadsheet headers. File columns beyond this count get generated names.
            var count = headerNames.Count();

            // Adds a spreadsheet-style name for each file column past the header count. With 10
            // headers and 12 file columns, indices 10 and 11 are named, giving 12 titles. If the
            // file has fewer columns than headers, nothing is added.
            for (int i = count; i < allCols.Count; i++)
            {
                titles.Add(RFCSpreadsheetHelper.getColumnNameFromIndex(i));
            }

            // The importer offers every title so the user can pick which file column feeds each
            // one.
            var window = new CSVImporterConstructor(filename, 1, titles.ToArray());
            
            // The default rules are replaced by one rule requiring at least one assigned column.
            window.ValidationRules.Clear();
            window.ValidationRules.Add(CSVImporterConstructor.AtLeastOneColumnValidationRule);

            // Modal dialog. A cancelled result stops the import before the file is read.
            RFCApp.CurrentRFCApp.DialogLauncher.ShowDialog(window, true, false, null);
            if (!window.DialogResult)
                return;

            // Get csv contents from file
            ReadCSVDataAsStringArray CSVc = new ReadCSVDataAsStringArray(filename, 0, 100, int.MaxValue); //last row not specified. read all values.
            // Delimiters and the number of skipped rows come from the choices the user made in the
            // importer.
            CSVc.SetDelimiters(window.Delimiters);
            CSVc.NumberOfLinesToSkip = window.RowsToSkip;

            // One file column index per title, in title order, so each row array returned below is
            // laid out in the same order as titles.
            var columnIndexes = titles.Select(title => window.GetColumnIndex(title)).ToList();

            // Applies the mapping so that row values are read in title order.
            CSVc.AssignColumnByOrder(columnIndexes.ToArray());
            // Receives one string array per file row from GetDataFromFile.
            List<string[]> allRows = new List<string[]>(); ;
            CSVc.GetDataFromFile(allRows);

           // Titles and rows go to svm together so it can match each value to its column.
           svm.DataToSpreadsheet(titles.ToArray(), allRows);
        }

        /// <summary>
        /// Import command Dips for MeasuredJointsWindowVM.
        /// </summary>
        public ICommand ImportDipsCommand
        {
            // Created on first access and reused afterwards, like ImportCommand.
            get
            {
                if (_ImportDipsCommand == null)
                {
                    _ImportDipsCommand = new RelayCommand(p =>
                    {
                        this.OnImportDips();
                    });
                }
                return _ImportDipsCommand;
            }
        }

        /// <summary>
        /// Lazily created backing field for ImportDipsCommand.
        /// </summary>
        private RelayCommand _ImportDipsCommand;

        /// <summary>
        /// Backing field filled on first read of Import3gsmCommand.
        /// </summary>
        private RelayCommand _Import3gsmCommand;

        /// <summary>
        /// Picks a Dips file, asks for import options in a second dialog, and then loads the file.
        /// Cancelling either dialog ends the import with no change.
        /// </summary>
        private void OnImportDips()
        {
            //Create OpenFileDialog
            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();

            // Set filter for file extension and default file extension
            dlg.FileName = "";
            // The filter lists .dipsresults first, then the older Dips formats, then all files.
            // LoadDataFromDips chooses the reader by extension.
            dlg.DefaultExt = ".dips8";
            dlg.Filter = "Dips9 results files (*.dipsresults)|*.dipsresults|Dips files (*.dip, *.dips6, *.dips7, *.dips8)|*.dip;*.dips6;*.dips7;*.dips8|All Files (*.*)|*.*";
            dlg.Multiselect = false; // not multiselect

            // Display OpenFileDialog by calling ShowDialog method
            bool? result = dlg.ShowDialog();

            // Get the selected file name
            if (result != true)
                return;

            // Open document
            string filename = dlg.FileName;

            // Popup the import form to get other options

            ImportFromDipsMeasuredJointsModel fsm = new ImportFromDipsMeasuredJointsModel();
            // The options dialog edits fsm directly, so after OK fsm carries the plane option,
            // weighting and overwrite choice passed to LoadDataFromDips.
            var vm = new ImportFromDipsMeasuredJointsVM(fsm);
            RFCApp.CurrentRFCApp.DialogLauncher.ShowDialog(vm, true, false, System.Windows.Application.Current.MainWindow);

            // A cancelled options dialog stops before the file is read.
            if (!vm.DialogResult)
                return;

            // import the data
            LoadDataFromDips(filename, fsm);
        }

        #region Old Dips Helpers

        /// <summary>
        /// Copies vals[i] into joint i for one property. Indices beyond the joint list and values
        /// equal to double.MaxValue or double.MinValue are skipped, leaving that property unset.
        /// With three joints and vals [1.0, MaxValue, 2.0, 5.0], joints 0 and 2 are set and index 3
        /// is ignored.
        /// </summary>
        private static void DipsHelper_SetProperty(List<MeasuredJointData.IndividualMeasuredJoint> measuredJoints, MeasuredJointData.IndividualMeasuredJoint.eMeasuredJointProp dataType, List<double> vals)
        {
            for (int i = 0; i < vals.Count; i++)
            {
                if (measuredJoints.Count > i && vals[i] != double.MaxValue && vals[i] != double.MinValue)
                {
                    measuredJoints[i].SetDataProp(dataType, vals[i]);
                }
            }
        }

        /// <summary>
        /// Returns null rather than an empty list when there are no planes; LoadDataFromDips
        /// reports that as no valid data.
        /// </summary>
        private static void DipsHelper_LoadUserPlanes(DipsDataHelper dipsHelper, out List<MeasuredJointData.IndividualMeasuredJoint> newMeasuredJoints)
        {
            var planes = dipsHelper.GetPlanes();
            if (planes == null || planes.Count == 0)
            {
                newMeasuredJoints = null;
                return;
            }

            newMeasuredJoints = new List<MeasuredJointData.IndividualMeasuredJoint>(planes.Count);

            foreach (var plane in planes)
            {
                var measuredJoint = new MeasuredJointData.IndividualMeasuredJoint();

                // Filled by ConvertToDipDipDirection from the plane's trend and plunge.
                double dip;
                double dipDir;
                // loaded as a pole assuming convert to RightHand
                DipsUtility.ConvertToDipDipDirection(eDipsConvention.POLE_RIGHT, plane.m_trend, plane.m_plunge, out dip, out dipDir);

                // Each plane becomes one joint holding only dip and dip direction. Location and
                // radius stay unset.
                measuredJoint.SetDataProp(MeasuredJointData.IndividualMeasuredJoint.eMeasuredJointProp.DIP, dip);
                measuredJoint.SetDataProp(MeasuredJointData.IndividualMeasuredJoint.eMeasuredJointProp.DIP_DIRECTION, dipDir);
                newMeasuredJoints.Add(measuredJoint);
            }
        }

        /// <summary>
        /// Builds one joint per set from the set's mean trend and plunge. The unweighted mean is
        /// used when isUnweighted is true, and the weighted mean otherwise.
        /// </summary>
        private static void DipsHelper_LoadMeanSetPlanes(DipsDataHelper dipsHelper, bool isUnweighted, out List<MeasuredJointData.IndividualMeasuredJoint> newMeasuredJoints)
        {
            // With no sets the output is null, which the caller reports as no valid data.
            var sets = dipsHelper.GetSets();
            if (sets == null || sets.Count == 0)
            {
                newMeasuredJoints = null;
                return;
            }

            newMeasuredJoints = new List<MeasuredJointData.IndividualMeasuredJoint>(sets.Count);
            foreach (var set in sets)
            {
                var measuredJoint = new MeasuredJointData.IndividualMeasuredJoint();
                double dip;
                double dipDir;
                // loaded as a pole assuming convert to RightHand
                DipsUtility.ConvertToDipDipDirection(eDipsConvention.POLE_RIGHT, isUnweighted ? set.m_set_u.m_trend : set.m_set_w.m_trend, isUnweighted ? set.m_set_u.m_plunge : set.m_set_w.m_plunge, out dip, out dipDir);

                // As with user planes, only orientation is stored; mean set planes carry no
                // location.
                measuredJoint.SetDataProp(MeasuredJointData.IndividualMeasuredJoint.eMeasuredJointProp.DIP, dip);
                measuredJoint.SetDataProp(MeasuredJointData.IndividualMeasuredJoint.eMeasuredJointProp.DIP_DIRECTION, dipDir);
                newMeasuredJoints.Add(measuredJoint);
            }
        }

        /// <summary>
        /// Loads grid rows as joints and returns true when X, Y and Z locations could not all be
        /// read. If dip and dip direction cannot be read, it shows a message and returns false with
        /// a null list, and the caller then also reports no valid data.
        /// </summary>
        private static bool DipsHelper_LoadGridData(DipsDataHelper dipsHelper, out List<MeasuredJointData.IndividualMeasuredJoint> newMeasuredJoints)
        {
            bool isGridPlanesImport = false;
            newMeasuredJoints = null;
            List<double> xs;
            List<double> ys;
            List<double> zs;
            List<double> ps;
            // On success xs holds dips and ys holds dip directions. The same variables are reused
            // below for X and Y locations.
            if (dipsHelper.GetGridDataDipDipDirection(out xs, out ys))
            {
                // One joint per dip value; ys is indexed with the same i, so both lists are
                // expected to be at least as long as xs.
                newMeasuredJoints = new List<MeasuredJointData.IndividualMeasuredJoint>(xs.Count);

                for (int i = 0; i < xs.Count; i++)
                {
                    var measuredJoint = new MeasuredJointData.IndividualMeasuredJoint();

                    measuredJoint.Dip = xs[i];
                    measuredJoint.DipDirection = ys[i];

                    newMeasuredJoints.Add(measuredJoint);
                }
            }
            else
            {
                System.Windows.MessageBox.Show("Can't process Dips file");
                return isGridPlanesImport;
            }

            // Evaluation short-circuits, so locations are written only when all three columns are
            // read. If any one fails, no location is set and the flag is raised.
            if (dipsHelper.GetGridDataXColumn(out xs) && dipsHelper.GetGridDataYColumn(out ys) && dipsHelper.GetGridDataZColumn(out zs))
            {
                DipsHelper_SetProperty(newMeasuredJoints, MeasuredJointData.IndividualMeasuredJoint.eMeasuredJointProp.LOCATION_X, xs);
                DipsHelper_SetProperty(newMeasuredJoints, MeasuredJointData.IndividualMeasuredJoint.eMeasuredJointProp.LOCATION_Y, ys);
                DipsHelper_SetProperty(newMeasuredJoints, MeasuredJointData.IndividualMeasuredJoint.eMeasuredJointProp.LOCATION_Z, zs);
            }
            else
            {
                isGridPlanesImport = true;
            }

            // Persistence fills RADIUS independently of whether locations were found.
            if (dipsHelper.GetGridDataPersistenceColumn(out ps))
            {
                DipsHelper_SetProperty(newMeasuredJoints, MeasuredJointData.IndividualMeasuredJoint.eMeasuredJointProp.RADIUS, ps);
            }
            return isGridPlanesImport;
        }

        /// <summary>
        /// Attaches each extra file column to the joints as userData under integer keys 1, 2, 3 and
        /// so on, assigned in the order the dictionary enumerates its keys. Joint i receives
        /// col[i]. A column shorter than the joint list leaves later joints without that key, and a
        /// null joint list skips everything.
        /// </summary>
        private void DipsHelper_ExtraColumns(DipsDataHelper dipsHelper, List<MeasuredJointData.IndividualMeasuredJoint> newMeasuredJoints)
        {
            Dictionary<string, List<string>> extraColumns;
            if (newMeasuredJoints != null && dipsHelper.GetExtraColumns(out extraColumns))
            {
                // The key counter advances once per column, not per value, so all values from one
                // column share a key.
                int nextProp = 1;
                foreach (var key in extraColumns.Keys)
                {
                    var col = extraColumns[key];
                    for (int i = 0; i < newMeasuredJoints.Count; i++)
                    {
                        if (col.Count > i)
                        {
                            // this is a special dictionary addition, should only be done with userData, and this user data needs to be added to the data directly
                            newMeasuredJoints[i].userData.Add(nextProp, col[i]);
                        }
                    }
                    nextProp++;
                }
            }
        }

        #endregion

        #region New Dips helpers

        /// <summary>
        /// Same shape as DipsHelper_LoadUserPlanes, but the results format already supplies dip and
        /// dip direction, so no pole conversion is done.
        /// </summary>
        private static void Dips9Helper_LoadUserPlanes(Dips9ResultsHelper dipsHelper, out List<MeasuredJointData.IndividualMeasuredJoint> newMeasuredJoints)
        {
            var planes = dipsHelper.GetPlanes();
            if (planes == null || planes.Count == 0)
            {
                newMeasuredJoints = null;
                return;
            }

            newMeasuredJoints = new List<MeasuredJointData.IndividualMeasuredJoint>(planes.Count);

            foreach (var plane in planes)
            {
                var measuredJoint = new MeasuredJointData.IndividualMeasuredJoint();

                measuredJoint.SetDataProp(MeasuredJointData.IndividualMeasuredJoint.eMeasuredJointProp.DIP, plane.Dip);
                measuredJoint.SetDataProp(MeasuredJointData.IndividualMeasuredJoint.eMeasuredJointProp.DIP_DIRECTION, plane.DipDirection);
                newMeasuredJoints.Add(measuredJoint);
            }
        }

        /// <summary>
        /// A set whose chosen mean plane is null still adds a joint with no orientation. The output
        /// therefore always has one joint per set.
        /// </summary>
        private static void Dips9Helper_LoadMeanSetPlanes(Dips9ResultsHelper dipsHelper, bool isUnweighted, out List<MeasuredJointData.IndividualMeasuredJoint> newMeasuredJoints)
        {
            var sets = dipsHelper.GetSets();
            if (sets == null || sets.Count == 0)
            {
                newMeasuredJoints = null;
                return;
            }

            newMeasuredJoints = new List<MeasuredJointData.IndividualMeasuredJoint>(sets.Count);
            foreach (var set in sets)
            {
                var measuredJoint = new MeasuredJointData.IndividualMeasuredJoint();

                // isUnweighted is passed as !isWeighted by the caller, so the weighted mean is
                // used when the user chose weighting.
                var plane = isUnweighted ? set.MeanPlaneUnweighted : set.MeanPlaneWeighted;
                if (plane != null)
                {
                    measuredJoint.SetDataProp(MeasuredJointData.IndividualMeasuredJoint.eMeasuredJointProp.DIP, plane.Dip);
                    measuredJoint.SetDataProp(MeasuredJointData.IndividualMeasuredJoint.eMeasuredJointProp.DIP_DIRECTION, plane.DipDirection);
                }

                newMeasuredJoints.Add(measuredJoint);
            }
        }

        /// <summary>
        /// Same logic as DipsHelper_LoadGridData, reading from the results-file helper. True means
        /// some or all X, Y, Z locations are missing, and a null list means dip data could not be
        /// read.
        /// </summary>
        private static bool Dips9Helper_LoadGridData(Dips9ResultsHelper dipsHelper, out List<MeasuredJointData.IndividualMeasuredJoint> newMeasuredJoints)
        {
            bool isGridPlanesImport = false;
            newMeasuredJoints = null;
            List<double> xs;
            List<double> ys;
            List<double> zs;
            List<double> ps;
            if (dipsHelper.GetGridDataDipDipDirection(out xs, out ys))
            {
                newMeasuredJoints = new List<MeasuredJointData.IndividualMeasuredJoint>(xs.Count);

                for (int i = 0; i < xs.Count; i++)
                {
                    var measuredJoint = new MeasuredJointData.IndividualMeasuredJoint();

                    measuredJoint.Dip = xs[i];
                    measuredJoint.DipDirection = ys[i];

                    newMeasuredJoints.Add(measuredJoint);
                }
            }
            else
            {
                System.Windows.MessageBox.Show("Can't process Dips file");
                return isGridPlanesImport;
            }

            // Location writes reuse DipsHelper_SetProperty, so the MaxValue and MinValue skips
            // apply here too.
            if (dipsHelper.GetGridDataXColumn(out xs) && dipsHelper.GetGridDataYColumn(out ys) && dipsHelper.GetGridDataZColumn(out zs))
            {
                DipsHelper_SetProperty(newMeasuredJoints, MeasuredJointData.IndividualMeasuredJoint.eMeasuredJointProp.LOCATION_X, xs);
                DipsHelper_SetProperty(newMeasuredJoints, MeasuredJointData.IndividualMeasuredJoint.eMeasuredJointProp.LOCATION_Y, ys);
                DipsHelper_SetProperty(newMeasuredJoints, MeasuredJointData.IndividualMeasuredJoint.eMeasuredJointProp.LOCATION_Z, zs);
            }
            else
            {
                isGridPlanesImport = true;
            }

            if (dipsHelper.GetGridDataPersistenceColumn(out ps))
            {
                DipsHelper_SetProperty(newMeasuredJoints, MeasuredJointData.IndividualMeasuredJoint.eMeasuredJointProp.RADIUS, ps);
            }

            return isGridPlanesImport;
        }

        /// <summary>
        /// Same key numbering as DipsHelper_ExtraColumns: each extra column maps to an integer
        /// userData key starting at 1.
        /// </summary>
        private void Dips9Helper_ExtraColumns(Dips9ResultsHelper dipsHelper, List<MeasuredJointData.IndividualMeasuredJoint> newMeasuredJoints)
        {
            Dictionary<string, List<string>> extraColumns;
            if (newMeasuredJoints != null && dipsHelper.GetExtraColumns(out extraColumns))
            {
                int nextProp = 1;
                foreach (var key in extraColumns.Keys)
                {
                    var col = extraColumns[key];
                    for (int i = 0; i < newMeasuredJoints.Count; i++)
                    {
                        if (col.Count > i)
                        {
                            // this is a special dictionary addition, should only be done with userData, and this user data needs to be added to the data directly
                            newMeasuredJoints[i].userData.Add(nextProp, col[i]);
                        }
                    }
                    nextProp++;
                }
            }
        }

        #endregion

        /// <summary>
        /// Chooses the reader by extension, compared case-insensitively: .dipsresults goes through
        /// the data-sharing loader and Dips9ResultsHelper, and any other extension goes through
        /// DipsFile.LoadFile and DipsDataHelper. Both paths run the selected plane loader, attach
        /// extra columns, write to the sheet, and then report on the result.
        /// </summary>
        private void LoadDataFromDips(string filename, ImportFromDipsMeasuredJointsModel options)
        {

            if (System.IO.Path.GetExtension(filename).ToLower() == ".dipsresults")
            {
                try
                {
                    // register Dips's serialization types
                    DataSharingModule.Register<DipsResults>().Register();

                    // A null result leads to the "Could not read" message. Exceptions from loading
                    // or processing are caught below.
                    var dipsResults = (DipsResults)DataSharingModule.LoadObject(filename, typeof(DipsResults));
                    if (dipsResults != null)
                    {
                        var dataHelper = new Dips9ResultsHelper(dipsResults, this._units);

                        List<MeasuredJointData.IndividualMeasuredJoint> newMeasuredJoints = null;
                        // Starts true, so the user-plane and mean-set options, which carry no
                        // locations, always end with the location note when joints were imported.
                        // Only the grid option can clear it.
                        bool isGridPlanesImport = true;
                        switch (options.importPlaneOption)
                        {
                            case ImportFromDipsMeasuredJointsModel.ImportPlaneOption.GRID_DATA_PLANES:
                                isGridPlanesImport = Dips9Helper_LoadGridData(dataHelper, out newMeasuredJoints);
                                break;

                            case ImportFromDipsMeasuredJointsModel.ImportPlaneOption.USER_PLANES:
                                Dips9Helper_LoadUserPlanes(dataHelper, out newMeasuredJoints);
                                break;

                            case ImportFromDipsMeasuredJointsModel.ImportPlaneOption.MEAN_SET_PLANES:
                                Dips9Helper_LoadMeanSetPlanes(dataHelper, !options.isWeighted, out newMeasuredJoints);
                                break;
                        }
                    
                        // Extra columns are attached before the sheet is written so their userData
                        // travels with the joints.
                        Dips9Helper_ExtraColumns(dataHelper, newMeasuredJoints);

                        // Called before the null check, so the sheet update runs even when no
                        // joints were produced; the error message follows it.
                        svm.DataToSpreadsheet(newMeasuredJoints, options.isOverwriteExisting);


                        if (newMeasuredJoints == null)
                        {
                            System.Windows.MessageBox.Show(
                                string.Format("No valid dips data for this option ({0})",
                                    EnumViewConverter.GetEnumDescription(options.importPlaneOption)),
                                "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                        }
                        else
                        {
                            if (newMeasuredJoints != null && isGridPlanesImport)
                                System.Windows.MessageBox.Show(
                                    "Imported Dips data does not contain X, Y, Z location information for some or all measured joints. Consider using Synthetic Joints.",
                                    "Note", MessageBoxButton.OK, MessageBoxImage.Warning);
                        }
                    }
                    else
                    {
                        System.Windows.MessageBox.Show("Could not read dips results file");
                    }
                }
                catch (Exception ex)
                {
                    // Any exception in the results-file branch ends up here as an error box. The
                    // older-format branch below has no such handler.
                    System.Windows.MessageBox.Show("Error loading dips results file: " + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
            else
            {
                DipsData dipsData;
                // LoadFile returns false when the file cannot be read, which leads to the "Could
                // not read dips data file" message.
                if (DipsFileReader.DipsFile.LoadFile(filename, out dipsData))
                {
                    var dataHelper = new DipsDataHelper(dipsData);

                    List<MeasuredJointData.IndividualMeasuredJoint> newMeasuredJoints = null;
                    // Same starting value and meaning as in the results-file branch.
                    bool isGridPlanesImport = true;

                    switch (options.importPlaneOption)
                    {
                        case ImportFromDipsMeasuredJointsModel.ImportPlaneOption.GRID_DATA_PLANES:
                            isGridPlanesImport = DipsHelper_LoadGridData(dataHelper, out newMeasuredJoints);
                            break;

                        case ImportFromDipsMeasuredJointsModel.ImportPlaneOption.USER_PLANES:
                            DipsHelper_LoadUserPlanes(dataHelper, out newMeasuredJoints);
                            break;

                        case ImportFromDipsMeasuredJointsModel.ImportPlaneOption.MEAN_SET_PLANES:
                            DipsHelper_LoadMeanSetPlanes(dataHelper, !options.isWeighted, out newMeasuredJoints);
                            break;
                    }
                    // Runs with a null list too; the helper skips all work in that case.
                    DipsHelper_ExtraColumns(dataHelper, newMeasuredJoints);

                    svm.DataToSpreadsheet(newMeasuredJoints, options.isOverwriteExisting);

                    // Reports the chosen option by its enum description when the loader produced
                    // nothing.
                    if (newMeasuredJoints == null)
                    {
                        System.Windows.MessageBox.Show(
                            String.Format("No valid dips data for this option ({0})",
                                EnumViewConverter.GetEnumDescription(options.importPlaneOption)),
                            "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                        return;
                    }

                    // The location note is shown only after a non-null import. The list was tested
                    // for null just above.
                    if (newMeasuredJoints != null && isGridPlanesImport)
                    {
                        System.Windows.MessageBox.Show(
                            "Imported Dips data does not contain X, Y, Z location information for some or all measured joints. Consider using Synthetic Joints.",
                            "Note", MessageBoxButton.OK, MessageBoxImage.Warning);
                        return;
                    }
                }
                else
                {
                    // Shown when LoadFile reports failure; nothing is written to the sheet.
                    System.Windows.MessageBox.Show("Could not read dips data file");
                }
            }
        }


        #region From Model View Specification Window

        /// <summary>
        /// Import 3gsm command.
        /// </summary>
        public ICommand Import3gsmCommand => _Import3gsmCommand ?? ( _Import3gsmCommand = new RelayCommand( o => OnImport3gsm() ) );

        #endregion
    }
}
