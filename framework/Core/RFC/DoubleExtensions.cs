using System;

namespace RFC
{
    public static class DoubleExtensions
    {
        public static double ToDegrees(this double radians) => radians * 180.0 / Math.PI;

        public static double ToRadians(this double degrees) => degrees * Math.PI / 180.0;

        public static bool IsNaN(this double value) => double.IsNaN(value);

        /// <summary>Equal within a tolerance relative to the larger magnitude (absolute below 1).</summary>
        public static bool IsEqualTo(this double a, double b, double tolerance = 1e-9) =>
            Math.Abs(a - b) <= tolerance * Math.Max(1.0, Math.Max(Math.Abs(a), Math.Abs(b)));
    }
}
