/*
 * Control whose four stats buttons (dip, dip direction, radius and spacing) each read the view
 * model from the clicked button's DataContext. Each one picks the matching StatsDistribution and
 * passes it to handleStatsButtonClick, which places the stats dialog at the button's top-left
 * corner.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using DevExpress.Mvvm;
using JointBlock_Model;
using JointBlock_UI.ViewModel;
using Rocscience;
using Rocscience.DataSharing;


namespace JointBlock_UI.View
{
    /// <summary>
    /// Interaction logic for SyntheticJointDataUC.xaml
    /// </summary>
    public partial class SyntheticJointDataUC : UserControl
    {
        public SyntheticJointDataUC()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The sender must be a Visual, and this control must be attached to a presentation source,
        /// for the position lookup to succeed.
        /// </summary>
        private void handleStatsButtonClick(SyntheticJointDataUCVM vm, RFC.StatsDistribution stats, object sender)
        {
            Point? screenSpacePos = (sender as Visual)?.PointToScreen(new Point(0, 0));

            // TransformFromDevice converts physical screen pixels into device-independent units,
            // so the dialog position stays correct under display scaling.
            Point? clientSpacePos = PresentationSource
                .FromVisual(this)
                .CompositionTarget.TransformFromDevice.Transform(screenSpacePos.Value);

	        // If the button's data context is not a SyntheticJointDataUCVM, vm is null and no
	        // dialog is launched.
	        vm?.LaunchStatsDialog(stats, clientSpacePos.Value);
        }
        private void Dip_StatsButton_Click(object sender, RoutedEventArgs e)
        {
            SyntheticJointDataUCVM vm = (sender as FrameworkElement)?.DataContext as SyntheticJointDataUCVM;
            handleStatsButtonClick(vm, vm?.DipStats, sender);
        }
        private void DipDirection_StatsButton_Click(object sender, RoutedEventArgs e)
        {
            SyntheticJointDataUCVM vm = (sender as FrameworkElement)?.DataContext as SyntheticJointDataUCVM;
            handleStatsButtonClick(vm, vm?.DipDirectionStats, sender);
        }
        private void Radius_StatsButton_Click(object sender, RoutedEventArgs e)
        {
            SyntheticJointDataUCVM vm = (sender as FrameworkElement)?.DataContext as SyntheticJointDataUCVM;
            handleStatsButtonClick(vm, vm?.RadiusStats, sender);
        }
        private void Spacing_StatsButton_Click(object sender, RoutedEventArgs e)
        {
            SyntheticJointDataUCVM vm = (sender as FrameworkElement)?.DataContext as SyntheticJointDataUCVM;
            handleStatsButtonClick(vm, vm?.SpacingStats, sender);
        }
    }
}
