// The load wizard's small dialogs and helpers of the maker's framework: plain WPF windows built in code.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Forms.Integration;
using devDept.Eyeshot;
using devDept.Eyeshot.Labels;
using RFC.UserInterface;

namespace RFC
{
    /// <summary>Edits the sketch point (anchor) put at the shape's position; a copy of the wizard's parameters.</summary>
    public class BasepointWindow : ModelessWindow
    {
        public BasepointWindow(Window parent, BCApplicationWizardParameters parameters) : base(parent, true)
        {
            params_ = parameters;
            Title = "Basepoint";
            SizeToContent = SizeToContent.WidthAndHeight;
            ResizeMode = ResizeMode.NoResize;
            var custom = new CheckBox { Content = "Custom basepoint", Margin = new Thickness(0, 0, 0, 4) };
            custom.SetBinding(System.Windows.Controls.Primitives.ToggleButton.IsCheckedProperty, new Binding(nameof(params_.is_custom_anchor)) { Source = params_, Mode = BindingMode.TwoWay });
            var rows = new StackPanel
            {
                Children =
                {
                    custom,
                    DialogParts.Row("U:", DialogParts.Bound(params_, nameof(params_.anchor_x))),
                    DialogParts.Row("V:", DialogParts.Bound(params_, nameof(params_.anchor_y)))
                }
            };
            Content = DialogParts.Body(rows, DialogParts.OkCancel(this));
        }

        public BCApplicationWizardParameters params_ { get; }
    }

    /// <summary>The wizard's advanced settings: whether faces only grazed at another face's edge still count as covered (spill).</summary>
    public class BCGeometryApplicationAdvancedSettings : ModelessWindow
    {
        public BCGeometryApplicationAdvancedSettings(Window parent) : base(parent, true)
        {
            Title = "Advanced Settings";
            SizeToContent = SizeToContent.WidthAndHeight;
            ResizeMode = ResizeMode.NoResize;
            var box = new CheckBox { Content = "Spill over face edges", Margin = new Thickness(0, 0, 0, 4) };
            box.SetBinding(System.Windows.Controls.Primitives.ToggleButton.IsCheckedProperty, new Binding(nameof(spill)) { Source = this, Mode = BindingMode.TwoWay });
            Content = DialogParts.Body(box, DialogParts.OkCancel(this));
        }

        public bool spill { get; set; }
    }

    public static class DialogUtilities
    {
        /// <summary>Takes the WinForms viewport out of its host and disposes both.</summary>
        public static void CleanupWinformsViewport(ref WindowsFormsHost host, System.Windows.Forms.Control viewport)
        {
            if (host != null)
            {
                host.Child = null;
                host.Dispose();
                host = null;
            }
            viewport?.Dispose();
        }
    }
}

namespace Render
{
    public partial class GeneralViewportLayout
    {
        public LabelCollection Labels { get; } = new LabelCollection();
    }
}

namespace RFC.UserInterface
{
    public partial class RFCDataGrid
    {
        /// <summary>A click on a cell starts editing it at once.</summary>
        public bool CanSingleClickEdit { get; set; } = true;
    }
}
