using RFC.UserInterface;
using System.Windows;
using System.Windows.Controls;

namespace JointBlock_UI.View
{
    /// <summary>
    /// Interaction logic for AddLoadToSelectedWindow.xaml
    /// </summary>
    public partial class AddLoadToSelectedWindow : ModelessWindow
    {



        /// <summary>
        /// The window and its view model close each other, so closing from either side runs both
        /// paths.
        /// </summary>
        public AddLoadToSelectedWindow(ViewModel.AddLoadToSelectedVM vm)
        {
            InitializeComponent();

            //register listener to closing window event to be able to close window programmatically 
            vm.Closing += (_, _) => this.Close();

            //register listener to closing window event to send ClosingWindow message
            this.Closing += (_, _) => vm.OnWindowClosed();
        }
    }
}
