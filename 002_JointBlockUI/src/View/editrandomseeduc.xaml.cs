using System.Windows.Controls;

namespace JointBlock_UI.View
{
    /// <summary>
    /// Interaction logic for EditRandomSeedUC.xaml
    /// </summary>
    public partial class EditRandomSeedUC : UserControl
    {

        /// <summary>
        /// View for editing the random seed, driven by bindings.
        /// </summary>
        public EditRandomSeedUC()
        {
            InitializeComponent();
        }
    }
}
