// Stand-in for DevExpress.Spreadsheet.CellValue and ValueObject (DevExpress spreadsheet, not served):
// a cell's value (empty, number or text) and a list source for an in-place combo editor.
using System;
using System.Collections.Generic;
using System.Globalization;
using ClosedXML.Excel;

namespace DevExpress.Spreadsheet
{
    public class CellValue
    {
        public static readonly CellValue Empty = new CellValue(null);

        readonly object value; // null, double or string

        CellValue(object value)
        {
            this.value = value;
        }

        public bool IsEmpty => value == null;

        public bool IsNumeric => value is double;

        public double NumericValue => value is double d ? d : 0.0;

        public string TextValue => value as string;

        public static implicit operator CellValue(string text) => string.IsNullOrEmpty(text) ? Empty : new CellValue(text);

        /// <summary>Numbers, dates and times as the number Excel stores; booleans and errors as their text.</summary>
        internal static CellValue From(XLCellValue v)
        {
            if (v.IsBlank) return Empty;
            if (v.IsNumber) return new CellValue(v.GetNumber());
            if (v.IsDateTime) return new CellValue(v.GetDateTime().ToOADate());
            if (v.IsTimeSpan) return new CellValue(v.GetTimeSpan().TotalDays);
            if (v.IsBoolean) return new CellValue(v.GetBoolean() ? "TRUE" : "FALSE");
            return new CellValue(v.ToString());
        }

        public override string ToString() => value is double d ? d.ToString(CultureInfo.CurrentCulture) : (string)value ?? string.Empty;
    }

    public class ValueObject
    {
        ValueObject(IList<CellValue> listSource)
        {
            ListSource = listSource;
        }

        /// <summary>The values an in-place combo editor offers.</summary>
        public IList<CellValue> ListSource { get; }

        public static ValueObject CreateListSource(CellValue[] values) => new ValueObject(Array.AsReadOnly(values));
    }
}
