/*
 * Lets the user set a material's intact compressive strength, either by picking a preset strength
 * class with a radio button or by stepping a spinner. The constructor sets itself as the data
 * context, builds the XAML controls, then labels each radio button with its strength range
 * converted from the MN unit system into the project's units. Checking a radio button writes a
 * converted value from that class into the spinner. The spinner starts from the model's current
 * strength when it loads. The Okay handler parses the spinner text back into the
 * GeneralizedHoekBrownStrength.
 */
using JointBlock_Model;
using RFC;
using RFC.UserInterface;
using System;
using System.Windows;

namespace JointBlock_UI.View
{
    /// <summary>
    /// Interaction logic for IntactUniaxialCompressiveStrengthWindow.xaml
    /// </summary>
    public partial class IntactUniaxialCompressiveStrengthWindow : ModelessWindow
    {
        public GeneralizedHoekBrownStrength materialStrength { get; set; }
        public Units Units { get; set; }

        public IntactUniaxialCompressiveStrengthWindow(System.Windows.Window parent, GeneralizedHoekBrownStrength _materialStrength,Units units) : base(parent, true)
        {
            materialStrength = _materialStrength;
            Units = units;
            this.DataContext = this;
            InitializeComponent();
            // This must come after InitializeComponent, because the named radio buttons it labels
            // are only assigned there.
            ConvertStrengthOnButtonBasedOnUnits(units);
        }
        private void ConvertStrengthOnButtonBasedOnUnits(Units units)
        {
            // The literal strengths below are given in this MN-system unit set and converted into
            // the units passed in.
            Units MPaUnits = new Units();
            MPaUnits.Unit_System = Units.UnitSystem.MN;
            double firstStrengthValue = 0;
            double secondStrengthValue = 0;
            // Before conversion the labels read >250, 100-250, 50-100, 25-50, 5-25, 1-5 and
            // 0.25-1.
            firstStrengthValue = Units.SpecialConversions(250, MPaUnits, units, Unit.UnitType.PRESSURE, 3);
            R250000.Content = ">" + firstStrengthValue.ToString("F1");
            secondStrengthValue = Units.SpecialConversions(100, MPaUnits, units, Unit.UnitType.PRESSURE, 3);
            R175000.Content = secondStrengthValue.ToString("F1") + "-" + firstStrengthValue.ToString("F1");
            // Each range's upper bound is the previous range's lower bound, so the lower value is
            // carried forward before the next conversion.
            firstStrengthValue = secondStrengthValue;

            secondStrengthValue = Units.SpecialConversions(50, MPaUnits, units, Unit.UnitType.PRESSURE, 3);
            R75000.Content = secondStrengthValue.ToString("F1") + "-" + firstStrengthValue.ToString("F1");
            firstStrengthValue = secondStrengthValue;
            secondStrengthValue = Units.SpecialConversions(25, MPaUnits, units, Unit.UnitType.PRESSURE, 3);
            R35000.Content = secondStrengthValue.ToString("F1") + "-" + firstStrengthValue.ToString("F1");
            firstStrengthValue = secondStrengthValue;
            secondStrengthValue = Units.SpecialConversions(5, MPaUnits, units, Unit.UnitType.PRESSURE, 3);
            R15000.Content = secondStrengthValue.ToString("F1") + "-" + firstStrengthValue.ToString("F1");
            firstStrengthValue = secondStrengthValue;
            secondStrengthValue = Units.SpecialConversions(1, MPaUnits, units, Unit.UnitType.PRESSURE, 3);
            R3000.Content = secondStrengthValue.ToString("F1") + "-" + firstStrengthValue.ToString("F1");
            firstStrengthValue = secondStrengthValue;

            secondStrengthValue = Units.SpecialConversions(0.25, MPaUnits, units, Unit.UnitType.PRESSURE, 3);
            R600.Content = secondStrengthValue.ToString("F1") + "-" + firstStrengthValue.ToString("F1");
        }
        /// <summary>
        /// Maps the checked button to a value inside its range (250, 175, 75, 35, 15, 3 or 0.6,
        /// before conversion) and converts it with the Units property. A sender that matches no
        /// button leaves output at 0, so the spinner shows "0.0".
        /// </summary>
        private void RadioButtonChecked(object sender, EventArgs args)
        {
            double output= 0;
            Units MPaUnits = new Units();
            MPaUnits.Unit_System = Units.UnitSystem.MN;
            if (sender.Equals(R250000))
            {
                output = Units.SpecialConversions(250, MPaUnits, Units, Unit.UnitType.PRESSURE, 3);
            }
            else if (sender.Equals(R175000))
            {
                output = Units.SpecialConversions(175, MPaUnits, Units, Unit.UnitType.PRESSURE, 3);
            }
            else if (sender.Equals(R75000))
            {
                output = Units.SpecialConversions(75, MPaUnits, Units, Unit.UnitType.PRESSURE, 3);
            }
            else if (sender.Equals(R35000))
            {
                output = Units.SpecialConversions(35, MPaUnits, Units, Unit.UnitType.PRESSURE, 3);
            }
            else if (sender.Equals(R15000))
            {
                output = Units.SpecialConversions(15, MPaUnits, Units, Unit.UnitType.PRESSURE, 3);
            }
            else if (sender.Equals(R3000))
            {
                output = Units.SpecialConversions(3, MPaUnits, Units, Unit.UnitType.PRESSURE, 3);
            }
            else if (sender.Equals(R600))
            {
                output = Units.SpecialConversions(0.6, MPaUnits, Units, Unit.UnitType.PRESSURE, 3);
            }
            ICSSpinner.Content = output.ToString("F1");
        }
        /// <summary>
        /// Called when the strength spinner is changed.
        /// Manage the value of the strength to be within bounds.
        /// </summary>
        /// <param name="sender">The spinner.</param>
        /// <param name="e">The spinner click.</param>
        private void ICSSpinned(object sender, Xceed.Wpf.Toolkit.SpinEventArgs e)
        {
            var spinControl = (Xceed.Wpf.Toolkit.ButtonSpinner)sender;
            double increment = 1.0;
            double max = double.MaxValue;
            double min = 1.0;
            double value = string.IsNullOrEmpty(spinControl.Content.ToString()) ? 0 : System.Convert.ToDouble(spinControl.Content.ToString());

            // The step is 1 in either direction and the minimum is 1. For example, "0.6" stepped
            // down gives -0.4, which is clamped to 1, while stepped up it gives 1.6.
            if (e.Direction == Xceed.Wpf.Toolkit.SpinDirection.Increase)
                value += increment;
            else
                value -= increment;

            // Clamp value between the minimum and maximum
            if (value > max)
                value = max;
            else if (value < min)
                value = min;

            // Plain ToString gives full precision here, unlike the one-decimal text that the radio
            // buttons write.
            spinControl.Content = value.ToString();
        }

        /// <summary>
        /// If the spinner text cannot be converted, the exception is caught and the model keeps its
        /// previous strength. Okay() is called in both cases.
        /// </summary>
        private void myOkayButtonHandler(object sender, EventArgs e)
        {
            var spinControl = ICSSpinner;
            try
            {
                materialStrength.IntactCompressiveStrength = System.Convert.ToDouble(spinControl.Content);
                Console.WriteLine("Okay is okay");
            }
            catch (Exception exception)
            {
                string exceptionMessage = exception.Message;
            }
            Okay();
        }
        /// <summary>
        /// Fills the spinner with the model's current strength, so editing starts from the existing
        /// value rather than from an empty spinner.
        /// </summary>
        private void SpinnerLoaded(object sender, EventArgs args)
        {
            var spinControl = ICSSpinner;
            try
            {
                spinControl.Content = System.Convert.ToString(materialStrength.IntactCompressiveStrength);
                Console.WriteLine("Okay is okay");
            }
            catch (Exception exception)
            {
                string exceptionMessage = exception.Message;
            }
        }
    }
}
