using RFC.UserInterface;
using System.Windows;
using System.Windows.Controls;


namespace JointBlock_UI.View
{
    /// <summary>
    /// Interaction logic for AddShotcreteToSelectedWindow.xaml
    /// </summary>
    public partial class AddShotcreteToSelectedWindow : ModelessWindow
    {
        /// <summary>
        /// Closing is wired in both directions, matching the load dialog.
        /// </summary>
        public AddShotcreteToSelectedWindow(ViewModel.AddShotcreteToSelectedVM vm)
        {
            InitializeComponent();

            //register listener to closing window event to be able to close window programmatically 
            vm.Closing += (_, _) => this.Close();

            //register listener to closing window event to send ClosingWindow message
            this.Closing += (_, _) => vm.OnWindowClosed();
        }
    }
}
