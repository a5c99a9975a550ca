using System;
using System.Text;

namespace CM2Util
{
    /// <summary>Tolerances of the arrangement: relative to the model's size, or absolute (UsePrecision), capped by MaxTol.</summary>
    public class IntersectSettings
    {
        public enum ToleranceOptions { Relative, UsePrecision }

        public ToleranceOptions ToleranceOption { get; set; } = ToleranceOptions.Relative;
        public double Tol { get; set; } = 1e-6;
        public double MaxTol { get; set; } = double.MaxValue;
        /// <summary>False skips the intersection: the input goes through unsplit.</summary>
        public bool Run { get; set; } = true;

        public IntersectSettings() { }

        public IntersectSettings(IntersectSettings other) => Copy(other);

        public void Copy(IntersectSettings other)
        {
            ToleranceOption = other.ToleranceOption;
            Tol = other.Tol;
            MaxTol = other.MaxTol;
            Run = other.Run;
        }

        /// <summary>The absolute tolerance for a model whose bounding-box diagonal is size.</summary>
        internal double Absolute(double size) =>
            Math.Max(Math.Min(ToleranceOption == ToleranceOptions.UsePrecision ? Tol : Tol * size, MaxTol), 1e-12 * Math.Max(size, 1));
    }

    /// <summary>Collects the progress messages of a run.</summary>
    public class Messenger
    {
        readonly StringBuilder _log = new StringBuilder();

        public void Update(string message) => _log.Append(message);

        public override string ToString() => _log.ToString();
    }
}
