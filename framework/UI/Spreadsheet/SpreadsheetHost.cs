using System.ComponentModel;
using System.Linq;
using System.Windows;
using DevExpress.Xpf.Spreadsheet;

namespace RFC
{
    /// <summary>
    /// Joins a spreadsheet control to its view model (SpreadsheetHost.ViewModel="{Binding svm}"): the view model
    /// works on the control's workbook and display area, heads its columns with its captions, and hears when the
    /// control is loaded.
    /// </summary>
    public static class SpreadsheetHost
    {
        public static readonly DependencyProperty ViewModelProperty = DependencyProperty.RegisterAttached(
            "ViewModel", typeof(ISpreadsheetVM), typeof(SpreadsheetHost), new PropertyMetadata(null, OnViewModelChanged));

        public static ISpreadsheetVM GetViewModel(DependencyObject d) => (ISpreadsheetVM)d.GetValue(ViewModelProperty);

        public static void SetViewModel(DependencyObject d, ISpreadsheetVM value) => d.SetValue(ViewModelProperty, value);

        private static void OnViewModelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is SpreadsheetControl control) || !(e.NewValue is ISpreadsheetVM vm))
                return;
            vm.workbook = control.Document;
            vm.worksheetDisplayArea = control.WorksheetDisplayArea;
            control.ColumnCaption = letters => vm.Captions?.FirstOrDefault(c => c.Column == letters)?.NewHeader;
            if (vm is INotifyPropertyChanged notifying)
                notifying.PropertyChanged += (s, a) => { if (a.PropertyName == nameof(vm.Captions)) control.ShowCells(); };
            if (control.IsLoaded)
                vm.OnSpreadsheetLoaded();
            else
                control.Loaded += (s, a) => vm.OnSpreadsheetLoaded();
        }
    }
}
