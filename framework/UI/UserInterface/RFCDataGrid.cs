using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace RFC.UserInterface
{
    /// <summary>
    /// A DataGrid with copy and paste of tab-separated cell text (as spreadsheets put on the clipboard) and
    /// helpers for the selected rows. Paste writes from the current cell on, adds rows to a list source when
    /// the text has more, then raises CustomPasteEvent.
    /// </summary>
    public partial class RFCDataGrid : DataGrid
    {
        private ICommand _copyCommand;
        private ICommand _pasteCommand;

        public RFCDataGrid()
        {
            SelectionUnit = DataGridSelectionUnit.CellOrRowHeader;
            BeginningEdit += (s, e) => isEditingCell = true;
            CellEditEnding += (s, e) => isEditingCell = false;
            CommandBindings.Add(new CommandBinding(ApplicationCommands.Paste, (s, e) => Paste()));
        }

        /// <summary>Raised after a paste changed the items.</summary>
        public event EventHandler CustomPasteEvent;

        public bool isEditingCell { get; private set; }

        public ICommand CopyCommand => _copyCommand ?? (_copyCommand = new RelayCommand(p => ApplicationCommands.Copy.Execute(null, this)));

        public ICommand PasteCommand => _pasteCommand ?? (_pasteCommand = new RelayCommand(p => Paste()));

        /// <summary>The indices of the rows having a selected cell, in order.</summary>
        public List<int> GetSelectedRows() =>
            SelectedCells.Select(c => Items.IndexOf(c.Item)).Where(i => i >= 0).Distinct().OrderBy(i => i).ToList();

        public HashSet<int> GetSelectedRowsHashSet() => new HashSet<int>(GetSelectedRows());

        /// <summary>The cell of the row in the given column (the row is brought into view when its cells aren't made yet).</summary>
        public DataGridCell GetCell(DataGridRow row, int column)
        {
            var presenter = row.GetVisualChild<System.Windows.Controls.Primitives.DataGridCellsPresenter>();
            if (presenter == null)
            {
                ScrollIntoView(row, Columns[column]);
                presenter = row.GetVisualChild<System.Windows.Controls.Primitives.DataGridCellsPresenter>();
            }
            if (presenter == null)
                return null;
            var cell = (DataGridCell)presenter.ItemContainerGenerator.ContainerFromIndex(column);
            if (cell == null)
            {
                ScrollIntoView(row, Columns[column]);
                cell = (DataGridCell)presenter.ItemContainerGenerator.ContainerFromIndex(column);
            }
            return cell;
        }

        private void Paste()
        {
            string text = Clipboard.ContainsText() ? Clipboard.GetText() : null;
            if (string.IsNullOrEmpty(text))
                return;
            string[] lines = text.Replace("\r\n", "\n").TrimEnd('\n').Split('\n');
            int startRow = CurrentCell.Item != null ? Math.Max(0, Items.IndexOf(CurrentCell.Item)) : 0;
            int startCol = CurrentCell.Column != null ? CurrentCell.Column.DisplayIndex : 0;
            var columns = Columns.OrderBy(c => c.DisplayIndex).ToList();
            IList list = ItemsSource as IList;
            Type itemType = list?.GetType().GetGenericArguments().FirstOrDefault();

            for (int i = 0; i < lines.Length; i++)
            {
                int row = startRow + i;
                if (row >= Items.Count)
                {
                    if (list == null || list.IsFixedSize || itemType == null || itemType.GetConstructor(Type.EmptyTypes) == null)
                        break;
                    list.Add(Activator.CreateInstance(itemType));
                    Items.Refresh();
                }
                object item = Items[row];
                string[] cells = lines[i].Split('\t');
                for (int j = 0; j < cells.Length && startCol + j < columns.Count; j++)
                {
                    DataGridColumn column = columns[startCol + j];
                    if (column.IsReadOnly)
                        continue;
                    SetValue(item, BindingPath(column), cells[j].Trim());
                }
            }
            Items.Refresh();
            CustomPasteEvent?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>The property path a column shows: its binding, or the Text binding of its cell template's text box.</summary>
        private static string BindingPath(DataGridColumn column)
        {
            if (column is DataGridBoundColumn bound)
                return (bound.Binding as Binding)?.Path?.Path;
            if (column is DataGridTemplateColumn template && template.CellTemplate != null)
            {
                DependencyObject content = template.CellTemplate.LoadContent();
                TextBox box = content as TextBox ?? content.GetVisualChild<TextBox>();
                if (box != null)
                    return BindingOperations.GetBinding(box, TextBox.TextProperty)?.Path?.Path;
            }
            return string.IsNullOrEmpty(column.SortMemberPath) ? null : column.SortMemberPath;
        }

        /// <summary>Sets item.path from the text; text the property's type can't take is skipped.</summary>
        private static void SetValue(object item, string path, string text)
        {
            if (string.IsNullOrEmpty(path))
                return;
            object target = item;
            string[] parts = path.Split('.');
            for (int k = 0; k < parts.Length - 1 && target != null; k++)
                target = target.GetType().GetProperty(parts[k])?.GetValue(target);
            PropertyInfo pi = target?.GetType().GetProperty(parts[parts.Length - 1]);
            if (pi == null || !pi.CanWrite)
                return;
            try
            {
                TypeConverter converter = TypeDescriptor.GetConverter(pi.PropertyType);
                pi.SetValue(target, converter.ConvertFromString(null, CultureInfo.CurrentCulture, text));
            }
            catch (Exception)
            {
                // A cell that doesn't parse keeps its value.
            }
        }
    }

    /// <summary>A text box for typed values: selects its text on focus and writes it to its source on Enter.</summary>
    public class ValidatedTextBox : TextBox
    {
        protected override void OnGotKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            base.OnGotKeyboardFocus(e);
            SelectAll();
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (e.Key == Key.Enter)
                GetBindingExpression(TextProperty)?.UpdateSource();
        }
    }
}
