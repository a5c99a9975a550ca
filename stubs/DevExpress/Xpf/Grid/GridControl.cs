// Stand-in for DevExpress.Xpf.Grid's GridControl, GridColumn and TableView (DevExpress WPF grid, not
// served): the rows shown in a plain WPF DataGrid under the columns made from ColumnsSource through the
// column template (selector), each cell editable through its column's CellTemplate or Binding, whose data is
// the cell's (RowData.Row is the row object); the grid's selected rows are kept in SelectedItems.
using System;
using System.Collections;
using System.Globalization;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace DevExpress.Xpf.Grid
{
    public class GridColumn : FrameworkContentElement
    {
        public static readonly DependencyProperty FieldNameProperty = DependencyProperty.Register(nameof(FieldName), typeof(string), typeof(GridColumn));
        public static readonly DependencyProperty HeaderProperty = DependencyProperty.Register(nameof(Header), typeof(object), typeof(GridColumn));
        public static readonly DependencyProperty CellTemplateProperty = DependencyProperty.Register(nameof(CellTemplate), typeof(DataTemplate), typeof(GridColumn));

        public string FieldName
        {
            get => (string)GetValue(FieldNameProperty);
            set => SetValue(FieldNameProperty, value);
        }

        public object Header
        {
            get => GetValue(HeaderProperty);
            set => SetValue(HeaderProperty, value);
        }

        public DataTemplate CellTemplate
        {
            get => (DataTemplate)GetValue(CellTemplateProperty);
            set => SetValue(CellTemplateProperty, value);
        }

        /// <summary>The cell value's binding, relative to the cell data (its row object is RowData.Row).</summary>
        public BindingBase Binding { get; set; }
    }

    /// <summary>
    /// TableView has no members in this stub, and the View set on a grid is stored but never read,
    /// so view settings change nothing here. In DevExpress the view decides how the rows are shown
    /// and edited.
    /// </summary>
    public class TableView : Control
    {
    }

    public class RowData
    {
        public object Row { get; set; }
    }

    /// <summary>A cell's data, its row under RowData.Row; as a converter it makes one from a row.</summary>
    public class EditGridCellData : IValueConverter
    {
        /// <summary>
        /// This stub's cell data carries only RowData, so a cell template bound to Value or Column
        /// finds nothing; DevExpress's EditGridCellData has both.
        /// </summary>
        public RowData RowData { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => new EditGridCellData { RowData = new RowData { Row = value } };

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }

    public class GridControl : ContentControl
    {
        readonly DataGrid grid = new DataGrid { AutoGenerateColumns = false, CanUserAddRows = false, CanUserDeleteRows = false };

        public GridControl()
        {
            Content = grid;
            grid.SelectionChanged += (s, e) =>
            {
                SelectedItems?.Clear();
                foreach (var item in grid.SelectedItems)
                    SelectedItems?.Add(item);
            };
            Columns.CollectionChanged += (s, e) =>
            {
                grid.Columns.Clear();
                foreach (var column in Columns)
                {
                    var cell = new FrameworkElementFactory(typeof(ContentPresenter));
                    cell.SetBinding(ContentPresenter.ContentProperty, new Binding { Converter = new EditGridCellData() });
                    var text = new FrameworkElementFactory(typeof(TextBox));
                    text.SetBinding(TextBox.TextProperty, column.Binding ?? new Binding("RowData.Row." + column.FieldName));
                    cell.SetValue(ContentPresenter.ContentTemplateProperty, column.CellTemplate ?? new DataTemplate { VisualTree = text });
                    grid.Columns.Add(new DataGridTemplateColumn { Header = column.Header, CellTemplate = new DataTemplate { VisualTree = cell } });
                }
            };
        }

        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register(nameof(ItemsSource), typeof(object), typeof(GridControl),
            new PropertyMetadata((d, e) => ((GridControl)d).grid.ItemsSource = e.NewValue as IEnumerable));
        public static readonly DependencyProperty SelectedItemsProperty = DependencyProperty.Register(nameof(SelectedItems), typeof(IList), typeof(GridControl),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        public static readonly DependencyProperty ViewProperty = DependencyProperty.Register(nameof(View), typeof(TableView), typeof(GridControl));
        public static readonly DependencyProperty ColumnsSourceProperty = DependencyProperty.Register(nameof(ColumnsSource), typeof(IEnumerable), typeof(GridControl),
            new PropertyMetadata((d, e) => ((GridControl)d).OnColumnsSourceChanged(e)));
        public static readonly DependencyProperty ColumnGeneratorTemplateProperty = DependencyProperty.Register(nameof(ColumnGeneratorTemplate), typeof(DataTemplate), typeof(GridControl),
            new PropertyMetadata((d, e) => ((GridControl)d).GenerateColumns()));
        public static readonly DependencyProperty ColumnGeneratorTemplateSelectorProperty = DependencyProperty.Register(nameof(ColumnGeneratorTemplateSelector), typeof(DataTemplateSelector), typeof(GridControl),
            new PropertyMetadata((d, e) => ((GridControl)d).GenerateColumns()));

        public object ItemsSource
        {
            get => GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public IList SelectedItems
        {
            get => (IList)GetValue(SelectedItemsProperty);
            set => SetValue(SelectedItemsProperty, value);
        }

        public TableView View
        {
            get => (TableView)GetValue(ViewProperty);
            set => SetValue(ViewProperty, value);
        }

        public ObservableCollection<GridColumn> Columns { get; } = new ObservableCollection<GridColumn>();

        public IEnumerable ColumnsSource
        {
            get => (IEnumerable)GetValue(ColumnsSourceProperty);
            set => SetValue(ColumnsSourceProperty, value);
        }

        public DataTemplate ColumnGeneratorTemplate
        {
            get => (DataTemplate)GetValue(ColumnGeneratorTemplateProperty);
            set => SetValue(ColumnGeneratorTemplateProperty, value);
        }

        public DataTemplateSelector ColumnGeneratorTemplateSelector
        {
            get => (DataTemplateSelector)GetValue(ColumnGeneratorTemplateSelectorProperty);
            set => SetValue(ColumnGeneratorTemplateSelectorProperty, value);
        }

        void OnColumnsSourceChanged(DependencyPropertyChangedEventArgs e)
        {
            if (e.OldValue is INotifyCollectionChanged oldSource)
                oldSource.CollectionChanged -= ColumnsSourceCollectionChanged;
            if (e.NewValue is INotifyCollectionChanged newSource)
                newSource.CollectionChanged += ColumnsSourceCollectionChanged;
            GenerateColumns();
        }

        void ColumnsSourceCollectionChanged(object sender, NotifyCollectionChangedEventArgs e) => GenerateColumns();

        /// <summary>
        /// One column per ColumnsSource item: its template (from the selector, else ColumnGeneratorTemplate)
        /// holds a GridColumn, alone or inside a ContentControl, whose bindings read the item.
        /// </summary>
        void GenerateColumns()
        {
            Columns.Clear();
            if (ColumnsSource == null)
                return;
            foreach (var item in ColumnsSource)
            {
                var template = ColumnGeneratorTemplateSelector?.SelectTemplate(item, this) ?? ColumnGeneratorTemplate;
                var root = template?.LoadContent();
                var column = root as GridColumn;
                if (column == null && root is ContentControl holder)
                {
                    column = holder.Content as GridColumn;
                    holder.Content = null;
                }
                if (column == null)
                    continue;
                column.DataContext = item;
                Columns.Add(column);
            }
        }
    }
}
