/*
 * Holds the bolt property control, which only loads its XAML. It also holds a one-way converter
 * that shows a placeholder when a manufacturer library name is blank.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using RFC.Manufacturer.SupportLibraries;

namespace JointBlock_UI.View
{
    public class ManufacturerLibraryTextConverter : System.Windows.Data.IValueConverter
    {
        /// <summary>
        /// Any value that is not a string also counts as blank, because the as-cast yields null.
        /// For example, null, "" and "  " all show NONE_SELECTED, and "LibA" passes through
        /// unchanged.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter,System.Globalization.CultureInfo culture)
        {
            bool valueIsNull = string.IsNullOrWhiteSpace(value as string);
            if (valueIsNull)
                return CommonTypesDefinitions.NONE_SELECTED;
            else
                return value;
        }

        /// <summary>
        /// One-way only: writing back through this converter throws.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
    /// <summary>
    /// Interaction logic for BoltPropertyUC.xaml
    /// </summary>
    public partial class BoltPropertyUC : UserControl
    {
        public BoltPropertyUC()
        {
            InitializeComponent();
        }
    }
}
