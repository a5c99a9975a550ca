/*
 * Code-behind that only loads this view's XAML-defined content through InitializeComponent; it has
 * no logic, state or event handlers of its own.
 */
using System.Windows.Controls;

namespace JointBlock_UI.View.ImportBoltsFromCSVFile
{
    /// <summary>
    /// Interaction logic for CSVFileImportAndOptionSelectionView.xaml
    /// </summary>
    public partial class CSVFileImportAndOptionSelectionView : UserControl
    {
        public CSVFileImportAndOptionSelectionView()
        {
            InitializeComponent();
        }
    }
}
