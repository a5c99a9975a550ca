namespace RFC
{
    /// <summary>
    /// A random variable: its distribution, mean and standard deviation, truncated to
    /// mean − relative_min .. mean + relative_max.
    /// </summary>
    public class StatsDistribution
    {
        /// <summary>Numbered as the exports' distribution codes; a fixed value has no distribution.</summary>
        public enum StatsDistributionType
        {
            PROPERTY_STATS_DIST_NONE = 1,
            Fixed = PROPERTY_STATS_DIST_NONE,
            Normal = 2,
            Uniform = 3,
            Triangular = 4,
            Beta = 5,
            Exponential = 6,
            LogNormal = 7,
            Gamma = 8
        }

        public double mean;
        public StatsDistributionType dist = StatsDistributionType.Fixed;
        public double stdv;
        public double relative_min;
        public double relative_max;

        /// <summary>The member this variable stands for, on its owner (for labels and ranges in the editor).</summary>
        public string prop_name;
        public object backing_class;
        public Unit.UnitType unitType = Unit.UnitType.DIMENSIONLESS;
        /// <summary>The range the variable's member allows (from its DisplayProperty), for the editor.</summary>
        public double rangeMin = double.NegativeInfinity;
        public double rangeMax = double.PositiveInfinity;

        public StatsDistribution() { }

        public StatsDistribution(double mean, bool relative)
        {
            set_all_values(mean, StatsDistributionType.Fixed, 0, 0, 0, relative);
        }

        public StatsDistribution(StatsDistribution other)
        {
            set_all_values(other.mean, other.dist, other.stdv, other.relative_min, other.relative_max, true);
        }

        /// <summary>With relative false, min and max are absolute bounds and are stored relative to the mean.</summary>
        public void set_all_values(double mean, StatsDistributionType dist, double stdv, double min, double max, bool relative)
        {
            this.mean = mean;
            this.dist = dist;
            this.stdv = stdv;
            relative_min = relative ? min : mean - min;
            relative_max = relative ? max : max - mean;
        }

        /// <summary>Takes the other's distribution values; the member it stands for stays.</summary>
        public void CopyFrom(StatsDistribution other)
        {
            set_all_values(other.mean, other.dist, other.stdv, other.relative_min, other.relative_max, true);
        }

        public bool IsEqualTo(StatsDistribution other) =>
            mean == other.mean && dist == other.dist && stdv == other.stdv && relative_min == other.relative_min && relative_max == other.relative_max;
    }
}
