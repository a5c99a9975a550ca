using System.Collections.Generic;

namespace RFC
{
    /// <summary>The sampled values of one named random variable, by sample number.</summary>
    public class StatsSamples
    {
        protected string m_name;
        protected List<double> m_data = new List<double>();

        public StatsSamples(string name)
        {
            m_name = name;
        }

        public string name_raw => m_name;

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
    }
}
