using System.Windows.Controls;

namespace JointBlock_UI.View
{
    /// <summary>
    /// Interaction logic for AddSyntheticJointUC.xaml
    /// </summary>
    public partial class AddSyntheticJointUC : UserControl
    {

        /// <summary>
        /// View for adding a synthetic joint, driven by bindings.
        /// </summary>
        public AddSyntheticJointUC()
        {
            InitializeComponent();
        }
    }
}
