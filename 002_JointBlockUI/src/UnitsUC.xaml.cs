using System.Windows;
using System.Windows.Controls;
using RFC;

namespace JointBlock_UI
{
    /// <summary>
    /// Interaction logic for UnitsUC.xaml
    /// </summary>
    public partial class UnitsUC : UserControl
    {
        public UnitsUC()
        {
            InitializeComponent();
        }
    }
}
