/*
 * Code-behind for a UserControl whose whole layout comes from its XAML; the constructor only loads
 * it.
 */
using System.Windows;
using System.Windows.Controls;
using RFC.UserInterface;


namespace JointBlock_UI.View
{
    /// <summary>
    /// Interaction logic for AddJointSurfaceUC.xaml
    /// </summary>
    public partial class AddJointSurfaceUC : UserControl
    {

        public AddJointSurfaceUC()
        {
            InitializeComponent();
        }
    }
}
