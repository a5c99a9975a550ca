/*
 * Code-behind UserControl that only loads its XAML layout in the constructor.
 */
using System.Windows.Controls;

namespace JointBlock_UI.View
{
    public partial class ImportFromDipsSyntheticJointsUC : UserControl
    {

        public ImportFromDipsSyntheticJointsUC()
        {
            InitializeComponent();
        }
    }
}
