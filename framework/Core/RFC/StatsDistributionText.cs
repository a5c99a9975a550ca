using System.Globalization;

namespace RFC
{
    public static class StatsDistributionText
    {
        /// <summary>The distribution and its spread in one line each, as the statistics buttons' tooltips show them.</summary>
        public static string get_tooltip_string(this StatsDistribution d)
        {
            var c = CultureInfo.CurrentCulture;
            string text = string.Format(c, "Distribution: {0}", d.dist);
            if (d.dist == StatsDistribution.StatsDistributionType.Fixed)
                return text;
            if (d.dist != StatsDistribution.StatsDistributionType.Uniform)
                text += string.Format(c, "\nStandard deviation: {0:G6}", d.stdv);
            return text + string.Format(c, "\nRelative minimum: {0:G6}\nRelative maximum: {1:G6}", d.relative_min, d.relative_max);
        }
    }
}
