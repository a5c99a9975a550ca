/*
 * Code-behind that only loads this control's XAML-defined content through InitializeComponent and
 * holds no logic of its own.
 */
using System.Windows.Controls;

namespace JointBlock_UI.View.ImportBoltsFromCSVFile
{
    /// <summary>
    /// Interaction logic for AssignPropertyStagingView.xaml
    /// </summary>
    public partial class AssignPropertyStagingView : UserControl
    {
        public AssignPropertyStagingView()
        {
            InitializeComponent();
        }
    }
}
