using System.Windows.Controls;

namespace JointBlock_UI.View
{
    /// <summary>
    /// Interaction logic for SnapBoltsUserControl.xaml
    /// </summary>
    public partial class SnapBoltsUserControl : UserControl
    {
        /// <summary>
        /// Builds the controls declared in SnapBolts.xaml; the view holds no state of its own.
        /// </summary>
        public SnapBoltsUserControl()
        {
            InitializeComponent();
        }
    }
}
