// The pickers of the Hoek-Brown inputs (GSI, mi, D) that the material strength editors open.
using System.Windows;

namespace RFC
{
    /// <summary>A value of a rock-mass input, typed in and checked against its range.</summary>
    public class RockMassValueWindow : UserInterface.ModelessWindow
    {
        private readonly double _min, _max;

        public RockMassValueWindow(Window parent, string title, string label, double value, double min, double max) : base(parent, true)
        {
            Title = title;
            SizeToContent = SizeToContent.WidthAndHeight;
            ResizeMode = ResizeMode.NoResize;
            Value = value;
            _min = min;
            _max = max;
            Content = DialogParts.Body(DialogParts.Row(label, DialogParts.Bound(this, nameof(Value))), DialogParts.OkCancel(this));
        }

        public double Value { get; set; }

        public override bool ValidateParameters()
        {
            if (Value >= _min && Value <= _max)
                return true;
            MessageBox.Show(this, $"The value must lie between {_min} and {_max}.", Title);
            return false;
        }
    }

    /// <summary>Opens the pickers for GSI (0-100), the intact rock constant mi (1-50) and the disturbance factor D (0-1); the value is kept on cancel.</summary>
    public static class BaseMaterialStrengthPropertySubDialogLauncher
    {
        public static double GSIpickerLaunch(double gsi, Window parent) => Pick(parent, "Geological Strength Index", "GSI:", gsi, 0, 100);

        public static double MIpickerLaunch(double mi, Window parent) => Pick(parent, "Intact Rock Constant", "mi:", mi, 1, 50);

        public static double DpickerLaunch(double d, Window parent) => Pick(parent, "Disturbance Factor", "D:", d, 0, 1);

        /// <summary>The picker of the member named (GSI, IntactRockConstantMI or DisturbanceFactorD); another member keeps its value.</summary>
        public static double PickListLaunch(string memberName, double value, Window parent) =>
            memberName == "GSI" ? GSIpickerLaunch(value, parent)
            : memberName == "IntactRockConstantMI" ? MIpickerLaunch(value, parent)
            : memberName == "DisturbanceFactorD" ? DpickerLaunch(value, parent)
            : value;

        private static double Pick(Window parent, string title, string label, double value, double min, double max)
        {
            var window = new RockMassValueWindow(parent, title, label, value, min, max);
            window.ShowDialog();
            return window.ModelessResult ? window.Value : value;
        }
    }
}
