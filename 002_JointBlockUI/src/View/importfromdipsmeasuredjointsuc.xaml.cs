/*
 * Code-behind UserControl with no logic of its own; the constructor only loads the XAML layout.
 */
using System.Windows.Controls;

namespace JointBlock_UI.View
{
    /// <summary>
    /// Interaction logic for ImportFromDipsMeasuredJointsUC.xaml
    /// </summary>
    public partial class ImportFromDipsMeasuredJointsUC : UserControl
    {
        public ImportFromDipsMeasuredJointsUC()
        {
            InitializeComponent();
        }
    }
}
