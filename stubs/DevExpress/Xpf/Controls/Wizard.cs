// Stand-in for DevExpress.Xpf.Controls.Wizard and WizardPage (DevExpress WPF controls, not served): a
// plain control showing its current page with Back, Next, Finish and Cancel buttons. Each button raises
// its event first; Back and Next change page only when no handler cancels.
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;

namespace DevExpress.Xpf.Controls
{
    /// <summary>
    /// WizardPage adds nothing to ContentControl in this stub, so a page cannot enable or hide the
    /// buttons itself. DevExpress's WizardPage has its own settings for that, such as AllowNext and
    /// ShowBack.
    /// </summary>
    public class WizardPage : ContentControl
    {
    }

    public class Wizard : ItemsControl
    {
        public static readonly DependencyProperty SelectedIndexProperty = DependencyProperty.Register(
            nameof(SelectedIndex), typeof(int), typeof(Wizard),
            new FrameworkPropertyMetadata(0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => ((Wizard)d).ShowPage()));

        static readonly DependencyProperty CurrentPageProperty = DependencyProperty.Register("CurrentPage", typeof(object), typeof(Wizard));
        static readonly DependencyProperty CanGoBackProperty = DependencyProperty.Register("CanGoBack", typeof(bool), typeof(Wizard));
        static readonly DependencyProperty CanGoNextProperty = DependencyProperty.Register("CanGoNext", typeof(bool), typeof(Wizard));
        static readonly DependencyProperty IsLastPageProperty = DependencyProperty.Register("IsLastPage", typeof(bool), typeof(Wizard));

        public Wizard()
        {
            // No items presenter: the pages stay the wizard's logical children and only the current one is shown.
            var buttons = new FrameworkElementFactory(typeof(StackPanel));
            buttons.SetValue(DockPanel.DockProperty, Dock.Bottom);
            buttons.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);
            buttons.SetValue(HorizontalAlignmentProperty, HorizontalAlignment.Right);
            buttons.AppendChild(MakeButton("Back", CanGoBackProperty, (w, e) => { w.Back?.Invoke(w, e); return -1; }));
            buttons.AppendChild(MakeButton("Next", CanGoNextProperty, (w, e) => { w.Next?.Invoke(w, e); return 1; }));
            buttons.AppendChild(MakeButton("Finish", IsLastPageProperty, (w, e) => { w.Finish?.Invoke(w, e); return 0; }));
            buttons.AppendChild(MakeButton("Cancel", null, (w, e) => { w.Cancel?.Invoke(w, e); return 0; }));
            var page = new FrameworkElementFactory(typeof(ContentPresenter));
            page.SetBinding(ContentPresenter.ContentProperty, new Binding("CurrentPage") { RelativeSource = RelativeSource.TemplatedParent });
            var root = new FrameworkElementFactory(typeof(DockPanel));
            root.AppendChild(buttons);
            root.AppendChild(page);
            Template = new ControlTemplate(typeof(Wizard)) { VisualTree = root };
        }

        /// <summary>The index of the page shown.</summary>
        public int SelectedIndex
        {
            get => (int)GetValue(SelectedIndexProperty);
            set => SetValue(SelectedIndexProperty, value);
        }

        public event CancelEventHandler Back;
        public event CancelEventHandler Next;
        public event CancelEventHandler Finish;
        public event CancelEventHandler Cancel;

        delegate int Step(Wizard wizard, CancelEventArgs e);

        static FrameworkElementFactory MakeButton(string text, DependencyProperty enabledBy, Step step)
        {
            var button = new FrameworkElementFactory(typeof(Button));
            button.SetValue(ContentControl.ContentProperty, text);
            button.SetValue(MinWidthProperty, 75.0);
            button.SetValue(MarginProperty, new Thickness(4));
            if (enabledBy != null)
                button.SetBinding(IsEnabledProperty, new Binding(enabledBy.Name) { RelativeSource = RelativeSource.TemplatedParent });
            button.AddHandler(ButtonBase.ClickEvent, new RoutedEventHandler((sender, args) =>
            {
                var wizard = (Wizard)((FrameworkElement)sender).TemplatedParent;
                var e = new CancelEventArgs();
                int move = step(wizard, e);
                if (!e.Cancel && move != 0)
                    wizard.SelectedIndex += move;
            }));
            return button;
        }

        protected override void OnItemsChanged(System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            base.OnItemsChanged(e);
            ShowPage();
        }

        void ShowPage()
        {
            int index = SelectedIndex;
            SetValue(CurrentPageProperty, index >= 0 && index < Items.Count ? Items[index] : null);
            SetValue(CanGoBackProperty, index > 0);
            SetValue(CanGoNextProperty, index < Items.Count - 1);
            SetValue(IsLastPageProperty, index == Items.Count - 1);
        }
    }
}
