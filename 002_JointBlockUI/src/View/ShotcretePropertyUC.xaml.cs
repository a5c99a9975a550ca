using System.Windows.Controls;

namespace JointBlock_UI.View {
    /// <summary>
    /// Interaction logic for ShotcretePropertyUC.xaml
    /// </summary>
    public partial class ShotcretePropertyUC : UserControl {
        /// <summary>
        /// Builds the controls declared in ShotcretePropertyUC.xaml; the view holds no state of its
        /// own.
        /// </summary>
        public ShotcretePropertyUC() {
            InitializeComponent();
        }
    }
}
