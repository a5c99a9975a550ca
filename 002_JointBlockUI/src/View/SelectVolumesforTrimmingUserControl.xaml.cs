/*
 * Code-behind that only loads this control's XAML-defined content by calling InitializeComponent,
 * with no logic of its own.
 */
using System.Windows.Controls;

namespace JointBlock_UI.View {
    /// <summary>
    /// Interaction logic for SelectVolumesforTrimmingUserControl.xaml
    /// </summary>
    public partial class SelectVolumesforTrimmingUserControl : UserControl {
        public SelectVolumesforTrimmingUserControl() {
            InitializeComponent();
        }
    }
}
