/*
 * Code-behind for the material-dependent joint strength control. The constructor only builds the
 * XAML-defined content, and nothing else is defined here.
 */
using System.Windows;
using System.Windows.Controls;
using DevExpress.Mvvm;
using JointBlock_UI.ViewModel;
using Microsoft.Win32;
using Rocscience;

namespace JointBlock_UI.View
{
    /// <summary>
    /// Interaction logic for JointStrengthMaterialDependentUC.xaml
    /// </summary>
    public partial class JointStrengthMaterialDependentUC : UserControl
    {
        public JointStrengthMaterialDependentUC()
        {
            InitializeComponent();
        }
    }
}
