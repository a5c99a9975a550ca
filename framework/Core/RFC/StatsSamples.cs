using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace RFC
{
    /// <summary>
    /// The sampled values of one named random variable, by sample number, and (as a StatsDistribution) the
    /// distribution they were drawn from, when it is an input.
    /// </summary>
    public class StatsSamples : StatsDistribution
    {
        protected string m_name;
        protected List<double> m_data = new List<double>();
        protected string m_prop_guid;

        public StatsSamples(string name)
        {
            m_name = name;
        }

        public string name_raw { get => m_name; set => m_name = value; }

        public string name => m_name;

        /// <summary>The number of samples expected: room is kept for them.</summary>
        public int data_count
        {
            get => m_data.Capacity;
            set => m_data.Capacity = System.Math.Max(value, m_data.Count);
        }

        /// <summary>The samples; <c>data_range += values</c> adds values after them.</summary>
        public StatsDataRange data_range
        {
            get => new StatsDataRange(m_data);
            set => m_data = value.Values;
        }

        public int num_samples => m_data.Count;

        public List<double> all_data => m_data;

        public double get_data(int sample) => m_data[sample];

        /// <summary>Sets the value of one sample; samples not yet set in between are NaN.</summary>
        public void set_data(int sample, double value)
        {
            while (m_data.Count <= sample)
                m_data.Add(double.NaN);
            m_data[sample] = value;
        }
    
        /// <summary>False for a sample not set (NaN).</summary>
        public virtual bool is_valid_data(int index) => !double.IsNaN(m_data[index]);

        /// <summary>The text under a chart of these samples: their statistics, and the input distribution for an input.</summary>
        public virtual string get_chart_footer_text(Statistics stats, bool is_highlight_only, bool is_input, string displayFormat, Dictionary<StatsDistributionType, bool> SelectedDistributions = null)
        {
            var text = new StringBuilder(get_sampled_string(stats, displayFormat));
            if (is_highlight_only)
                text.Append(" (Highlighted Data Only)");
            if (is_input)
                text.Append(get_input_string(this, displayFormat));
            return text.ToString();
        }

        /// <summary>Mean, standard deviation, minimum and maximum of the data in stats.</summary>
        protected static string get_sampled_string(Statistics stats, string displayFormat) =>
            $"mean={Statistics.get_formatted_string(stats.mean, displayFormat)} s={Statistics.get_formatted_string(stats.std_dev, displayFormat)} " +
            $"min={Statistics.get_formatted_string(stats.min, displayFormat)} max={Statistics.get_formatted_string(stats.max, displayFormat)}";

        /// <summary>The input distribution's mean and standard deviation and the number of samples.</summary>
        protected static string get_input_string(StatsSamples samples, string displayFormat) =>
            $"\nInput: mean={Statistics.get_formatted_string(samples.mean, displayFormat)} s={Statistics.get_formatted_string(samples.stdv, displayFormat)} " +
            $"samples={samples.num_samples}";
    }

    /// <summary>A list of data points to which <c>+</c> adds values in place.</summary>
    public class StatsDataRange
    {
        public StatsDataRange(List<double> values)
        {
            Values = values;
        }

        public List<double> Values { get; }

        public static StatsDataRange operator +(StatsDataRange range, IEnumerable<double> values)
        {
            range.Values.AddRange(values.ToList());
            return range;
        }
    }
}
