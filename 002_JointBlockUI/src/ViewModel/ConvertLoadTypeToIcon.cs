/*
 * Converts a LoadType value into an icon image for WPF bindings: uniform and magnitude-vs-position
 * loads get their entity icons, and any other type loads the placeholder icon path.
 */
using RFC;
using static RFC.LoadConditions;
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media.Imaging;

namespace JointBlock_UI.ViewModel
{
    public class ConvertLoadTypeToIcon : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string placeholder = "../Icons/null.ico";

            // A null value returns the placeholder path as a string rather than a BitmapImage.
            if (value == null)
            {
                return placeholder;
            }

            LoadType loadType = (LoadType)value;

            string iconSource = loadType switch
            {
                LoadType.UNIFORM => "/CADApplication;component/Icons/entities/uniform_load.ico",
                LoadType.MAGNITUDE_VS_POSITION => "/CADApplication;component/Icons/entities/linear_load.ico",
                _ => placeholder
            };

            return new BitmapImage(new Uri(iconSource, UriKind.Relative));
        }

        /// <summary>
        /// Back-conversion is not supported; it always returns null.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
