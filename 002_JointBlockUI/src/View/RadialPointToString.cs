/*
 * Turns a bound drill point into a label: "Drill Point: None" when the value is null or not a
 * Point3D, otherwise "Drill point:".
 */
using devDept.Geometry;
using System;
using System.Globalization;
using System.Windows.Data;

namespace JointBlock_UI.View
{
	class RadialPointToString : IValueConverter
	{
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {

            if (value as Point3D == null)
            {
                return "Drill Point: None";
            }
            else
            {
                return "Drill point:";
            }
        }

        /// <summary>
        /// Throws, so the converter works only on one-way bindings.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
