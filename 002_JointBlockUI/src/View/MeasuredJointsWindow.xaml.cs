/*
 * Modeless window driven by a MeasuredJointsWindowVM. The constructor sets the view model as data
 * context before building the XAML, so bindings resolve against it, and closes the window whenever
 * the view model raises Closing.
 */
using JointBlock_UI.ViewModel;
using System.Windows;
using System.Windows.Controls;

namespace JointBlock_UI.View
{
    /// <summary>
    /// Interaction logic for MeasuredJointsWindow.xaml
    /// </summary>
    public partial class MeasuredJointsWindow : RFC.UserInterface.ModelessWindow
    {
        public MeasuredJointsWindow(MeasuredJointsWindowVM vm_)
        {
            vm = vm_;

            DataContext = vm;
            InitializeComponent();
            vm.Closing += (o,e) => { Close(); };
        }
        public MeasuredJointsWindowVM vm { get; set; }
    }
}
