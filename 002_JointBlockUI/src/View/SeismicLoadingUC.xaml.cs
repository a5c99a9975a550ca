using System.Windows.Controls;

namespace JointBlock_UI.View {
    /// <summary>
    /// Interaction logic for SeismicLoadingUC.xaml
    /// </summary>
    public partial class SeismicLoadingUC : UserControl {
        /// <summary>
        /// Builds the controls declared in SeismicLoadingUC.xaml; the view holds no state of its
        /// own.
        /// </summary>
        public SeismicLoadingUC() {
            InitializeComponent();
        }
    }
}
