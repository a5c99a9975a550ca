using System;
using System.Collections.Generic;
using System.Linq;
using MathNet.Numerics.Distributions;
using MathNet.Numerics.Random;
using static RFC.StatsDistribution;

namespace RFC
{
    /// <summary>
    /// Draws samples of a <see cref="StatsDistribution"/> and Fisher-distributed poles. Each instance
    /// owns its generator, so a seeded instance repeats its draws in the same call order. It also holds a
    /// set of data points, gives their statistics and fits a distribution to them.
    /// </summary>
    public class Statistics
    {
        private readonly Random m_random;
        private List<double> m_data = new List<double>();

        /// <param name="pseudoRandom">True: seeded with <paramref name="seed"/>; false: seeded from the clock.</param>
        /// <param name="randAlgorithm">True: Mersenne Twister; false: the system generator.</param>
        public Statistics(bool pseudoRandom, bool randAlgorithm, int seed)
        {
            if (!pseudoRandom)
                seed = RandomSeed.Robust();
            m_random = randAlgorithm ? new MersenneTwister(seed, false) : new Random(seed);
        }

        /// <summary>Latin hypercube: one draw in each of n equal probability strata, in random order.</summary>
        public double[] get_latin_samples(StatsDistribution distribution, int n)
        {
            var samples = new double[n];
            for (int i = 0; i < n; i++)
                samples[i] = (i + m_random.NextDouble()) / n;
            for (int i = n - 1; i > 0; i--)
            {
                int j = m_random.Next(i + 1);
                (samples[i], samples[j]) = (samples[j], samples[i]);
            }
            return Map(distribution, samples);
        }

        /// <summary>Monte Carlo: n independent draws.</summary>
        public double[] get_montecarlo_samples(StatsDistribution distribution, int n)
        {
            var samples = new double[n];
            for (int i = 0; i < n; i++)
                samples[i] = m_random.NextDouble();
            return Map(distribution, samples);
        }

        /// <summary>
        /// Draws a plane orientation (dip 0–90, dip direction 0–360, degrees) whose pole follows a Fisher
        /// distribution about the mean plane's pole. useK 1: value is K; otherwise value is the angular
        /// standard deviation in degrees, K = (81 / value)².
        /// </summary>
        public void generate_fisher_pole(double meanDip, double meanDipDirection, int useK, double value, ref double dip, ref double dipDirection)
        {
            double k = useK == 1 ? value : 81.0 * 81.0 / (value * value);
            double u = 1 - m_random.NextDouble();
            double cosT = k > 1e-8 ? 1 + Math.Log(u + (1 - u) * Math.Exp(-2 * k)) / k : 2 * u - 1;
            cosT = Math.Max(-1, Math.Min(1, cosT));
            double sinT = Math.Sqrt(1 - cosT * cosT), phi = 2 * Math.PI * m_random.NextDouble();

            double d = meanDip.ToRadians(), a = meanDipDirection.ToRadians();
            // Mean pole n (upward normal, x east, y north, z up) and two unit vectors across it.
            double[] n = { Math.Sin(d) * Math.Sin(a), Math.Sin(d) * Math.Cos(a), Math.Cos(d) };
            double[] e1 = { Math.Cos(d) * Math.Sin(a), Math.Cos(d) * Math.Cos(a), -Math.Sin(d) };
            double[] e2 = { Math.Cos(a), -Math.Sin(a), 0 };
            var p = new double[3];
            for (int i = 0; i < 3; i++)
                p[i] = cosT * n[i] + sinT * (Math.Cos(phi) * e1[i] + Math.Sin(phi) * e2[i]);
            if (p[2] < 0)
                for (int i = 0; i < 3; i++) p[i] = -p[i];

            dip = Math.Acos(Math.Min(1, p[2])).ToDegrees();
            dipDirection = Math.Atan2(p[0], p[1]).ToDegrees();
            if (dipDirection < 0) dipDirection += 360;
        }

        /// <summary>The data points; <c>data += values</c> adds values to them.</summary>
        public StatsDataRange data
        {
            get => new StatsDataRange(m_data);
            set => m_data = value.Values;
        }

        /// <param name="recompute">Kept for the callers; the statistics are worked out whenever they are read.</param>
        public void add_data_point(double value, bool recompute) => m_data.Add(value);

        public int num_data => m_data.Count;
        public double mean => m_data.Count == 0 ? 0 : m_data.Average();
        /// <summary>The sample standard deviation (n − 1); 0 for fewer than two points.</summary>
        public double std_dev => m_data.Count < 2 ? 0 : MathNet.Numerics.Statistics.Statistics.StandardDeviation(m_data);
        public double min => m_data.Count == 0 ? 0 : m_data.Min();
        public double max => m_data.Count == 0 ? 0 : m_data.Max();

        public static string get_formatted_string(double value, string displayFormat) => value.ToString(displayFormat);

        /// <summary>
        /// Sets dist to the distribution that fits the data best, among the selected types (all when
        /// selectedDistributions is null): each is fitted by its moments (Triangular: the mode 3·mean − min − max),
        /// truncated to the data's min .. max, and the one with the least Cramér–von Mises statistic
        /// Σ (F(xᵢ) − (2i + 1)/2n)² wins. Data without spread gives a Fixed distribution at the mean.
        /// </summary>
        public void fit_distribution_to_data(ref StatsDistribution dist, Dictionary<StatsDistributionType, bool> selectedDistributions)
        {
            double m = mean, sd = std_dev, lo = min, hi = max;
            dist.set_all_values(m, StatsDistributionType.Fixed, sd, lo, hi, false);
            var sorted = m_data.OrderBy(x => x).ToList();
            double best = double.MaxValue;
            foreach (StatsDistributionType type in Enum.GetValues(typeof(StatsDistributionType)))
            {
                if (type == StatsDistributionType.Fixed || (selectedDistributions != null && !(selectedDistributions.TryGetValue(type, out bool on) && on)))
                    continue;
                var candidate = new StatsDistribution();
                double centre = type == StatsDistributionType.Triangular ? Math.Max(lo, Math.Min(hi, 3 * m - lo - hi)) : m;
                candidate.set_all_values(centre, type, sd, lo, hi, false);
                if (!Functions(candidate, out var cdf, out _))
                    continue;
                double flo = cdf(lo), span = cdf(hi) - flo, w2 = 0;
                if (!(span > 0))
                    continue;
                for (int i = 0; i < sorted.Count; i++)
                {
                    double d = (cdf(sorted[i]) - flo) / span - (2 * i + 1) / (2.0 * sorted.Count);
                    w2 += d * d;
                }
                if (w2 < best)
                {
                    best = w2;
                    dist.set_all_values(centre, type, sd, lo, hi, false);
                }
            }
        }

        /// <summary>Maps probabilities in (0, 1) through the inverse CDF of the truncated distribution.</summary>
        private static double[] Map(StatsDistribution s, double[] probabilities)
        {
            var values = new double[probabilities.Length];
            if (!Functions(s, out var cdf, out var inv))
            {
                // A fixed value, or parameters that define no spread: every draw is the mean.
                for (int i = 0; i < values.Length; i++) values[i] = s.mean;
                return values;
            }

            double lo = s.mean - s.relative_min, hi = s.mean + s.relative_max, flo = cdf(lo), fhi = cdf(hi);
            for (int i = 0; i < values.Length; i++)
                values[i] = Math.Max(lo, Math.Min(hi, inv(flo + probabilities[i] * (fhi - flo))));
            return values;
        }

        /// <summary>The CDF and inverse CDF of the (untruncated) distribution; false when it has no spread.</summary>
        private static bool Functions(StatsDistribution s, out Func<double, double> cdf, out Func<double, double> inv)
        {
            double lo = s.mean - s.relative_min, hi = s.mean + s.relative_max, sd = s.stdv;
            cdf = null; inv = null;
            if (hi > lo)
            {
                switch (s.dist)
                {
                    case StatsDistributionType.Normal when sd > 0:
                        cdf = x => Normal.CDF(s.mean, sd, x); inv = p => Normal.InvCDF(s.mean, sd, p);
                        break;
                    case StatsDistributionType.Uniform:
                        cdf = x => ContinuousUniform.CDF(lo, hi, x); inv = p => ContinuousUniform.InvCDF(lo, hi, p);
                        break;
                    case StatsDistributionType.Triangular:
                        // The mean is taken as the most likely value.
                        double mode = Math.Max(lo, Math.Min(hi, s.mean));
                        cdf = x => Triangular.CDF(lo, hi, mode, x); inv = p => Triangular.InvCDF(lo, hi, mode, p);
                        break;
                    case StatsDistributionType.Beta when sd > 0:
                        // Shape parameters that give the mean and standard deviation on lo .. hi.
                        double m = (s.mean - lo) / (hi - lo), v = sd * sd / ((hi - lo) * (hi - lo)), c = m * (1 - m) / v - 1;
                        if (m > 0 && m < 1 && c > 0)
                        {
                            double alpha = m * c, beta = (1 - m) * c;
                            cdf = x => Beta.CDF(alpha, beta, (x - lo) / (hi - lo));
                            inv = p => lo + (hi - lo) * Beta.InvCDF(alpha, beta, p);
                        }
                        break;
                    case StatsDistributionType.Exponential when s.mean > 0:
                        cdf = x => Exponential.CDF(1 / s.mean, x); inv = p => Exponential.InvCDF(1 / s.mean, p);
                        break;
                    case StatsDistributionType.LogNormal when sd > 0 && s.mean > 0:
                        var ln = LogNormal.WithMeanVariance(s.mean, sd * sd);
                        cdf = ln.CumulativeDistribution; inv = ln.InverseCumulativeDistribution;
                        break;
                    case StatsDistributionType.Gamma when sd > 0 && s.mean > 0:
                        double shape = s.mean * s.mean / (sd * sd), rate = s.mean / (sd * sd);
                        cdf = x => Gamma.CDF(shape, rate, x); inv = p => Gamma.InvCDF(shape, rate, p);
                        break;
                }
            }

            return cdf != null;
        }
    }
}
