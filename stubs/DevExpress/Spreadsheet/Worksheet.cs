// Stand-in for DevExpress.Spreadsheet's Worksheet and what hangs on it (DevExpress spreadsheet, not
// served): cells, ranges, rows, columns, selection, in-place editors and the display area. Zero-based
// indices as in DevExpress; the cells are those of a ClosedXML sheet (one-based).
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using ClosedXML.Excel;

namespace DevExpress.Spreadsheet
{
    public interface ExternalWorksheet
    {
        CellValue GetCellValue(int columnIndex, int rowIndex);
    }

    public class Worksheet : ExternalWorksheet
    {
        internal readonly IXLWorksheet Sheet;
        List<CellRange> selection;

        internal Worksheet(IXLWorksheet sheet)
        {
            Sheet = sheet;
            Cells = new CellCollection(this);
            Columns = new ColumnCollection(this);
            Rows = new RowCollection(this);
            Range = new RangeProvider(this);
            CustomCellInplaceEditors = new CustomCellInplaceEditorCollection();
            selection = new List<CellRange> { Range["A1"] };
            SelectedCell = Range["A1"];
        }

        public string Name => Sheet.Name;

        public CellCollection Cells { get; }

        public ColumnCollection Columns { get; }

        public RowCollection Rows { get; }

        /// <summary>Ranges by A1 reference: "A1", "A1:C4", whole rows "2:2", whole columns "G:G".</summary>
        public RangeProvider Range { get; }

        public CellRange this[string reference] => Range[reference];

        public CustomCellInplaceEditorCollection CustomCellInplaceEditors { get; }

        public CellValue GetCellValue(int columnIndex, int rowIndex) => Cells[rowIndex, columnIndex].Value;

        /// <summary>From A1 to the last row and column holding a value; A1 alone on an empty sheet.</summary>
        public CellRange GetDataRange()
        {
            var used = Sheet.RangeUsed();
            return used == null
                ? new CellRange(0, 0, 0, 0)
                : new CellRange(0, 0, used.RangeAddress.LastAddress.RowNumber - 1, used.RangeAddress.LastAddress.ColumnNumber - 1);
        }

        /// <summary>The smallest range holding every value; A1 on an empty sheet.</summary>
        public CellRange GetUsedRange()
        {
            var used = Sheet.RangeUsed();
            return used == null ? new CellRange(0, 0, 0, 0) : CellRange.Of(used.RangeAddress);
        }

        public void Clear(CellRange range)
        {
            Sheet.Range(range.TopRowIndex + 1, range.LeftColumnIndex + 1, range.BottomRowIndex + 1, range.RightColumnIndex + 1).Clear();
        }

        public IList<CellRange> GetSelectedRanges() => new List<CellRange>(selection);

        public void SetSelectedRanges(IList<CellRange> ranges)
        {
            selection = new List<CellRange>(ranges);
        }

        public CellRange Selection
        {
            get => selection.First();
            set => selection = new List<CellRange> { value };
        }

        public CellRange SelectedCell { get; set; }

        // Nothing is drawn, so there is no view to scroll.
        public void ScrollTo(int rowIndex, int columnIndex) { }
    }

    public class RangeProvider
    {
        readonly Worksheet worksheet;

        internal RangeProvider(Worksheet worksheet)
        {
            this.worksheet = worksheet;
        }

        public CellRange this[string reference] => CellRange.Of(worksheet.Sheet.Range(reference).RangeAddress);
    }

    public class CellRange
    {
        internal CellRange(int top, int left, int bottom, int right)
        {
            TopRowIndex = top;
            LeftColumnIndex = left;
            BottomRowIndex = bottom;
            RightColumnIndex = right;
        }

        internal static CellRange Of(IXLRangeAddress a) =>
            new CellRange(a.FirstAddress.RowNumber - 1, a.FirstAddress.ColumnNumber - 1, a.LastAddress.RowNumber - 1, a.LastAddress.ColumnNumber - 1);

        public int TopRowIndex { get; }

        public int LeftColumnIndex { get; }

        public int BottomRowIndex { get; }

        public int RightColumnIndex { get; }

        public int RowCount => BottomRowIndex - TopRowIndex + 1;

        public int ColumnCount => RightColumnIndex - LeftColumnIndex + 1;
    }

    public class CellCollection
    {
        readonly Worksheet worksheet;

        internal CellCollection(Worksheet worksheet)
        {
            this.worksheet = worksheet;
        }

        public Cell this[int rowIndex, int columnIndex] => new Cell(worksheet.Sheet.Cell(rowIndex + 1, columnIndex + 1));
    }

    public class Cell
    {
        readonly IXLCell cell;

        internal Cell(IXLCell cell)
        {
            this.cell = cell;
        }

        public CellValue Value => CellValue.From(cell.Value);

        /// <summary>The value as the sheet shows it, with the cell's number format.</summary>
        public string DisplayText => cell.GetFormattedString();

        /// <summary>Takes text as typed into the cell: empty clears it, "=..." is a formula, then a number, TRUE/FALSE, or text.</summary>
        public void SetValueFromText(string text)
        {
            if (string.IsNullOrEmpty(text))
                cell.Clear(XLClearOptions.Contents);
            else if (text.StartsWith("=") && text.Length > 1)
                cell.FormulaA1 = text.Substring(1);
            else if (double.TryParse(text, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.CurrentCulture, out double number))
                cell.Value = number;
            else if (bool.TryParse(text, out bool flag))
                cell.Value = flag;
            else
                cell.Value = text;
        }
    }

    public class ColumnCollection
    {
        readonly Worksheet worksheet;

        internal ColumnCollection(Worksheet worksheet)
        {
            this.worksheet = worksheet;
        }

        public Column this[int columnIndex] => new Column(worksheet.Sheet.Column(columnIndex + 1));

        public Column this[string heading] => new Column(worksheet.Sheet.Column(heading));

        public void AutoFit(int firstColumnIndex, int lastColumnIndex)
        {
            worksheet.Sheet.Columns(firstColumnIndex + 1, lastColumnIndex + 1).AdjustToContents();
        }

        public void AutoFit(string firstHeading, string lastHeading)
        {
            worksheet.Sheet.Columns(firstHeading + ":" + lastHeading).AdjustToContents();
        }
    }

    public class Column
    {
        // Widths are in DevExpress's default document unit, 1/300 inch; the sheet keeps them in
        // characters of the default font, 7 pixels at 96 dpi.
        const double DocumentUnitsPerCharacter = 300.0 * 7.0 / 96.0;

        readonly IXLColumn column;

        internal Column(IXLColumn column)
        {
            this.column = column;
        }

        /// <summary>The column's letters, e.g. "A", "AB".</summary>
        public string Heading => column.ColumnLetter();

        public bool Visible
        {
            get => !column.IsHidden;
            set { if (value) column.Unhide(); else column.Hide(); }
        }

        public double ColumnWidth
        {
            get => column.Width * DocumentUnitsPerCharacter;
            set => column.Width = value / DocumentUnitsPerCharacter;
        }
    }

    public class RowCollection
    {
        readonly Worksheet worksheet;

        internal RowCollection(Worksheet worksheet)
        {
            this.worksheet = worksheet;
        }

        /// <summary>Deletes the row; the rows below move up one.</summary>
        public void Remove(int rowIndex)
        {
            worksheet.Sheet.Row(rowIndex + 1).Delete();
        }
    }

    public enum CustomCellInplaceEditorType
    {
        ComboBox
    }

    public class CustomCellInplaceEditor
    {
        internal CustomCellInplaceEditor(CellRange range, CustomCellInplaceEditorType editorType, ValueObject value)
        {
            Range = range;
            EditorType = editorType;
            Value = value;
        }

        public CellRange Range { get; }

        public CustomCellInplaceEditorType EditorType { get; }

        public ValueObject Value { get; }
    }

    /// <summary>The editors shown in place of plain cell editing; kept with the sheet while it is open, not saved.</summary>
    public class CustomCellInplaceEditorCollection
    {
        readonly List<CustomCellInplaceEditor> editors = new List<CustomCellInplaceEditor>();

        public CustomCellInplaceEditor Add(CellRange range, CustomCellInplaceEditorType editorType, ValueObject value)
        {
            var editor = new CustomCellInplaceEditor(range, editorType, value);
            editors.Add(editor);
            return editor;
        }

        public void Clear() => editors.Clear();
    }

    /// <summary>How many rows and columns of each sheet are shown; a sheet never sized shows all 1,048,576 rows.</summary>
    public class WorksheetDisplayArea
    {
        const int MaxRowCount = 1048576;

        readonly Dictionary<string, (int columns, int rows)> sizes = new Dictionary<string, (int, int)>();

        public void SetSize(string sheetName, int columnCount, int rowCount)
        {
            sizes[sheetName] = (columnCount, rowCount);
        }

        public int GetRowCount(string sheetName) => sizes.TryGetValue(sheetName, out var size) ? size.rows : MaxRowCount;
    }
}
