/*
 * Code-behind for the synthetic joint listing view. The constructor only builds the XAML-defined
 * content.
 */
using System.Windows;
using System.Windows.Controls;
using JointBlock_UI.ViewModel;

namespace JointBlock_UI.View
{
	/// <summary>
	/// Interaction logic for SyntheticJointInfoListingView.xaml
	/// </summary>
	public partial class SyntheticJointInfoListingView : UserControl
	{
		public SyntheticJointInfoListingView()
		{
			InitializeComponent();
		}
	}
}
