using System;
using System.Collections.Generic;
using System.Linq;
using KinematicEngine.Data;
using RFC;

namespace KinematicEngine.Statistics
{
    public enum eSamplingMethod
    {
        LatinHyperCube = 0,
        MonteCarlo = 1,
    }

    /// <summary>Marks a property that may be given a statistical distribution and is recorded per sample.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class RandomVariableAttribute : Attribute
    {
    }

    /// <summary>The distributions of an object's random variables, by property name.</summary>
    public class StatsMapHandler : Dictionary<string, StatsDistribution>
    {
        public StatsDistribution GetStatsDistribution(string propertyName) =>
            TryGetValue(propertyName, out var d) ? d : null;
    }

    /// <summary>An input object whose random variables may have distributions.</summary>
    public abstract class StatsMapObject
    {
        private readonly StatsMapHandler _statsMapHandler;

        protected StatsMapObject(StatsMapHandler statsMapHandler)
        {
            _statsMapHandler = statsMapHandler;
        }

        /// <summary>The distribution of the named property, or null when it is fixed.</summary>
        public StatsDistribution GetStatsDistribution(string propertyName) => _statsMapHandler?.GetStatsDistribution(propertyName);
    }

    /// <summary>Sampled values of one input; AnyStats tells whether any of them varies.</summary>
    public class ProbProperty
    {
        public bool AnyStats { get; protected set; }
    }

    /// <summary>Draws the sample values of random variables through the RFC statistics.</summary>
    public class ProbPropertyHelper
    {
        private const int SEED = 1;
        private readonly RFC.Statistics _statistics;

        /// <param name="pseudoRandom">True: a fixed seed, so runs repeat; false: seeded from the clock.</param>
        /// <param name="randAlgorithm">True: Mersenne Twister; false: the system generator.</param>
        public ProbPropertyHelper(bool pseudoRandom, bool randAlgorithm)
        {
            _statistics = new RFC.Statistics(pseudoRandom, randAlgorithm, SEED);
        }

        /// <summary>
        /// numSamples values of a variable whose mean is the given value and whose spread is the distribution's
        /// (relative to that mean); the mean repeated when there is no distribution.
        /// </summary>
        public IList<double> GetStatsValues(out bool anyStats, StatsDistribution distribution, double mean, eSamplingMethod samplingMethod, int numSamples)
        {
            anyStats = distribution != null && distribution.dist != StatsDistribution.StatsDistributionType.Fixed;
            if (!anyStats)
                return Enumerable.Repeat(mean, numSamples).ToList();
            var d = new StatsDistribution(distribution) { mean = mean };
            return samplingMethod == eSamplingMethod.LatinHyperCube
                ? _statistics.get_latin_samples(d, numSamples)
                : _statistics.get_montecarlo_samples(d, numSamples);
        }

        public static double GetSampleValue(IList<double> values, int sampleNum) => values[sampleNum];

        /// <summary>The first property of each property ID; properties with no ID are left out.</summary>
        public static IEnumerable<TProp> GetDistinctJointPropIDs<TProp, TShearStrength, TWaterPressure>(IEnumerable<TProp> jointProperties)
            where TProp : JointShearStrengthProperty<TShearStrength, TWaterPressure>
            where TShearStrength : IJointShearStrength
            where TWaterPressure : IJointWaterPressure
        {
            return jointProperties.Where(p => p.PropertyID != null).GroupBy(p => p.PropertyID).Select(g => g.First()).ToList();
        }
    }
}
