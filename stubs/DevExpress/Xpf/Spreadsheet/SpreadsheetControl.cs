// Stand-in for DevExpress.Xpf.Spreadsheet's SpreadsheetControl and SpreadsheetMenuType (DevExpress WPF
// spreadsheet, not served): a plain control holding its workbook and display area, showing the active (first)
// sheet's cells in a grid headed by the column captions given (else the column letters); a value typed into a
// cell goes into the workbook's cell.
using System;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Data;
using DevExpress.Spreadsheet;

namespace DevExpress.Xpf.Spreadsheet
{
    /// <summary>Which popup menu the sheet is about to show.</summary>
    public enum SpreadsheetMenuType
    {
        Cell
    }

    public class SpreadsheetControl : ContentControl
    {
        // Blank rows shown below the data to type new rows into; at least the columns A to Z are shown.
        const int BlankRows = 100;
        const int MinColumns = 26;

        readonly Workbook document = new Workbook();
        readonly DataGrid grid = new DataGrid { AutoGenerateColumns = false, CanUserAddRows = false, CanUserDeleteRows = false, CanUserSortColumns = false };

        public SpreadsheetControl()
        {
            Content = grid;
            document.Changed += ShowCells;
            Loaded += (s, e) => ShowCells();
        }

        public IWorkbook Document => document;

        public WorksheetDisplayArea WorksheetDisplayArea { get; } = new WorksheetDisplayArea();

        /// <summary>The caption shown over a column, from its letters (null: the letters).</summary>
        public Func<string, string> ColumnCaption { get; set; }

        /// <summary>Shows the active sheet again, as far as its data reaches and beyond it.</summary>
        public void ShowCells()
        {
            Worksheet sheet = document.Worksheets[0];
            CellRange used = sheet.GetUsedRange();
            grid.Columns.Clear();
            for (int column = 0; column < Math.Max(used.RightColumnIndex + 1, MinColumns); column++)
                grid.Columns.Add(new DataGridTextColumn { Header = ColumnCaption?.Invoke(sheet.Columns[column].Heading) ?? sheet.Columns[column].Heading, Binding = new Binding("[" + column + "]") });
            grid.ItemsSource = Enumerable.Range(0, used.BottomRowIndex + 1 + BlankRows).Select(row => new Row(sheet, row)).ToList();
        }

        /// <summary>A row of the sheet, its cells by column index: the text shown, and the text typed in.</summary>
        public class Row
        {
            readonly Worksheet sheet;
            readonly int row;

            internal Row(Worksheet sheet, int row)
            {
                this.sheet = sheet;
                this.row = row;
            }

            public string this[int column]
            {
                get => sheet.Cells[row, column].DisplayText;
                set => sheet.Cells[row, column].SetValueFromText(value);
            }
        }
    }
}
