/*
 * Holds one set of sampled values and, when they are factor-of-safety data, derives failure
 * probability, reliability index and the best-fit distribution from them. A value of exactly -1
 * marks an invalid surface: the FOS calculations skip it, count it as invalid and leave it out of
 * the valid data. Several methods return Double.MaxValue to mean unavailable, and the text
 * builders omit a value when they see it. The chart footer and the stats table assemble these
 * results into display text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Controls;
using RFC;

namespace SolveTor
{
    public class SolveTorStatsSamples : RFC.StatsSamples
    {
        /// <summary>
        /// Mean and standard deviation must both exceed this in magnitude before a reliability
        /// index is computed. It equals the double-precision machine epsilon.
        /// </summary>
        public const double STATS_EPSILON = 2.220446049250313e-16;

        /// <summary>
        /// True when the samples are factor-of-safety values. Most calculations return
        /// Double.MaxValue or a default value when it is false.
        /// </summary>
        protected bool m_fos_data;
        protected string label_text;

        #region building
        private void init(bool fos_data, string name, string label_text_, string prop_guid)
        {
            label_text = label_text_;
            m_fos_data = fos_data;
            m_prop_guid = prop_guid;

            // For FOS data the name becomes the label, a dash and the given name. For example,
            // label "FOS" and name "Run 2" give "FOS - Run 2".
            if (fos_data)
                m_name = String.Format("{0} - ", label_text);
            m_name += name;
        }

        public SolveTorStatsSamples(bool fos_data, string name, string label_text_, string prop_guid = "") : base(name)
        {
            init(fos_data, name, label_text_, prop_guid);
        }

        public SolveTorStatsSamples(RFC.StatsSamples data, bool fos_data, string name, string label_text_, string prop_guid = "") : base(name)
        {
            init(fos_data, name, label_text_, prop_guid);
            // A null source, or a source without data, leaves the samples empty. Otherwise its
            // values are appended.
            if (data?.all_data != null)
                m_data.AddRange(data.all_data);
        }

        #endregion building

        #region Helper Functions

        //to identify FOS data
        public bool get_fos_data()
        {
            return m_fos_data;
        }

        public string get_PF_RI_text(string displayFormat, bool include_pf_ri = true, Dictionary<RFC.StatsDistribution.StatsDistributionType, bool> SelectedDistributions = null)
        {
            string text = "";
            if (m_fos_data)
            {
                // Failure is judged against a factor of safety of 1.
                var pf = get_prob_failure(1);

                // The best fit decides which reliability index is shown: the lognormal one when
                // the fit is lognormal, and the normal one for every other fit.
                RFC.StatsDistribution.StatsDistributionType dist = get_best_fit_distribution(SelectedDistributions);
                bool is_lognormal = RFC.StatsDistribution.StatsDistributionType.LogNormal == dist;
                var ri = get_reliability_index(is_lognormal);
                // Without PF and RI, only the best-fit note is returned. With them, both values
                // must be available or the text stays empty.
                if (!include_pf_ri)
                {
                    text = $"  (best fit={RFC.EnumViewConverter.GetEnumDescription(dist)} distribution)";
                } 
                else if (Double.MaxValue != pf && Double.MaxValue != ri)
                {
                    text = $"  (PF={RFC.Statistics.get_formatted_string(pf, displayFormat)}% RI={RFC.Statistics.get_formatted_string(ri, displayFormat)}, best fit={RFC.EnumViewConverter.GetEnumDescription(dist)} distribution)";
                }
            }
            return text;
        }

        #endregion Helper Functions


        public override string get_chart_footer_text(RFC.Statistics stats, bool is_highlight_only, bool is_input, string displayFormat, Dictionary<RFC.StatsDistribution.StatsDistributionType, bool> SelectedDistributions = null)
        {
            StringBuilder textBuilder = new StringBuilder();

            //Mean, stddev, min, max
            textBuilder.Append(get_sampled_string(stats, displayFormat));
            //Prob, reliability index
            if (is_highlight_only)
            {
                textBuilder.Append(" (Highlighted Data Only)");
            }
            else
            {
                textBuilder.Append(get_PF_RI_text(displayFormat, true, SelectedDistributions));
            }
            //Mean, std dev, num data
            if (is_input)
            {
                textBuilder.Append(get_input_string(this, displayFormat));
            }

            return textBuilder.ToString();
        }

        public string get_stats_table(bool advanced_seismic_analysis)
        {
            StringBuilder text = new StringBuilder();
            if (m_data.Count > 0)
            {
                RFC.Statistics stats = new RFC.Statistics(true, true, 10116);
                List<double> valid_data;
                // For FOS data, invalid -1 values are dropped before the mean, deviation, minimum
                // and maximum are taken.
                get_valid_data(out valid_data);

                stats.data += valid_data;

                if (stats.num_data > 0)
                {
                    text.Append(string.Format("\n{0}, mean: {1:G6}", label_text, stats.mean));
                    text.Append(string.Format("\n{0}, standard deviation: {1:G6}", label_text, stats.std_dev));
                    text.Append(string.Format("\n{0}, minimum: {1:G6}", label_text, stats.min));
                    text.Append(string.Format("\n{0}, maximum: {1:G6}", label_text, stats.max));
                }

                long count_failed = 0, count_valid = 0, count_invalid = 0;
                // DO NOT SHOW THIS FOR SEISMIC. THE NO-XXX CASES THAT FOLLOW WILL SHOW SAME MEANING INFO.
                if (!advanced_seismic_analysis)
                {
                    // For non-FOS samples pf is Double.MaxValue and the counts stay 0, so the line
                    // reads "Unavailable (= 0 failed surfaces / 0 valid surfaces)". For FOS data
                    // with no valid values, pf is 100.
                    double pf = get_prob_failure(1, ref count_failed, ref count_valid, ref count_invalid);
                    if (Double.MaxValue != pf)
                    {
                        text.Append($"\nProbability of Failure: {pf:G6}%");
                    }
                    else
                    {
                        text.Append("\nProbability of Failure: Unavailable ");
                    }
                    text.Append($"(= {count_failed} failed surfaces / {count_valid} valid surfaces)");
                    if (count_invalid > 0)
                    {
                        text.Append($", {count_invalid} invalid surfaces");
                    }
                    // Reliability Index
                    var dist = get_best_fit_distribution();
                    // Both indices are listed when available and the one matching the best fit is
                    // starred. Any other best fit is named on its own line.
                    var norm_ri_val = get_reliability_index(false);
                    if (Double.MaxValue != norm_ri_val)
                    {
                        text.Append($"\nReliability index: {norm_ri_val:G6} (assuming normal distribution)");
                        if (StatsDistribution.StatsDistributionType.Normal == dist)
                        {
                            text.Append(" * best fit = Normal");
                        }
                    }

                    var logn_ri_val = get_reliability_index(true);
                    if (Double.MaxValue != logn_ri_val)
                    {
                        text.Append($"\n Reliability index: {logn_ri_val:G6} (assuming lognormal distribution)");
                        if (StatsDistribution.StatsDistributionType.LogNormal == dist)
                        {
                            text.Append(" * best fit = Lognormal");
                        }
                    }

                    if (StatsDistribution.StatsDistributionType.Normal != dist && StatsDistribution.StatsDistributionType.LogNormal != dist)
                    {
                        text.Append("\n* best fit = ");
                        text.Append(RFC.EnumViewConverter.GetEnumDescription(dist));
                    }
                }
            }
            return text.ToString();
        }

        public StatsDistribution.StatsDistributionType get_best_fit_distribution(Dictionary<RFC.StatsDistribution.StatsDistributionType, bool> selectedDistributions = null)
        {
            // Non-FOS or empty samples return the enum's default value without any fitting.
            if (!m_fos_data) return default(StatsDistribution.StatsDistributionType);
            if (m_data.Count > 0)
            {
                RFC.Statistics stats = new RFC.Statistics(true, true, 10116);

                // Only valid values feed the fit, and the caller's selected distributions are
                // passed through to it.
                for (int ii = 0; ii < m_data.Count; ++ii)
                {
                    if (is_valid_sf(m_data.ElementAt(ii)))
                    {
                        stats.add_data_point(m_data.ElementAt(ii), false);
                    }
                }

                //Find best fit data distribution
                var dist = new RFC.StatsDistribution();
                stats.fit_distribution_to_data(ref dist, selectedDistributions);
                return dist.dist;
            }

            return default(StatsDistribution.StatsDistributionType);
        }

        /// <summary>
        /// Calculates Reliability Index based on normal or lognormal distribution.
        /// </summary>
        /// <param name="log_normal">Lognormal if true. Normal otherwise.</param>
        /// <returns>Returns reliability index assuming normal or lognormal distribution.
        /// Returns max double value if there is no usable data or it isnt FOS data.</returns>
        public double get_reliability_index(bool log_normal)
        {
            if (!m_fos_data) return Double.MaxValue;
            if (m_data.Count > 0)
            {
                RFC.Statistics stats = new RFC.Statistics(true, true, 10116);

                for (int ii = 0; ii < m_data.Count; ++ii)
                {
                    if (is_valid_sf(m_data.ElementAt(ii)))
                    {
                        stats.add_data_point(m_data.ElementAt(ii), false);
                    }
                }

                var mean = stats.mean;
                var std_dev = stats.std_dev;
                // Both mean and deviation must be non-negligible, otherwise the result is
                // Double.MaxValue. For example, this happens when all valid values are equal,
                // since the deviation is then 0.
                if (Math.Abs(mean) > STATS_EPSILON && Math.Abs(std_dev) > STATS_EPSILON)
                {
                    if (log_normal)
                    {
                        // The lognormal index uses zeta = sqrt(ln(1 + cov²)) and RI = (ln mean −
                        // zeta²/2) / zeta. For a mean of 1.5 and a deviation of 0.25, cov ≈ 0.167,
                        // zeta ≈ 0.166 and RI ≈ 2.37.
                        var cov = std_dev / mean;
                        var zeta = Math.Sqrt(Math.Log(1 + cov * cov));
                        var retVal = (Math.Log(mean) - 0.5 * (zeta * zeta)) / zeta;
                        return retVal;
                    }
                    else
                    {
                        // The normal index is the distance of the mean from FOS 1, measured in
                        // standard deviations. A mean of 1.5 and a deviation of 0.25 give 2.
                        var beta = (mean - 1) / std_dev;
                        return beta;
                    }
                }

            }
            return Double.MaxValue;
        }


        public double get_prob_failure(double failed_criteria)
        {
            // The counts are discarded and only the percentage is returned.
            long out_count_failed = 0;
            long out_count_valid = 0;
            long out_count_invalid = 0;

            return get_prob_failure(failed_criteria, ref out_count_failed, ref out_count_valid, ref out_count_invalid);

        }
        public double get_prob_failure(double failed_criteria, ref long out_count_failed, ref long out_count_valid, ref long out_count_invalid)
        {
           // The invalid count is reset even for non-FOS samples, while the failed and valid
           // counts are then left as the caller passed them.
           out_count_invalid = 0;
            if (!m_fos_data)
            {
                return Double.MaxValue;
            };

            long count_valid = 0;
            long count_failed = 0;
            for (int i = 0; i < m_data.Count; ++i)
            {
                var data_location = m_data.ElementAt(i);
                if (is_valid_sf(data_location))
                {
                    ++count_valid;
                    // A value counts as failed only when it is strictly below the criterion. For
                    // data 0.8, 1.2, -1, 1.0, 0.9 with criterion 1, there are 4 valid values, 2
                    // failed and 1 invalid, so PF = 50.
                    if (data_location < failed_criteria)
                    {
                        count_failed += 1;
                    }
                }
                else
                {
                    out_count_invalid += 1;
                }
            }

            out_count_failed = count_failed;
            out_count_valid = count_valid;

            if (count_valid > 0)
            {
                double pf = 100.0 * count_failed / count_valid;
                return pf;
            }
            // With no valid values at all, PF is reported as 100.
            return 100;
        }

        public double get_mean_fos()
        {
            // Non-FOS or empty samples give Double.MaxValue. Otherwise the result is the mean of
            // the valid values.
            if (!m_fos_data) return Double.MaxValue;
            if (m_data.Count > 0)
            {
                RFC.Statistics stats = new RFC.Statistics(true, true, 10116);

                for (int ii = 0; ii < m_data.Count; ++ii)
                {
                    if (is_valid_sf(m_data.ElementAt(ii)))
                    {
                        stats.add_data_point(m_data.ElementAt(ii), false);
                    }
                }
                return stats.mean;
            }
            return Double.MaxValue;
        }

        // Empty slope surfaces need to be ignored.
        public void get_valid_data(out List<double> data_out)
        {
            data_out = new List<double>();
            data_out.Capacity = m_data.Count;

            // For FOS data a new list of the valid values is returned. For other data the caller
            // receives m_data itself, so changes to that list change these samples.
            if (m_fos_data)
            {
                for (int ii = 0; ii < m_data.Count; ++ii)
                {
                    if (is_valid_sf(m_data.ElementAt(ii)))
                    {
                        data_out.Add(m_data.ElementAt(ii));
                    }
                }
            }
            else
            {
                data_out = m_data;
            }
        }

        public override bool is_valid_data(int index)
        {
            // The -1 test applies here whatever the FOS flag, unlike in get_valid_data.
            return (is_valid_sf(m_data.ElementAt(index)));
        }

        // determines whether a factor of safety is valid for analysis
        public bool is_valid_sf(double sf_to_check)
        {
            // Only the exact value -1 is invalid, and any other value, including 0 or negatives,
            // passes.
            return (sf_to_check != -1);
        }

    }
}
