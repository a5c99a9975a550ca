/*
 * Code-behind for the statistics settings view; it only loads its XAML layout and adds no
 * behaviour.
 */
using System.Windows;
using System.Windows.Controls;

namespace JointBlock_UI
{
    /// <summary>
    /// Interaction logic for StatisticsSettingsUC.xaml
    /// </summary>
    public partial class StatisticsSettingsUC : UserControl
    {
        public StatisticsSettingsUC()
        {
            InitializeComponent();
        }
    }
}
