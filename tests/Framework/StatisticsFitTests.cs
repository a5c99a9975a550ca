/*
 * Fills RFC.Statistics with known samples and checks its mean, its standard deviation and the
 * distribution type its fit picks, including when a dictionary restricts the choice. The theory
 * draws samples from exact quantiles of a normal or triangular distribution, so the fit should
 * recover that type.
 */
using System.Collections.Generic;
using System.Linq;
using MathNet.Numerics.Distributions;
using RFC;
using Xunit;
using static RFC.StatsDistribution;

namespace Tests.Framework
{
    /// <summary>The sample statistics and best-fit distribution that the charts' footers and reliability index use.</summary>
    public class StatisticsFitTests
    {
        static RFC.Statistics WithData(IEnumerable<double> data)
        {
            var stats = new RFC.Statistics(true, true, 10116);
            stats.data += data.ToList();
            return stats;
        }

        [Fact]
        public void EvenlySpreadDataFitsUniform()
        {
            var stats = WithData(new[] { 0, 0.25, 0.5, 0.75, 1 });
            Assert.Equal(0.5, stats.mean, 12);
            // Squared deviations from 0.5 are 0.25, 0.0625, 0, 0.0625 and 0.25, which sum to
            // 0.625. Dividing by n − 1 = 4 gives 0.15625, so std_dev is the sample form.
            Assert.Equal(System.Math.Sqrt(0.15625), stats.std_dev, 12);

            var dist = new StatsDistribution();
            stats.fit_distribution_to_data(ref dist, null);

            Assert.Equal(StatsDistributionType.Uniform, dist.dist);
            // Both equal the 0.5 gap between the mean and the lowest (0) and highest (1) values.
            Assert.Equal(0.5, dist.relative_min, 12);
            Assert.Equal(0.5, dist.relative_max, 12);
        }

        [Theory]
        [InlineData(StatsDistributionType.Normal)]
        [InlineData(StatsDistributionType.Triangular)]
        public void QuantilesOfADistributionFitIt(StatsDistributionType type)
        {
            const int n = 400;
            System.Func<double, double> inv = type == StatsDistributionType.Normal ? new Normal(10, 2).InverseCumulativeDistribution
                : (System.Func<double, double>)new Triangular(0, 10, 2).InverseCumulativeDistribution;
            // (i + 0.5)/n takes the midpoints of n equal probability bins. This avoids
            // probabilities 0 and 1, where the normal's inverse CDF is infinite.
            var stats = WithData(Enumerable.Range(0, n).Select(i => inv((i + 0.5) / n)));

            var dist = new StatsDistribution();
            stats.fit_distribution_to_data(ref dist, null);
            Assert.Equal(type, dist.dist);

            // With Uniform set to true and the sample's own type set to false, the fit reports
            // Uniform.
            stats.fit_distribution_to_data(ref dist, new Dictionary<StatsDistributionType, bool> { [StatsDistributionType.Uniform] = true, [type] = false });
            Assert.Equal(StatsDistributionType.Uniform, dist.dist);
        }
    }
}
