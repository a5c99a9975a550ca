/*
 * Code-behind UserControl with no logic of its own; the constructor only loads the matching XAML
 * layout.
 */
using System.Windows;
using System.Windows.Controls;

namespace JointBlock_UI.View
{
    /// <summary>
    /// Interaction logic for AssignMeasuredJointPropertyUC.xaml
    /// </summary>
    public partial class AssignMeasuredJointPropertyUC : UserControl
    {
        public AssignMeasuredJointPropertyUC()
        {
            InitializeComponent();
        }
    }
}
