// Stand-in for DevExpress.Xpf.Spreadsheet's SpreadsheetControl and SpreadsheetMenuType (DevExpress WPF
// spreadsheet, not served): a plain control holding its workbook and display area; it draws nothing.
using System.Windows.Controls;
using DevExpress.Spreadsheet;

namespace DevExpress.Xpf.Spreadsheet
{
    /// <summary>Which popup menu the sheet is about to show.</summary>
    public enum SpreadsheetMenuType
    {
        Cell
    }

    public class SpreadsheetControl : Control
    {
        public IWorkbook Document { get; } = new Workbook();

        public WorksheetDisplayArea WorksheetDisplayArea { get; } = new WorksheetDisplayArea();
    }
}
