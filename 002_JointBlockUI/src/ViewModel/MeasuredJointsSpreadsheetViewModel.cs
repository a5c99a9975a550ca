/*
 * Backs a DevExpress spreadsheet where each row of the first worksheet is one measured joint and
 * each column one joint property. UpdateColumnVisibility builds the column layout from the shear
 * model option and strength type. It fills Captions and four lookup dictionaries that map
 * properties to column letters and indices and back. DataToSpreadsheet writes joints through those
 * maps, and SpreadsheetToData reads rows back into new joint objects; cells past the defined
 * columns travel as per-joint user data keyed by offset. The layout must be built before these
 * methods run, because they index the dictionaries. The workbook can also round-trip through
 * OpenXml bytes, and a cell context menu writes a joint property name into selected rows or the
 * used range.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using RFC;
using RFC.UserInterface;
using System.Linq;
using System.Windows;
using DevExpress.Spreadsheet;
using JointBlock_Model;
using DevExpress.Xpf.Spreadsheet;

namespace JointBlock_UI.ViewModel
{
    /// <summary>
    /// Every worksheet access in this class goes through Worksheets[0], so a second sheet in the
    /// workbook is never read or written.
    /// </summary>
    public class MeasuredJointsSpreadsheetViewModel : RFC.GenericViewModel.ViewModelBase, RFC.ISpreadsheetVM
    {
        /// <summary>
        /// Measured joint data given at construction: used to map IDs to rows on load, to decide
        /// whether the cell menu is offered, and as the source of existing joints when rows are
        /// read back.
        /// </summary>
        JointBlock_Model.MeasuredJointData _mjd;
        /// <summary>
        /// Supplies the unit labels embedded in the header captions built by
        /// UpdateColumnVisibility.
        /// </summary>
        RFC.Units _units;
        IWorkbook _workbook;

        public MeasuredJointsSpreadsheetViewModel(RFC.Units units, IList<RFC.PropertyData> jointProps_, JointBlock_Model.MeasuredJointData mjd)
        {
            // The popup menu is built here, once, from the property list as it stands now;
            // replacing jointProps later does not rebuild the menu items.
            _units = units;
            _mjd = mjd;
            // Stays empty until UpdateColumnVisibility adds one caption per column.
            this.Captions = new RFC.DelayedObservableCollection<RFC.CustomHeaderCaption>();
            // Must be assigned before initPopupMenuItems, because the menu helper loops over this
            // property, not over the argument passed in.
            this.jointProps = jointProps_;
            initPopupMenuItems(jointProps_);
        }

        public MeasuredJointData measuredJointData => _mjd;

        public DelayedObservableCollection<CustomHeaderCaption> Captions { get; set; }

        public IList<PropertyData> jointProps { get; set; }

        public int numeMeasuredJointProp { get; set; }
         
        

        /// <summary>
        /// Scales a base height of 50 by the main window's device-to-DIU transform, dividing by the
        /// smaller of the X and Y factors. At 200% scaling both factors are 0.5, so the result is
        /// 50 / 0.5 = 100; with no main window or composition target it stays 50.
        /// </summary>
        public int columnHeaderHeight
        {
            get
            {

                // ValueTuple is a mutable struct, so its Item1 and Item2 fields can be reassigned
                // below.
                var dpiScale = ValueTuple.Create(1.0, 1.0);
                int headerHeight = 50;

                PresentationSource presentationSource = null;
                if (System.Windows.Application.Current?.MainWindow != null)
                {
                    presentationSource = PresentationSource.FromVisual(System.Windows.Application.Current.MainWindow);
                }

                if (presentationSource?.CompositionTarget != null)
                {
                    dpiScale.Item1 = presentationSource.CompositionTarget.TransformFromDevice.M11; // DpiScaleX
                    dpiScale.Item2 = presentationSource.CompositionTarget.TransformFromDevice.M22; // DpiScaleY

                    var dpiScaleFactor = Math.Min(dpiScale.Item1, dpiScale.Item2);
                    // A zero factor would divide by zero, so the base height is kept in that case.
                    if (dpiScaleFactor != 0.0)
                    {
                        headerHeight = (int)(headerHeight / dpiScaleFactor);
                    }
                }

                return headerHeight;
            }
        }

        public IWorkbook workbook 
        { 
            get => _workbook;
            set
            {
                _workbook = value;
                            NotifyPropertyChanged("workbook");
            }
        }

        /// <summary>
        /// When set, assignProperty uses this area's row count for the sheet as the row limit that
        /// marks a whole-column selection.
        /// </summary>
        public WorksheetDisplayArea worksheetDisplayArea { get; set; }

        /// <summary>
        /// IDs of joints whose rows OnSpreadsheetLoaded selects.
        /// </summary>
        public IList<string> selectedJointIDs { get; set; }
        
        /// <summary>
        /// Maps each selected ID to its joint index through mjdIDToIndex and selects the whole
        /// worksheet row for it. IDs not in the map are skipped; if none match, the existing
        /// selection is left as it is.
        /// </summary>
        public void OnSpreadsheetLoaded()
        {
            if (selectedJointIDs?.Count > 0)
            {
                List<CellRange> cellRangesToSelect = new List<CellRange>();

                var idxMap = _mjd.mjdIDToIndex;
                foreach (var id in selectedJointIDs)
                {
                    // Joint not found
                    int index;
                    if (!idxMap.TryGetValue(id, out index))
                    {
                        continue;
                    }

                    // Row references are 1-based, so joint index 3 becomes the whole-row reference
                    // "4:4".
                    CellRange range = workbook.Worksheets[0].Range[string.Format("{0}:{0}", index + 1)];
                    cellRangesToSelect.Add(range);
                }

                if (cellRangesToSelect.Count > 0)
                {
                    workbook.Worksheets[0].SetSelectedRanges(cellRangesToSelect);
                }
            }
            
        }

        #region Popup Menu

        /// <summary>
        /// Built once in the constructor and returned by reference from GetCustomPopupMenuItems, so
        /// callers share this one list.
        /// </summary>
        List<MenuItemModel> cellMenuItems = new List<MenuItemModel>();

        /// <summary>
        /// Adds one leaf item per joint property, capped at MAX_NUM_JOINT_PROPERTIES_SHOWN; with 14
        /// properties only the first 10 appear. prop is declared inside the loop, so each command's
        /// lambda captures its own property rather than the last one.
        /// </summary>
        private void createAssignJointProperties_Helper(NonLeafMenuItemModel subItem, bool allPopulated)
        {
            for (int p = 0; p < jointProps.Count && p < MAX_NUM_JOINT_PROPERTIES_SHOWN; p++)
            {
                var prop = jointProps[p];
                LeafMenuItemModel mi = new LeafMenuItemModel();

                mi.Header = string.Format("{0}", prop.Name);
                mi.ButtonUICommand = new UICommandModel();
                mi.ButtonUICommand.Command = new RelayCommand(param =>
                {
                    assignProperty(prop, allPopulated);
                });

                subItem.Children.Add(mi);
            }
        }
        /// <summary>
        /// The menu starts with a separator, then two submenus over the same property list: the
        /// first assigns to the selection (false), the second to the used range (true).
        /// </summary>
        private void initPopupMenuItems(IList<PropertyData> jointProps)
        {
            cellMenuItems.Clear();

            cellMenuItems.Add(new MenuSeparatorModel());

            var assignJointPropertiesMainMenu = new NonLeafMenuItemModel();
            assignJointPropertiesMainMenu.Header = "Assign Joint Property To Selected";
            createAssignJointProperties_Helper(assignJointPropertiesMainMenu, false);
            cellMenuItems.Add(assignJointPropertiesMainMenu);

            assignJointPropertiesMainMenu = new NonLeafMenuItemModel();
            assignJointPropertiesMainMenu.Header = "Assign Joint Property To All";
            createAssignJointProperties_Helper(assignJointPropertiesMainMenu, true);
            cellMenuItems.Add(assignJointPropertiesMainMenu);
        }

        /// <summary>
        /// Custom items are offered only for cell menus, and only when the shear model option is
        /// USE_JOINT_PROPERTIES, the one layout that has a joint property column for assignProperty
        /// to write into.
        /// </summary>
        public List<MenuItemModel> GetCustomPopupMenuItems(SpreadsheetMenuType menuType)
        {
            switch (menuType)
            {
                case SpreadsheetMenuType.Cell:
                    return _mjd.shearModelOption == MeasuredJointData.ShearModelOption.USE_JOINT_PROPERTIES ? cellMenuItems : null;
                default:
                    break;
            }
            return null;
        }

        /// <summary>
        /// Writes prop's name into the JOINT_PROPERTY column for every row covered by the selected
        /// ranges, whatever columns the user actually selected. When onlyPopulatedRows is true, the
        /// selection is replaced by the worksheet's used range. All writes sit inside one
        /// BeginUpdate/EndUpdate pair.
        /// </summary>
        private void assignProperty(PropertyData prop, bool onlyPopulatedRows = false)
        {
            workbook.BeginUpdate();

            Worksheet worksheet = workbook.Worksheets[0];
            var selectedRanges = worksheet.GetSelectedRanges();

            if(onlyPopulatedRows)
            {
                if (selectedRanges == null)
                {
                    selectedRanges = new List<CellRange>();
                }
                // Whatever ranges the selection held are discarded, so the used range is the only
                // range processed.
                selectedRanges.Clear();

                selectedRanges.Add(worksheet.GetUsedRange() );
            }

            string propName = prop.Name;

            // 1048575 is the last zero-based row of an XLSX worksheet (1,048,576 rows). A range
            // reaching it is treated as a whole-column selection, and the same test applies to the
            // display area's last row when one is set.
            int columnLetterMax_dipAngle = 1048575;
            if(worksheetDisplayArea != null)
            {
                columnLetterMax_dipAngle = worksheetDisplayArea.GetRowCount( worksheet.Name) - 1;
            }

            // Throws KeyNotFoundException if the current layout has no JOINT_PROPERTY column; the
            // menu that calls this method only exists under USE_JOINT_PROPERTIES, which is when
            // UpdateColumnVisibility adds that column.
            int columnOfInterest = dataToExcelColumnIndex[MeasuredJointData.IndividualMeasuredJoint.eMeasuredJointProp.JOINT_PROPERTY];
            

            using (new WaitCursor())
            {
                foreach (var range in selectedRanges)
                {
                    // Checked range by range, so ranges earlier in the list are already written
                    // when a later one triggers the message. EndUpdate is called before returning
                    // so the update batch is closed.
                    if(range.BottomRowIndex >= columnLetterMax_dipAngle)
                    {
                        workbook.EndUpdate();
                        System.Windows.MessageBox.Show("Entire column cannot be assigned a property, please select a smaller range of cells instead", "Error");
                        return;
                    }

                    for (int row = range.TopRowIndex; row <= range.BottomRowIndex; row++)
                    {
                        workbook.
                            Worksheets[0].
                            Cells[row, columnOfInterest].
                            SetValueFromText(string.Format("{0}", propName));
                    }
                }
            }

            workbook.EndUpdate();

            
        }

        #endregion

        #region Spreadsheet Events

        /// <summary>
        /// Raised at the start of SpreadsheetToData, before any cell is read, with a null
        /// EventArgs.
        /// </summary>
        public event EventHandler ClearFocus;

        #endregion

        #region Data to Spreadsheet

        /// <summary>
        /// Registers one column in all five structures at once. Dictionary.Add throws on a
        /// duplicate key, so the maps must be cleared before a rebuild. Header texts such as "s"
        /// and "a" repeat across strength types, but only one strength type's columns are added per
        /// rebuild.
        /// </summary>
        private void AddToCaption(string column, string newHeader, MeasuredJointData.IndividualMeasuredJoint.eMeasuredJointProp pc, int columnIndex)
        {
            Captions.Add(new CustomHeaderCaption(column, newHeader));
            dataToExcelColumn.Add(pc, column);
            dataToExcelColumnIndex.Add(pc, columnIndex);
            columnLetterToDataType.Add(column, pc);
            columnFullHeaderToDataType.Add(newHeader, pc);
        }

        /// <summary>
        /// Get the index of the furthest column defined in the code, -1 if none.
        /// </summary>
        private int GetLastDefinedColumnIndex()
        {
            // Column indices are assigned 0, 1, 2, … with no gaps, so this equals the column count
            // minus one. The joint property layout has nine columns, giving 8.
            int result = -1;
            foreach (var item in dataToExcelColumnIndex.Values)
            {
                result = Math.Max(item, result);
            }
            return result;
        }

        /// <summary>
        /// Imports text rows. A header is placed either by matching a full caption (including its
        /// unit label) or, failing that, when it equals the name getColumnNameFromIndex gives for
        /// its own position; other headers are ignored. Source cells are read at the destination
        /// column index, so a Dip caption found at position 5 reads items[row][0]. Rows are written
        /// from worksheet row 0, and rows too short for that index leave the cell untouched.
        /// </summary>
        public void DataToSpreadsheet(string[] columns, List<string[]> items)
        {
            workbook.BeginUpdate();
            for (int iCol = 0; iCol < columns.Length; ++iCol)
            {
                string column = columns[iCol];
                int columnIndex = -1;
                if (columnFullHeaderToDataType.ContainsKey(column))
                {
                    MeasuredJointData.IndividualMeasuredJoint.eMeasuredJointProp p = columnFullHeaderToDataType[column];
                    columnIndex = dataToExcelColumnIndex[p];
                }
                else if (column == RFC.RFCSpreadsheetHelper.getColumnNameFromIndex(iCol))
                {
                    columnIndex = iCol;
                }

                if (columnIndex != -1)
                {
                    for (int iRow = 0; iRow < items.Count; ++iRow)
                    {
                        if (items[iRow].Length > columnIndex)
                        {
                            workbook
                                .Worksheets[0]
                                .Cells[iRow, columnIndex]
                                .SetValueFromText(items[iRow][columnIndex]);
                        }
                    }
                }
            }
            workbook.EndUpdate();
        }

        /// <summary>
        /// Writes joints one per row in JOINT_PROPERTY and numeric properties, followed by each
        /// joint's user data. With overwrite true, the current data range is cleared and writing
        /// starts at row 0. Otherwise rows are appended after the existing data: with 5 data rows,
        /// 3 joints land in rows 5, 6 and 7. A null list writes nothing.
        /// </summary>
        public void DataToSpreadsheet(List<MeasuredJointData.IndividualMeasuredJoint> individualMeasuredJoints, bool overwrite = true)
        {
            if (individualMeasuredJoints == null)
            {
                return;
            }

            workbook.BeginUpdate();
            double value = 0.0; // avoid reallocation in loop
            Worksheet worksheet = workbook.Worksheets[0];
            CellRange dataRange = worksheet.GetDataRange();
            // Read before any clearing, so the append offset reflects the rows that were on the
            // sheet.
            var offsetStart = dataRange.RowCount;

            var lastDefinedColumnIndex = GetLastDefinedColumnIndex();

            if (overwrite)
            {
                worksheet.Clear(dataRange);
            }
            for (int iRow = 0; iRow < individualMeasuredJoints.Count; ++iRow)
            {
                int row = iRow;
                var mj = individualMeasuredJoints[iRow];
                if(!overwrite)
                {
                    row = iRow + offsetStart;
                }

                foreach (MeasuredJointData.IndividualMeasuredJoint.eMeasuredJointProp p in dataToExcelColumn.Keys)
                {
                    if (p == MeasuredJointData.IndividualMeasuredJoint.eMeasuredJointProp.JOINT_PROPERTY)
                    {
                        // A joint whose ID matches no property gets a null name, which
                        // string.Format renders as an empty cell.
                        string propName = GetJointNameFromID(mj.JointPropID);
                        workbook
                            .Worksheets[0]
                            .Cells[row, dataToExcelColumnIndex[p]]
                            .SetValueFromText(string.Format("{0}", propName));
                    }
                    else
                    {                    
                        mj.GetDataProp(p, out value);
                        // NaN marks an unset value and is written as an empty cell, not as the
                        // text "NaN".
                        if (!value.IsNaN())
                        {
                            workbook
                                .Worksheets[0]
                                .Cells[row, dataToExcelColumnIndex[p]]
                                .SetValueFromText(string.Format("{0}", value));                        
                        }
                        else
                        {
                            workbook
                                .Worksheets[0]
                                .Cells[row, dataToExcelColumnIndex[p]]
                                .SetValueFromText(string.Empty);
                        }
                    }
                }

                foreach (var kvp in mj.userData)
                {
                    // Inverse of the read side's offset: with the last defined column at 8,
                    // user-data key 1 goes to column 9.
                    int columnIndex = kvp.Key + lastDefinedColumnIndex;
                    workbook
                        .Worksheets[0]
                        .Cells[row, columnIndex]
                        .SetValueFromText(kvp.Value);
                }
            }

            workbook.EndUpdate();
        }

        /// <summary>
        /// Scrolls to the top-left corner and makes A1 both the selection and the active cell.
        /// </summary>
        public void ResetActiveWorksheetSelection()
        {
            Worksheet worksheet = workbook.Worksheets[0];
            if (worksheet != null) { worksheet.ScrollTo(0, 0); worksheet.Selection = worksheet.Range["A1:A1"]; worksheet.SelectedCell = worksheet.Range["A1:A1"]; }
        }


        #endregion

        #region Data from Spreadsheet

        /// <summary>
        /// Returns the workbook as OpenXml (XLSX) bytes, or null when no workbook is attached.
        /// </summary>
        public byte[] SpreadsheetSerialize()
        {
            if (workbook == null) { return null; }
            return workbook.SaveDocument(DocumentFormat.OpenXml);
        }

        /// <summary>
        /// Only SetSavedDocumentData assigns these bytes; SpreadsheetDeSerialize loads them back
        /// into the workbook.
        /// </summary>
        private byte[] savedDocumentData_ { get; set; }

        public void SetSavedDocumentData(byte[] data)
        {
            savedDocumentData_ = data;
        }

        /// <summary>
        /// Returns true only when saved bytes were loaded. Without saved bytes, it rebuilds the
        /// column layout and writes jointData's joints fresh, so the sheet still shows data even
        /// though false is returned.
        /// </summary>
        public bool SpreadsheetDeSerialize(MeasuredJointData jointData)
        {
            if (workbook == null) { return false; }
            if (savedDocumentData_ == null)
            {
                //Software was reloaded without the user entering in Measured Joints window
                UpdateColumnVisibility(jointData, jointData.shearModelOption, jointData.jointStrengthType);
                DataToSpreadsheet(jointData?.individualMeasuredJoints, true);
                return false;
            }
            workbook.LoadDocument(savedDocumentData_, DocumentFormat.OpenXml);

            return true;
        }

        /// <summary>
        /// Rewrites only the JOINT_PROPERTY cells, from each joint's ID, so renamed properties show
        /// their current names; row i always takes joint i. An ID with no matching property clears
        /// its cell. If the layout has no JOINT_PROPERTY column, no cell is written.
        /// </summary>
        public void SyncJointPropertyNames(MeasuredJointData jointData)
        {
            workbook.BeginUpdate();

            List<MeasuredJointData.IndividualMeasuredJoint> individualMeasuredJoints = jointData.individualMeasuredJoints;
            
            if (individualMeasuredJoints == null)
            {
                return;
            }

             Worksheet worksheet = workbook.Worksheets[0];
            for (int iRow = 0; iRow < individualMeasuredJoints.Count; ++iRow)
            {
                int row = iRow;
                var mj = individualMeasuredJoints[iRow];

                foreach (MeasuredJointData.IndividualMeasuredJoint.eMeasuredJointProp p in dataToExcelColumn.Keys)
                {
                    if (p == MeasuredJointData.IndividualMeasuredJoint.eMeasuredJointProp.JOINT_PROPERTY)
                    {
                        string propName = GetJointNameFromID(mj.JointPropID);
                        if (propName == null)
                        {
                            worksheet
                                .Cells[row, dataToExcelColumnIndex[p]]
                                .SetValueFromText(string.Empty);
                        }
                        else
                        {
                            worksheet
                                .Cells[row, dataToExcelColumnIndex[p]]
                                .SetValueFromText(string.Format("{0}", propName));
                        }
                    }
                }
            }
            workbook.EndUpdate();
        }

        /// <summary>
        /// Deletes the worksheet rows of joints removed since savedMeasuredJointIDs was recorded.
        /// It does so only when every flagged row accounts for exactly the drop in count; otherwise
        /// the sheet is left as it is.
        /// </summary>
        public void SyncIndividualMeasuredJointRows(MeasuredJointData jointData)
        {
            List<MeasuredJointData.IndividualMeasuredJoint> individualMeasuredJoints = jointData.individualMeasuredJoints;
            List<string> oldList = jointData.savedMeasuredJointIDs;
            
            if (oldList == null || oldList.Count == 0)
            {
                return;
            }

            List<int> rowsToRemove;
            if (determineRowsToRemove(oldList, individualMeasuredJoints, out rowsToRemove))
            {
                // A mismatch means the survivors changed order. For old [a,b,c] and new [c,a],
                // rows 0 and 1 are flagged, but the count fell by only 1, so nothing is removed.
                if (rowsToRemove.Count != oldList.Count - individualMeasuredJoints.Count)
                {
                    return;
                }

                Worksheet worksheet = workbook.Worksheets[0];
                workbook.BeginUpdate();
                // Removing from the highest index down keeps the lower indices still pending
                // valid, since each removal shifts only the rows below it.
                for (int i = rowsToRemove.Count - 1; i >= 0; i--)
                {
                    worksheet.Rows.Remove(rowsToRemove[i]);
                }
                workbook.EndUpdate();
            }

        }

        /// <summary>
        /// Compare both if the items to remove from old list are exactly the same as the new
        /// </summary>
        /// <param name="oldListGUIDs"></param>
        /// <param name="newList"></param>
        public static bool determineRowsToRemove(List<string> oldListGUIDs, List<MeasuredJointData.IndividualMeasuredJoint> newList, out List<int> rowsToRemove)
        {
            // Walks the old IDs with a second cursor into the new list, advancing that cursor only
            // on a match, so survivors must keep their relative order. For old [a,b,c,d] and new
            // [a,c], rows 1 and 3 are flagged. Equal counts or a null list return false with an
            // empty result.
            rowsToRemove = new List<int>();

            if (oldListGUIDs == null || newList == null)
            {
                return false;
            }

            if (newList.Count == oldListGUIDs.Count)
            {
                return false;
            }

            // Only pre-sizes the list; it does not add entries.
            rowsToRemove.Capacity = Math.Max( newList.Count, oldListGUIDs.Count);
            int newListCount = newList.Count;            

            int iNewList = 0;
            for (int iOldList = 0; iOldList < oldListGUIDs.Count; iOldList++)
            {
                var old = oldListGUIDs[iOldList];
                if (iNewList >= newListCount || newList[iNewList].ID != old)
                {
                    rowsToRemove.Add(iOldList);
                }
                else
                {
                    iNewList++;
                }
            }

            return rowsToRemove.Count > 0;
        }
                

        /// <summary>
        /// Spreadsheet to measured joint data conversion
        /// </summary>
        /// <param name="newList">Resulting individual measured joint data list</param>
        /// <param name="useJointProperties">Whether or not to use joint property columns</param>
        /// <param name="jointStrengthType">Type of strength</param>
        /// <param name="useShearModel">Whether or not to use a shear strength model</param>
        /// <param name="errorMsg">Error message</param>
        /// <param name="addInvalidRows">Add invalid rows</param>
        public bool SpreadsheetToData(out List<MeasuredJointData.IndividualMeasuredJoint> newList, bool useJointProperties, JointStrengthType jointStrengthType, bool useShearModel, out string errorMsg, bool addInvalidRows = true)
        {
            // Builds newList from the data range row by row, starting each row from a copy of the
            // stored joint at the same index and then applying the current strength settings and
            // cell values. Returns true only if every row is valid. errorMsg ends up holding the
            // message of the last row with a cell error, or else the first row failing isValid
            // when invalid rows are not kept.
            newList = new List<MeasuredJointData.IndividualMeasuredJoint>();
            errorMsg = string.Empty;

            if (workbook == null) { return false; }
            
            this.ClearFocus?.Invoke(this, null);

            Worksheet worksheet = workbook.Worksheets[0];
            CellRange dataRange = worksheet.GetDataRange();            
            bool allValid = true;

            var lastDefinedColumnIndex = GetLastDefinedColumnIndex();


            //Test for empty spreadsheet first
            if (dataRange.RowCount == 1 && dataRange.ColumnCount == 1)
            {
                var val = ((ExternalWorksheet)worksheet).GetCellValue(dataRange.LeftColumnIndex, dataRange.TopRowIndex);
                if (val.IsEmpty == true)
                {
                    _mjd.individualMeasuredJoints.Clear(); //RFC604
                    return true;
                }
                
            }


            for (int row = dataRange.TopRowIndex; row <= dataRange.BottomRowIndex; ++row)
            {
                MeasuredJointData.IndividualMeasuredJoint mj = new MeasuredJointData.IndividualMeasuredJoint();
                // Rows past the stored joints start from a fresh joint object with no copied
                // fields.
                if (row < _mjd.individualMeasuredJoints.Count)
                {
                    mj.copyFrom(_mjd.individualMeasuredJoints[row]); //RFC608
                }

                //important to set these - these might have changed from what was previously stored
                mj.useJointStrength = useShearModel;
                mj.StrengthType = jointStrengthType;

                string msg = string.Empty; //create empty string - performance - string assignments are expensive             
                // Parameters are passed with in, so the callee gets read-only references and
                // cannot change row or the range.
                var someCellsInvalid = SpreadsheetToData_Row(mj, in worksheet, in row, in dataRange, in lastDefinedColumnIndex, in addInvalidRows, out msg);

                if(someCellsInvalid)
                {
                    errorMsg = msg;
                }

                //create empty string - performance - string assignments are expensive
                string rowErrorMsg = string.Empty; 
                // A row with a cell error counts as invalid without calling isValid, so
                // rowErrorMsg stays empty for it.
                var rowValid = someCellsInvalid? false : mj.isValid(useJointProperties, out rowErrorMsg);
                allValid &= rowValid;

                // With addInvalidRows true, every row is kept, including invalid ones; the return
                // value still reports that a row failed.
                if (addInvalidRows || rowValid)
                {
                    newList.Add(mj);
                }
                else if (string.IsNullOrEmpty(errorMsg))
                {
                    errorMsg = string.Format("Row {0} - {1}", row + 1, rowErrorMsg);
                }
            }

            return allValid;
        }

        

        /// <summary>
        /// Convert spreadsheet rows to individual measured joint data
        /// </summary>
        /// <param name="mj">INPUT AND OUTPUT: Individual measured joint data</param>
        /// <param name="worksheet">INPUT: Worksheet</param>
        /// <param name="row">INPUT: Row in worksheet</param>
        /// <param name="cellRange">INPUT: Valid range in row</param>
        /// <param name="lastDefinedColumnIndex">INPUT: index of the furthest column that is defined in the code. -1 if none</param>
        /// <param name="addInvalidRows">INPUT: Still add invalid rows to mj?</param>
        /// <param name="errorMsg">OUTPUT: error message. initialize to an empty string.</param>
        /// <returns>True ==has error, do not add to mj, False == no error</returns>
        protected bool SpreadsheetToData_Row(MeasuredJointData.IndividualMeasuredJoint mj, in Worksheet worksheet, in int row, in CellRange cellRange, in int lastDefinedColumnIndex, in bool addInvalidRows, out string errorMsg)
        {
            // Reads columns from the range's left edge up to the larger of its right edge and the
            // last defined column. With data in A–D (right index 3) and a last defined column of
            // 8, columns 0 through 8 are read, so empty defined cells are still parsed. Hidden
            // columns are skipped.
            errorMsg = string.Empty;
            int columnMax = Math.Max(cellRange.RightColumnIndex, lastDefinedColumnIndex);

            bool someCellsInvalid = false;

            //Iterate Columns for row
            for (int col = cellRange.LeftColumnIndex; col <= columnMax; ++col)
            {
                if (!worksheet.Columns[col].Visible)
                {
                    continue;
                }

                // A column's heading is looked up among the letters AddToCaption stored; columns
                // not in the layout fall through to user data.
                if (columnLetterToDataType.ContainsKey(worksheet.Columns[col].Heading))
                {
                    MeasuredJointData.IndividualMeasuredJoint.eMeasuredJointProp p = columnLetterToDataType[worksheet.Columns[col].Heading];
                    var value = ((ExternalWorksheet)worksheet).GetCellValue(col, row);

                    //Special handling for joint properties
                    if (p == MeasuredJointData.IndividualMeasuredJoint.eMeasuredJointProp.JOINT_PROPERTY)
                    {
                        // Uses the cell's shown text and matches it against property names with
                        // exact, case-sensitive equality, so an unknown or differently cased name
                        // fails.
                        string propName = worksheet.Cells[row, col].DisplayText;
                        string propID = GetJointPropID(propName);
                        var success = propID != null && SetIndividualMeasuredJointData(mj, p, propID);
                        if (success == false)
                        {
                            someCellsInvalid = true;
                            if (string.IsNullOrEmpty(errorMsg))
                            {
                                errorMsg = string.Format("Row {0} - Joint Property: Invalid assignment", row + 1);
                            }

                            if (addInvalidRows == false)
                            {                                   
                                // Without addInvalidRows the first bad cell ends the row, leaving
                                // the remaining columns unread in mj.
                                break;
                            }
                        }
                    }
                    else
                    {
                        bool success = SetIndividualMeasuredJointData(mj, p, value);
                        if (success == false)
                        {
                            someCellsInvalid = true;
                            if (string.IsNullOrEmpty(errorMsg))
                            {
                                // Captions are added in column order, so index col finds this
                                // column's caption; the enum name is the fallback.
                                errorMsg = string.Format("Row {0} - {1}: Input not a number/empty", row + 1, Captions.Count > col ? Captions[col].NewHeader : p.ToString());
                            }

                            if (addInvalidRows == false)
                            {
                                break;
                            }
                        }
                    }
                }
                else
                {
                    //get data from other columns
                    Cell c = worksheet.Cells[row, col];
                    // The offset is relative to the last defined column, so the first extra column
                    // gets key 1. This matches the write side, which adds the same offset back.
                    SetExtraIndividualMeasuredJointData(mj, col - lastDefinedColumnIndex, c.Value);
                }
            }

            return someCellsInvalid;
        }


        /// <summary>
        /// Stores the cell value's string form under the column's offset from the last defined
        /// column.
        /// </summary>
        private static void SetExtraIndividualMeasuredJointData(MeasuredJointData.IndividualMeasuredJoint mj, int relativeColumnIndex, CellValue value)
        {
            mj.AddUserData(relativeColumnIndex, value.ToString());
        }

        private static bool SetIndividualMeasuredJointData(MeasuredJointData.IndividualMeasuredJoint mj, MeasuredJointData.IndividualMeasuredJoint.eMeasuredJointProp pc, string text)
        {
            // Exceptions from SetDataProp are turned into false, so a bad value marks the cell
            // invalid instead of aborting the whole read.
            try
            {
                return mj.SetDataProp(pc, text);
            }
            catch (Exception)
            {
                return false;
            }
        }

        private static bool SetIndividualMeasuredJointData(MeasuredJointData.IndividualMeasuredJoint mj, MeasuredJointData.IndividualMeasuredJoint.eMeasuredJointProp pc, CellValue value)
        {
            try
            {
                // Numeric cells go through the double overload of SetDataProp, and all other cells
                // pass their text.
                if (value.IsNumeric == true)
                {
                    double data = value.NumericValue;
                    return mj.SetDataProp(pc, data);
                }
                else
                {
                    return mj.SetDataProp(pc, value.TextValue);
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        #region jointProp Conversion

        public string GetJointPropID(string jointName)
        {
            // Returns the ID of the first property with exactly this name, so with duplicate names
            // the first one wins; null when none match.
            var result = jointProps.FirstOrDefault(x => x.Name == jointName);

            if (result == null)
            {
                return null;
            }
            return result.ID;
        }

        public string GetJointNameFromID(string jointID)
        {
            // Reverse of GetJointPropID; null when the ID matches no property, which callers write
            // out as an empty cell.
            var result = jointProps.FirstOrDefault(x => x.ID == jointID);

            if (result == null)
            {
                return null;
            }
            return result.Name;
        }

        #endregion
        #endregion

        void AutoFitColumn(int index)
        {
            if (workbook == null) { return; }
            workbook.Worksheets[0].Columns.AutoFit(index, index);
        }

        public void ClearCustomControls()
        {
            if (workbook == null) { return; }
            Worksheet worksheet = workbook.Worksheets[0];
            // Removes every in-place editor on the worksheet, not only the joint property combo
            // box.
            worksheet.CustomCellInplaceEditors.Clear();
        }

        public void AddCustomControls()
        {
            // Clearing first keeps repeated layout rebuilds from stacking several editors on the
            // same column.
            ClearCustomControls();

            if (workbook == null) { return; }

            Worksheet worksheet = workbook.Worksheets[0];            

            // The combo box lists every property name, unlike the popup menu, which stops at
            // MAX_NUM_JOINT_PROPERTIES_SHOWN.
            CellValue[] jointPropNames = new CellValue[jointProps.Count];
            for(int i = 0; i < jointProps.Count; ++i)
            {
                jointPropNames[i] = jointProps[i].Name;
            }
            ValueObject source = ValueObject.CreateListSource(jointPropNames);
            // Repeats the JOINT_PROPERTY column letter around a colon to reference the whole
            // column. The lookup throws if that column is not in the layout, so this runs only
            // when UpdateColumnVisibility added it.
            var selectedColumn = $"{dataToExcelColumn[MeasuredJointData.IndividualMeasuredJoint.eMeasuredJointProp.JOINT_PROPERTY]}:{dataToExcelColumn[MeasuredJointData.IndividualMeasuredJoint.eMeasuredJointProp.JOINT_PROPERTY]}";
            CellRange range = worksheet[selectedColumn];
            worksheet.CustomCellInplaceEditors.Add(range, CustomCellInplaceEditorType.ComboBox, source);
        }

        /// <summary>
        /// Property to column letter. Its key set also drives which properties the write and sync
        /// methods visit.
        /// </summary>
        Dictionary<MeasuredJointData.IndividualMeasuredJoint.eMeasuredJointProp, string> dataToExcelColumn = new Dictionary<MeasuredJointData.IndividualMeasuredJoint.eMeasuredJointProp, string>();
        /// <summary>
        /// Property to zero-based column index, used for all cell addressing.
        /// </summary>
        Dictionary<MeasuredJointData.IndividualMeasuredJoint.eMeasuredJointProp, int> dataToExcelColumnIndex = new Dictionary<MeasuredJointData.IndividualMeasuredJoint.eMeasuredJointProp, int>();
        /// <summary>
        /// Column letter to property, used when reading rows back by column heading.
        /// </summary>
        Dictionary<string, MeasuredJointData.IndividualMeasuredJoint.eMeasuredJointProp> columnLetterToDataType = new Dictionary<string, MeasuredJointData.IndividualMeasuredJoint.eMeasuredJointProp>();
        /// <summary>
        /// Full caption text, including unit label, to property; used to match imported headers.
        /// </summary>
        Dictionary<string, MeasuredJointData.IndividualMeasuredJoint.eMeasuredJointProp> columnFullHeaderToDataType = new Dictionary<string, MeasuredJointData.IndividualMeasuredJoint.eMeasuredJointProp>();

        /// <summary>
        /// Caps the items in each assign-property submenu; the combo box editor is not capped.
        /// </summary>
        const int MAX_NUM_JOINT_PROPERTIES_SHOWN = 10;

        

        /// <summary>
        /// Rebuilds the layout with contiguous indices. Dip, dip direction, X, Y, Z and radius
        /// always take columns 0–5. Under USE_JOINT_PROPERTIES come joint property, waviness and
        /// water pressure. Otherwise come only the selected strength type's parameters: two for
        /// Mohr-Coulomb, three each for Barton-Bandis and Hoek-Brown, four each for the other two.
        /// No cell values change, so data laid out for another option keeps its old positions.
        /// </summary>
        public void UpdateColumnVisibility(MeasuredJointData mjd, MeasuredJointData.ShearModelOption option, JointStrengthType jointStrengthType)
        {
            //determine strength parameters
            
            bool shearModelOptionUseShearModel = option != MeasuredJointData.ShearModelOption.USE_JOINT_PROPERTIES;
            // Cohesion and phi columns appear only for Mohr-Coulomb under a shear model.
            bool shearModelOptionUseCohesionPhi = option != MeasuredJointData.ShearModelOption.USE_JOINT_PROPERTIES && jointStrengthType == JointStrengthType.MOHR_COULOMB;
            bool shearModelOptionUseJRC_JCS = shearModelOptionUseShearModel && jointStrengthType == JointStrengthType.BARTON_BANDIS;
            bool shearModelOptionUseMB = shearModelOptionUseShearModel && jointStrengthType == JointStrengthType.HOEK_BROWN;
            bool shearModelOptionUsePolynomialRock = shearModelOptionUseShearModel && jointStrengthType == JointStrengthType.GENERALIZED_HOEK_BROWN;
            bool shearModelOptionUsePerturbation = shearModelOptionUseShearModel && jointStrengthType == JointStrengthType.POWER_CURVE;

            Units.LabelLength labelLength = RFC.Units.LabelLength.L;
            //set up header row            
            this.Captions.Clear();

            int columnIndex = 0;

            // AddToCaption uses Dictionary.Add, so stale entries must go before the columns are
            // added again.
            dataToExcelColumn.Clear();
            dataToExcelColumnIndex.Clear();
            columnLetterToDataType.Clear();
            columnFullHeaderToDataType.Clear();

            //Dip Angle

            AddToCaption(RFC.RFCSpreadsheetHelper.getColumnNameFromIndex(columnIndex), string.Format("Dip\n({0})", _units.angle(labelLength)), MeasuredJointData.IndividualMeasuredJoint.eMeasuredJointProp.DIP, columnIndex);
            columnIndex++;

            //Dip Direction            
            AddToCaption(RFC.RFCSpreadsheetHelper.getColumnNameFromIndex(columnIndex), string.Format("Dip Direction\n({0})", _units.angle(labelLength)), MeasuredJointData.IndividualMeasuredJoint.eMeasuredJointProp.DIP_DIRECTION, columnIndex);
            columnIndex++;

            //X
            AddToCaption(RFC.RFCSpreadsheetHelper.getColumnNameFromIndex(columnIndex), string.Format("X\n({0})", _units.length(labelLength)), MeasuredJointData.IndividualMeasuredJoint.eMeasuredJointProp.LOCATION_X, columnIndex);
            columnIndex++;

            //Y
            AddToCaption(RFC.RFCSpreadsheetHelper.getColumnNameFromIndex(columnIndex), string.Format("Y\n({0})", _units.length(labelLength)), MeasuredJointData.IndividualMeasuredJoint.eMeasuredJointProp.LOCATION_Y, columnIndex);
            columnIndex++;

            //Z
            AddToCaption(RFC.RFCSpreadsheetHelper.getColumnNameFromIndex(columnIndex), string.Format("Z\n({0})", _units.length(labelLength)), MeasuredJointData.IndividualMeasuredJoint.eMeasuredJointProp.LOCATION_Z, columnIndex);
            columnIndex++;

            //Radius
            AddToCaption(RFC.RFCSpreadsheetHelper.getColumnNameFromIndex(columnIndex), string.Format("Radius\n({0})", _units.length(labelLength)), MeasuredJointData.IndividualMeasuredJoint.eMeasuredJointProp.RADIUS, columnIndex);
            columnIndex++;



            //Joint Property            
            if (shearModelOptionUseShearModel == false)
            {
                AddToCaption(RFC.RFCSpreadsheetHelper.getColumnNameFromIndex(columnIndex), "Joint Property", MeasuredJointData.IndividualMeasuredJoint.eMeasuredJointProp.JOINT_PROPERTY, columnIndex);
                columnIndex++;
            }

            //Cohesion            
            if (shearModelOptionUseCohesionPhi)
            {
                AddToCaption(RFC.RFCSpreadsheetHelper.getColumnNameFromIndex(columnIndex) , string.Format("Cohesion\n({0})", _units.pressure(labelLength)) , MeasuredJointData.IndividualMeasuredJoint.eMeasuredJointProp.COHESION, columnIndex);
                columnIndex++;
            }

            //Phi            
            if (shearModelOptionUseCohesionPhi)
            {
                AddToCaption(RFC.RFCSpreadsheetHelper.getColumnNameFromIndex(columnIndex), string.Format("Phi\n({0})", _units.angle(labelLength)), MeasuredJointData.IndividualMeasuredJoint.eMeasuredJointProp.PHI, columnIndex);
                columnIndex++;
            }

            //JRC            
            if (shearModelOptionUseJRC_JCS)
            {
                AddToCaption(RFC.RFCSpreadsheetHelper.getColumnNameFromIndex(columnIndex) , "JRC", MeasuredJointData.IndividualMeasuredJoint.eMeasuredJointProp.BARTONBANDIS_JRC, columnIndex);
                columnIndex++;
            }

            //JCS            
            if (shearModelOptionUseJRC_JCS)
            {
                AddToCaption(RFC.RFCSpreadsheetHelper.getColumnNameFromIndex(columnIndex) , "JCS", MeasuredJointData.IndividualMeasuredJoint.eMeasuredJointProp.BARTONBANDIS_JCS, columnIndex);
                columnIndex++;
            }

            //Phir            
            if (shearModelOptionUseJRC_JCS)
            {
                AddToCaption(RFC.RFCSpreadsheetHelper.getColumnNameFromIndex(columnIndex), string.Format("Phir\n({0})", _units.angle(labelLength)), MeasuredJointData.IndividualMeasuredJoint.eMeasuredJointProp.BARTONBANDIS_PHIR, columnIndex);
                columnIndex++;
            }

            //UCS
            if (shearModelOptionUseMB)
            {
                AddToCaption(RFC.RFCSpreadsheetHelper.getColumnNameFromIndex(columnIndex), string.Format("UCS\n({0})", _units.pressure(labelLength)), MeasuredJointData.IndividualMeasuredJoint.eMeasuredJointProp.HOEKBROWN_UCS, columnIndex);
                columnIndex++;
            }

            //M
            if (shearModelOptionUseMB)
            {
                AddToCaption(RFC.RFCSpreadsheetHelper.getColumnNameFromIndex(columnIndex), "m", MeasuredJointData.IndividualMeasuredJoint.eMeasuredJointProp.HOEKBROWN_M , columnIndex);
                columnIndex++;
            }

            //s
            if (shearModelOptionUseMB)
            {
                AddToCaption(RFC.RFCSpreadsheetHelper.getColumnNameFromIndex(columnIndex), "s", MeasuredJointData.IndividualMeasuredJoint.eMeasuredJointProp.HOEKBROWN_S, columnIndex);
                columnIndex++;
            }

            //UCS
            if (shearModelOptionUsePolynomialRock)
            {
                AddToCaption(RFC.RFCSpreadsheetHelper.getColumnNameFromIndex(columnIndex), string.Format("UCS\n({0})", _units.pressure(labelLength)), MeasuredJointData.IndividualMeasuredJoint.eMeasuredJointProp.GENHOEKBROWN_UCS, columnIndex);
                columnIndex++;
            }


            //mb
            if (shearModelOptionUsePolynomialRock)
            {
                AddToCaption(RFC.RFCSpreadsheetHelper.getColumnNameFromIndex(columnIndex), "mb", MeasuredJointData.IndividualMeasuredJoint.eMeasuredJointProp.GENHOEKBROWN_MB, columnIndex);
                columnIndex++;
            }

            //s
            if (shearModelOptionUsePolynomialRock)
            {
                AddToCaption(RFC.RFCSpreadsheetHelper.getColumnNameFromIndex(columnIndex), "s", MeasuredJointData.IndividualMeasuredJoint.eMeasuredJointProp.GENHOEKBROWN_S, columnIndex);
                columnIndex++;
            }

            //a
            if (shearModelOptionUsePolynomialRock)
            {
                AddToCaption(RFC.RFCSpreadsheetHelper.getColumnNameFromIndex(columnIndex), "a", MeasuredJointData.IndividualMeasuredJoint.eMeasuredJointProp.GENHOEKBROWN_A, columnIndex);
                columnIndex++;
            }


            //Sigh
            if (shearModelOptionUsePerturbation)
            {
                AddToCaption(RFC.RFCSpreadsheetHelper.getColumnNameFromIndex(columnIndex), "a", MeasuredJointData.IndividualMeasuredJoint.eMeasuredJointProp.POWERCURVE_A, columnIndex);
                columnIndex++;
            }
            if (shearModelOptionUsePerturbation)
            {
                AddToCaption(RFC.RFCSpreadsheetHelper.getColumnNameFromIndex(columnIndex), "b", MeasuredJointData.IndividualMeasuredJoint.eMeasuredJointProp.POWERCURVE_B, columnIndex);
                columnIndex++;
            }
            if (shearModelOptionUsePerturbation)
            {
                AddToCaption(RFC.RFCSpreadsheetHelper.getColumnNameFromIndex(columnIndex), "c", MeasuredJointData.IndividualMeasuredJoint.eMeasuredJointProp.POWERCURVE_C, columnIndex);
                columnIndex++;
            }
            if (shearModelOptionUsePerturbation)
            {
                AddToCaption(RFC.RFCSpreadsheetHelper.getColumnNameFromIndex(columnIndex), "d", MeasuredJointData.IndividualMeasuredJoint.eMeasuredJointProp.POWERCURVE_D, columnIndex);
                columnIndex++;
            }


            //Waviness Angle
            if (shearModelOptionUseShearModel == false)
            {
                AddToCaption(RFC.RFCSpreadsheetHelper.getColumnNameFromIndex(columnIndex), string.Format("Waviness\n({0})", _units.angle(labelLength)), MeasuredJointData.IndividualMeasuredJoint.eMeasuredJointProp.WAVINESS, columnIndex);
                columnIndex++;
            }

            //Water Pressure
            if (shearModelOptionUseShearModel == false)
            {
                AddToCaption(RFC.RFCSpreadsheetHelper.getColumnNameFromIndex(columnIndex), string.Format("Water Pressure\n({0})", _units.pressure(labelLength)), MeasuredJointData.IndividualMeasuredJoint.eMeasuredJointProp.WATER_PRESSURE, columnIndex);
                columnIndex++;
            }

            // Raised once after the whole rebuild, instead of once for each added caption.
            NotifyPropertyChanged("Captions");

            // The combo box editor needs the JOINT_PROPERTY column, which exists only when no
            // shear model is used.
            if (shearModelOptionUseShearModel == false)
            {
                AddCustomControls();
            }
            else
            {
                ClearCustomControls();
            }

            if(shearModelOptionUseShearModel == false)
            {
                workbook?.Worksheets[0]?.Columns.AutoFit(dataToExcelColumn[MeasuredJointData.IndividualMeasuredJoint.eMeasuredJointProp.JOINT_PROPERTY], dataToExcelColumn[MeasuredJointData.IndividualMeasuredJoint.eMeasuredJointProp.JOINT_PROPERTY]);
                // With fewer than two joints the auto-fitted width is overridden with 400. If mjd
                // or its list is null, the lifted comparison null < 2 is false and the auto-fit
                // width stays.
                if (mjd?.individualMeasuredJoints?.Count < 2)
                {
                    if(workbook?.Worksheets[0]?.Columns != null)
                    {
                        workbook.Worksheets[0].Columns[dataToExcelColumn[MeasuredJointData.IndividualMeasuredJoint.eMeasuredJointProp.JOINT_PROPERTY]].ColumnWidth = 400.0;

                    }
                }    
                    
            }
        }

        #region other
        /// <summary>
        /// Returns caption texts in column order, unit labels included.
        /// </summary>
        public string[] GetColumnHeaders()
        {
            return Captions.Select(x => x.NewHeader).ToArray();
        }

        #endregion


    }
}
