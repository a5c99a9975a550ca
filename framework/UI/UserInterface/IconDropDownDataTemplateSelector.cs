using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;

namespace RFC.UserInterface
{
    /// <summary>Shows an icon of a drop-down as a square filled with the icon's exterior brush.</summary>
    public class IconDropDownDataTemplateSelector : DataTemplateSelector
    {
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            var square = new FrameworkElementFactory(typeof(Rectangle));
            square.SetValue(FrameworkElement.WidthProperty, 16.0);
            square.SetValue(FrameworkElement.HeightProperty, 16.0);
            square.SetBinding(Shape.FillProperty, new System.Windows.Data.Binding("Exterior"));
            return new DataTemplate { VisualTree = square };
        }
    }
}
