using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace RFC.UserInterface
{
    /// <summary>A value box that tells its unit (as its tooltip) once ObtainUnit is called with Units and UnitType set.</summary>
    public class UnitTextBox : ValidatedTextBox
    {
        public static readonly DependencyProperty UnitsProperty = DependencyProperty.Register(nameof(Units), typeof(Units), typeof(UnitTextBox));

        public Units Units
        {
            get => (Units)GetValue(UnitsProperty);
            set => SetValue(UnitsProperty, value);
        }

        public Unit.UnitType UnitType { get; set; } = Unit.UnitType.DIMENSIONLESS;

        /// <summary>Shows the unit of the value in the project's units.</summary>
        public void ObtainUnit()
        {
            if (Units != null)
                ToolTip = Units.GetUnitString(UnitType, Units);
        }
    }

    /// <summary>An enum value as its position in a list (a combo box's SelectedIndex) and back.</summary>
    public class EnumIndexConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => value is Enum ? System.Convert.ToInt32(value) : -1;

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) =>
            value is int i && i >= 0 && targetType.IsEnum ? Enum.ToObject(targetType, i) : Binding.DoNothing;
    }

    /// <summary>Whether an enum value is the one the parameter names (a radio button's IsChecked), and, once checked, that value back.</summary>
    public class EnumBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => value is Enum && value.ToString() == parameter as string;

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) =>
            value is true && targetType.IsEnum ? Enum.Parse(targetType, (string)parameter) : Binding.DoNothing;
    }
}
