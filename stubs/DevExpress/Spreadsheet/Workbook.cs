// Stand-in for the DevExpress.Spreadsheet workbook API (DevExpress spreadsheet, not served): IWorkbook,
// Workbook, the worksheet list and the file format. The cells live in a ClosedXML workbook, which also
// writes and reads the OpenXml (xlsx) bytes.
using System;
using System.Collections.Generic;
using System.IO;
using ClosedXML.Excel;

namespace DevExpress.Spreadsheet
{
    public enum DocumentFormat
    {
        OpenXml
    }

    public interface IWorkbook
    {
        WorksheetCollection Worksheets { get; }

        void BeginUpdate();

        void EndUpdate();

        byte[] SaveDocument(DocumentFormat format);

        void LoadDocument(byte[] buffer, DocumentFormat format);
    }

    public class Workbook : IWorkbook
    {
        XLWorkbook book;

        /// <summary>A new workbook has one empty sheet, "Sheet1".</summary>
        public Workbook()
        {
            book = new XLWorkbook();
            book.AddWorksheet("Sheet1");
            Worksheets = new WorksheetCollection(book);
        }

        public WorksheetCollection Worksheets { get; private set; }

        /// <summary>Raised when a batch of changes ends and when a document is loaded, for the control to show the cells again.</summary>
        internal event Action Changed;

        public void BeginUpdate() { }

        public void EndUpdate() => Changed?.Invoke();

        /// <summary>The stream is left open: the workbook goes on reading its saved package from it on the next save.</summary>
        public byte[] SaveDocument(DocumentFormat format)
        {
            var stream = new MemoryStream();
            book.SaveAs(stream);
            return stream.ToArray();
        }

        /// <summary>Replaces every sheet with those of the document; sheets taken before are no longer this workbook's.</summary>
        public void LoadDocument(byte[] buffer, DocumentFormat format)
        {
            var loaded = new XLWorkbook(new MemoryStream(buffer));
            book.Dispose();
            book = loaded;
            Worksheets = new WorksheetCollection(book);
            Changed?.Invoke();
        }
    }

    public class WorksheetCollection
    {
        readonly List<Worksheet> sheets = new List<Worksheet>();

        internal WorksheetCollection(XLWorkbook book)
        {
            foreach (var sheet in book.Worksheets)
            {
                sheets.Add(new Worksheet(sheet));
            }
        }

        public int Count => sheets.Count;

        public Worksheet this[int index] => sheets[index];
    }
}
