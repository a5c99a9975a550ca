/*
 * Lets a DevExpress grid column bind its cells to a row property named in markup. Setting the
 * attached Path on a GridColumn builds a two-way binding rooted at the row object behind each grid
 * row, and the source is updated on every edit rather than on focus loss.
 */
using System.Windows;
using System.Windows.Data;
using DevExpress.Xpf.Grid;

namespace JointBlock_UI.ViewModel
{
    public static class DXGridColumnBindingHelper
    {
        public static readonly DependencyProperty PathProperty =
            DependencyProperty.RegisterAttached("Path", typeof(string), typeof(DXGridColumnBindingHelper),
                new PropertyMetadata(PathChanged));

        #region Property getters and setters

        public static string GetPath(GridColumn obj)
        {
            return (string)obj.GetValue(PathProperty);
        }

        public static void SetPath(GridColumn obj, string value)
        {
            obj.SetValue(PathProperty, value);
        }

        #endregion

        private static void PathChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var column = (GridColumn)d;
            string path = e.NewValue as string;
            // A null, empty or whitespace path leaves any existing binding on the column
            // untouched.
            if (!string.IsNullOrWhiteSpace(path))
                column.Binding = new Binding("RowData.Row." + path) { Mode = BindingMode.TwoWay, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged };
        }
   
    }
}
