using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using devDept.Geometry;

namespace RFC.UserInterface
{
    /// <summary>
    /// A point as "x, y, z" text in shown coordinates (the model's plus Offset) and back; text that isn't three
    /// numbers leaves the point as it was.
    /// </summary>
    public class PointStringConverter : IValueConverter
    {
        public Point3D Offset { get; set; } = new Point3D(0, 0, 0);

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is Point3D p))
                return "";
            return string.Format(culture, "{0:G6}, {1:G6}, {2:G6}", p.X + Offset.X, p.Y + Offset.Y, p.Z + Offset.Z);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string[] parts = (value as string ?? "").Split(new[] { ',', ';', ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            var numbers = parts.Select(s => double.TryParse(s, NumberStyles.Float, culture, out double d) ? d : double.NaN).ToArray();
            if (numbers.Length != 3 || numbers.Any(double.IsNaN))
                return Binding.DoNothing;
            return new Point3D(numbers[0] - Offset.X, numbers[1] - Offset.Y, numbers[2] - Offset.Z);
        }
    }
}
