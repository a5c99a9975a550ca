// Reading delimited text files into named columns: the column-mapping dialog and the reader behind it.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using RFC.GenericViewModel;

namespace RFC
{
    public static class CSVFileReader
    {
        internal static readonly char[] DefaultDelimiters = { ',', '\t', ';' };

        /// <summary>The cells of the first rows (row count given) of the file, the widest row; empty when the file can't be read.</summary>
        public static List<string> GetAllColumns(string filename, int rows)
        {
            try
            {
                using (var reader = new StreamReader(new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.Read)))
                {
                    var best = new List<string>();
                    string line;
                    for (int i = 0; i < rows && (line = reader.ReadLine()) != null; i++)
                    {
                        var cells = line.Split(DefaultDelimiters).Select(c => c.Trim()).ToList();
                        if (cells.Count > best.Count)
                            best = cells;
                    }
                    return best;
                }
            }
            catch (IOException)
            {
                return new List<string>();
            }
            catch (UnauthorizedAccessException)
            {
                return new List<string>();
            }
        }
    }

    /// <summary>Reads the rows of a delimited file as string arrays, the cells put in the order the columns are assigned.</summary>
    public class ReadCSVDataAsStringArray
    {
        private readonly string _filename;
        private readonly int _firstRow, _lastRow;
        private char[] _delimiters = CSVFileReader.DefaultDelimiters;
        private int[] _order;

        /// <param name="firstRow">the first line read (0-based, before NumberOfLinesToSkip)</param>
        /// <param name="bufferRows">lines read at a time</param>
        /// <param name="lastRow">the last line read (int.MaxValue: to the end)</param>
        public ReadCSVDataAsStringArray(string filename, int firstRow, int bufferRows, int lastRow)
        {
            _filename = filename;
            _firstRow = firstRow;
            _lastRow = lastRow;
        }

        public int NumberOfLinesToSkip { get; set; }

        public void SetDelimiters(IEnumerable<char> delimiters)
        {
            var d = delimiters?.ToArray();
            if (d != null && d.Length > 0)
                _delimiters = d;
        }

        /// <summary>Cell k of each row read is the file's column order[k] (none: an empty cell).</summary>
        public void AssignColumnByOrder(int[] order) => _order = order;

        /// <summary>Adds the rows read (blank lines left out).</summary>
        public void GetDataFromFile(List<string[]> rows)
        {
            int lineNo = 0;
            foreach (string line in File.ReadLines(_filename))
            {
                int n = lineNo++;
                if (n < _firstRow + NumberOfLinesToSkip)
                    continue;
                if (n > _lastRow)
                    break;
                if (string.IsNullOrWhiteSpace(line))
                    continue;
                string[] cells = line.Split(_delimiters).Select(c => c.Trim()).ToArray();
                rows.Add(_order == null ? cells : _order.Select(i => i >= 0 && i < cells.Length ? cells[i] : "").ToArray());
            }
        }
    }

    /// <summary>
    /// The dialog that maps the columns of a delimited file onto the titles wanted: delimiters, header rows to skip,
    /// and the file column for each title (a preview of the file's first rows beside).
    /// </summary>
    public partial class CSVImporterConstructor : DialogViewModelBase, IResizableDialogViewModel
    {
        /// <summary>A rule the mapping must pass: the message when it doesn't, else null.</summary>
        public delegate string ValidationRule(CSVImporterConstructor importer);

        public static readonly ValidationRule AtLeastOneColumnValidationRule =
            importer => importer.Mappings.Any(m => m.ColumnIndex >= 0) ? null : "Assign at least one column.";

        /// <summary>Each title must have its own column.</summary>
        public static readonly ValidationRule DistinctColumnsValidationRule =
            importer => importer.Mappings.Where(m => m.ColumnIndex >= 0).GroupBy(m => m.ColumnIndex).Any(g => g.Count() > 1) ? "A column is assigned twice." : null;

        public class ColumnMapping
        {
            public string Title { get; set; }
            /// <summary>The file column (0-based); -1 for none.</summary>
            public int ColumnIndex { get; set; } = -1;
        }

        private readonly string _filename;

        public CSVImporterConstructor(string filename, int headerRows, string[] titles)
        {
            _filename = filename;
            RowsToSkip = headerRows;
            List<string> header = CSVFileReader.GetAllColumns(filename, Math.Max(1, headerRows));
            FileColumns = Enumerable.Range(0, header.Count).Select(i => $"{RFCSpreadsheetHelper.getColumnNameFromIndex(i)}: {header[i]}").ToList();
            ColumnChoices = new[] { "(none)" }.Concat(FileColumns).ToList();
            // A title takes the file column whose header reads the same, else the column in its place.
            Mappings = new ObservableCollection<ColumnMapping>(titles.Select((t, i) =>
            {
                int named = header.FindIndex(h => string.Equals(h, t, StringComparison.OrdinalIgnoreCase));
                return new ColumnMapping { Title = t, ColumnIndex = named >= 0 ? named : (i < header.Count ? i : -1) };
            }));
            ValidationRules.Add(DistinctColumnsValidationRule);
        }

        public override string DefaultTitle => "Import " + Path.GetFileName(_filename);

        public List<ValidationRule> ValidationRules { get; } = new List<ValidationRule>();

        public List<string> FileColumns { get; }
        /// <summary>"(none)" then the file's columns: a mapping's ColumnIndex + 1 is its place here.</summary>
        public List<string> ColumnChoices { get; }
        public ObservableCollection<ColumnMapping> Mappings { get; }

        public bool Comma { get; set; } = true;
        public bool Tab { get; set; } = true;
        public bool Semicolon { get; set; } = true;
        public bool Space { get; set; }

        public IEnumerable<char> Delimiters =>
            new[] { (Comma, ','), (Tab, '\t'), (Semicolon, ';'), (Space, ' ') }.Where(d => d.Item1).Select(d => d.Item2).ToList();

        /// <summary>Header rows before the data.</summary>
        public int RowsToSkip { get; set; }

        /// <summary>The file column of the title; -1 when it has none.</summary>
        public int GetColumnIndex(string title) => Mappings.FirstOrDefault(m => m.Title == title)?.ColumnIndex ?? -1;

        public override void OnOkay(object parameter)
        {
            string error = ValidationRules.Select(r => r(this)).FirstOrDefault(e => e != null);
            if (error != null)
            {
                MessageBox.Show(error, Title);
                return;
            }
            base.OnOkay(parameter);
        }

        public bool isResizable => true;
        public double DialogWidth => 520;
        public double DialogHeight => 420;
    }

    /// <summary>The view of CSVImporterConstructor.</summary>
    public class CSVImporterConstructorView : UserControl
    {
        public CSVImporterConstructorView()
        {
            var options = new WrapPanel { Margin = new Thickness(4) };
            foreach (string name in new[] { nameof(CSVImporterConstructor.Comma), nameof(CSVImporterConstructor.Tab), nameof(CSVImporterConstructor.Semicolon), nameof(CSVImporterConstructor.Space) })
            {
                var box = new CheckBox { Content = name, Margin = new Thickness(0, 0, 8, 0) };
                box.SetBinding(ToggleButtonIsChecked, new Binding(name));
                options.Children.Add(box);
            }
            var skip = new TextBox { Width = 50 };
            skip.SetBinding(TextBox.TextProperty, new Binding(nameof(CSVImporterConstructor.RowsToSkip)));
            options.Children.Add(new TextBlock { Text = "Header rows:", Margin = new Thickness(8, 0, 4, 0) });
            options.Children.Add(skip);

            var grid = new DataGrid { AutoGenerateColumns = false, CanUserAddRows = false, CanUserDeleteRows = false, Margin = new Thickness(4) };
            grid.SetBinding(ItemsControl.ItemsSourceProperty, new Binding(nameof(CSVImporterConstructor.Mappings)));
            grid.Columns.Add(new DataGridTextColumn { Header = "Data", Binding = new Binding(nameof(CSVImporterConstructor.ColumnMapping.Title)), IsReadOnly = true, Width = new DataGridLength(1, DataGridLengthUnitType.Star) });
            var pick = new FrameworkElementFactory(typeof(ComboBox));
            pick.SetBinding(ItemsControl.ItemsSourceProperty, new Binding("DataContext." + nameof(CSVImporterConstructor.ColumnChoices)) { RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor, typeof(DataGrid), 1) });
            pick.SetBinding(System.Windows.Controls.Primitives.Selector.SelectedIndexProperty,
                new Binding(nameof(CSVImporterConstructor.ColumnMapping.ColumnIndex)) { Converter = new OffsetConverter(), Mode = BindingMode.TwoWay, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });
            grid.Columns.Add(new DataGridTemplateColumn { Header = "File column", CellTemplate = new DataTemplate { VisualTree = pick }, Width = new DataGridLength(1, DataGridLengthUnitType.Star) });

            DockPanel.SetDock(options, Dock.Top);
            Content = new DockPanel { Children = { options, grid } };
        }

        private static readonly DependencyProperty ToggleButtonIsChecked = System.Windows.Controls.Primitives.ToggleButton.IsCheckedProperty;

        /// <summary>A column index (-1: none) as its place in the choices ("(none)" first) and back.</summary>
        private class OffsetConverter : IValueConverter
        {
            public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) => (int)value + 1;
            public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) => (int)value - 1;
        }
    }
}
