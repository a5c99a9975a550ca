/*
 * Code-behind that only calls InitializeComponent to load this view's XAML-defined content.
 */
using System.Windows.Controls;

namespace JointBlock_UI.View.ImportBoltsFromCSVFile
{
    /// <summary>
    /// Interaction logic for ImportSummaryView.xaml
    /// </summary>
    public partial class ImportSummaryView : UserControl
    {
        public ImportSummaryView()
        {
            InitializeComponent();
        }
    }
}
