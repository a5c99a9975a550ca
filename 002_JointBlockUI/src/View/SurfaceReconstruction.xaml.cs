using System.Windows.Controls;

namespace JointBlock_UI.View {
    /// <summary>
    /// Interaction logic for SurfaceReconstruction.xaml
    /// </summary>
    public partial class SurfaceReconstruction : UserControl {
        /// <summary>
        /// Builds the controls declared in SurfaceReconstruction.xaml; the view holds no state of
        /// its own.
        /// </summary>
        public SurfaceReconstruction() {
            InitializeComponent();
        }
    }
}
