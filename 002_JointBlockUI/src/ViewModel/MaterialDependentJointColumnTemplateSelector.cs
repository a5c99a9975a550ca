/*
 * Chooses the cell template for each dynamic grid column. The material column gets
 * MaterialColumnTemplate, any other Column gets DefaultColumnTemplate, and an item that is not a
 * Column gets null.
 */
using System.Windows;
using System.Windows.Controls;
using static JointBlock_UI.ViewModel.JointStrengthMaterialDependentUCVM;

namespace JointBlock_UI.ViewModel
{
    public class MaterialDependentJointColumnTemplateSelector : DataTemplateSelector
    {
        public DataTemplate DefaultColumnTemplate { get; set; }
        public DataTemplate MaterialColumnTemplate { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            var column = item as Column;
            if (column == null)
            {
                return null;
            }

            // The subclass test must come first, because a PropertyColumn is also a Column.
            if (column is PropertyColumn)
            {
                return MaterialColumnTemplate;
            }
            return DefaultColumnTemplate;
        }
    }
}
