using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

namespace RFC.UserInterface
{
    /// <summary>Shows an enum value by its description, and reads a description back as the value (for lists of descriptions).</summary>
    public class EnumStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
            value is Enum e ? EnumViewConverter.GetEnumDescription(e) : value;

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is string text) || !targetType.IsEnum)
                return Binding.DoNothing;
            object match = Enum.GetValues(targetType).Cast<Enum>().FirstOrDefault(v => EnumViewConverter.GetEnumDescription(v) == text);
            return match ?? Binding.DoNothing;
        }
    }
}

namespace RFC.UserInterface
{
    public static class ComponentModelUtilities
    {
        /// <summary>The display name a member declares ([DisplayName]), else its name.</summary>
        public static string GetPropertyDisplayName(object descriptor) => (descriptor as System.ComponentModel.PropertyDescriptor)?.DisplayName;
    }
}
