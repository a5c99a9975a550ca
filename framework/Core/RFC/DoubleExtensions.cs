using System;

namespace RFC
{
    public static class DoubleExtensions
    {
        public static double ToDegrees(this double radians) => radians * 180.0 / Math.PI;

        public static double ToRadians(this double degrees) => degrees * Math.PI / 180.0;

        public static bool IsNaN(this double value) => double.IsNaN(value);
    }
}
