/*
 * Code-behind for the joint property control. The constructor only builds the XAML-defined
 * content, and no other logic lives here.
 */
using System.Windows;
using System.Windows.Controls;
using DevExpress.Mvvm;
using JointBlock_UI.ViewModel;
using Microsoft.Win32;
using Rocscience;
using Rocscience.DataSharing;

namespace JointBlock_UI.View
{
    /// <summary>
    /// Interaction logic for JointPropertyUC.xaml
    /// </summary>
    public partial class JointPropertyUC : UserControl
    {
        public JointPropertyUC()
        {
            InitializeComponent();
        }
    }
}
