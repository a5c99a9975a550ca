// Stand-in for Xceed.Wpf.Toolkit's ButtonSpinner, SpinEventArgs and SpinDirection (Xceed WPF toolkit,
// not served): a plain control showing its content beside up and down buttons; the buttons, the Up/Down
// keys and the mouse wheel raise Spin, and the handler changes the content.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/toolkit", "Xceed.Wpf.Toolkit")]

namespace Xceed.Wpf.Toolkit
{
    /// <summary>
    /// Shows its content beside two repeat buttons, built in code as its template. A button, the Up
    /// or Down key, or a wheel turn while it holds keyboard focus raises Spin with a direction.
    /// Unlike the toolkit's spinner, it has no setting to allow only one direction or to hide the
    /// buttons.
    /// </summary>
    public enum SpinDirection
    {
        Increase,
        Decrease
    }

    public class SpinEventArgs : RoutedEventArgs
    {
        public SpinEventArgs(SpinDirection direction)
        {
            Direction = direction;
        }

        public SpinDirection Direction { get; }
    }

    public class ButtonSpinner : ContentControl
    {
        public ButtonSpinner()
        {
            var buttons = new FrameworkElementFactory(typeof(UniformGrid));
            buttons.SetValue(DockPanel.DockProperty, Dock.Right);
            buttons.SetValue(UniformGrid.ColumnsProperty, 1);
            buttons.AppendChild(MakeButton("\u25B2", SpinDirection.Increase));
            buttons.AppendChild(MakeButton("\u25BC", SpinDirection.Decrease));
            var content = new FrameworkElementFactory(typeof(ContentPresenter));
            content.SetValue(VerticalAlignmentProperty, VerticalAlignment.Center);
            var root = new FrameworkElementFactory(typeof(DockPanel));
            root.AppendChild(buttons);
            root.AppendChild(content);
            Template = new ControlTemplate(typeof(ButtonSpinner)) { VisualTree = root };
            Focusable = true;
        }

        public event EventHandler<SpinEventArgs> Spin;

        static FrameworkElementFactory MakeButton(string glyph, SpinDirection direction)
        {
            var button = new FrameworkElementFactory(typeof(RepeatButton));
            button.SetValue(ContentProperty, glyph);
            button.SetValue(FontSizeProperty, 7.0);
            button.AddHandler(ButtonBase.ClickEvent, new RoutedEventHandler((sender, e) =>
                ((ButtonSpinner)((FrameworkElement)sender).TemplatedParent).OnSpin(direction)));
            return button;
        }

        protected virtual void OnSpin(SpinDirection direction)
        {
            Spin?.Invoke(this, new SpinEventArgs(direction));
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            base.OnPreviewKeyDown(e);
            if (e.Key == Key.Up || e.Key == Key.Down)
            {
                OnSpin(e.Key == Key.Up ? SpinDirection.Increase : SpinDirection.Decrease);
                e.Handled = true;
            }
        }

        protected override void OnMouseWheel(MouseWheelEventArgs e)
        {
            base.OnMouseWheel(e);
            if (IsKeyboardFocusWithin && e.Delta != 0)
            {
                OnSpin(e.Delta > 0 ? SpinDirection.Increase : SpinDirection.Decrease);
                e.Handled = true;
            }
        }
    }
}
