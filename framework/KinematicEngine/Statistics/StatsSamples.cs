using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using RFC;

namespace KinematicEngine.Statistics
{
    /// <summary>The samples of an object's recorded properties, one RFC StatsSamples per property name.</summary>
    public abstract class SingleObjectStatsSamples
    {
        protected List<StatsSamples> samplesList = new List<StatsSamples>();

        protected SingleObjectStatsSamples(object obj, int numSamples)
        {
            AddSamples(GetPropertyNames(obj), numSamples);
        }

        public IEnumerable<string> PropNames => samplesList.Select(s => s.name_raw);

        public StatsSamples Get(string propName) => samplesList.FirstOrDefault(s => s.name_raw == propName);

        /// <summary>Records, as sample sampleNum, the value of each recorded property that obj has.</summary>
        public virtual void AddRun(object obj, int sampleNum)
        {
            foreach (var samples in samplesList)
            {
                var property = obj.GetType().GetProperty(samples.name_raw);
                if (property != null && property.PropertyType == typeof(double))
                    samples.set_data(sampleNum, (double)property.GetValue(obj));
            }
        }

        /// <summary>The names of the properties recorded for obj.</summary>
        protected abstract IEnumerable<string> GetPropertyNames(object obj);

        protected void AddSamples(IEnumerable<string> names, int numSamples)
        {
            foreach (var name in names)
            {
                var samples = new StatsSamples(name);
                if (numSamples > 0)
                    samples.set_data(numSamples - 1, double.NaN);
                samplesList.Add(samples);
            }
        }
    }

    /// <summary>The samples of an input object's random variables (its properties marked [RandomVariable]).</summary>
    public class PropertyDataStatsSamples : SingleObjectStatsSamples
    {
        public PropertyDataStatsSamples(object obj, int numSamples) : base(obj, numSamples)
        {
        }

        /// <summary>Adds the random variables of another object (a part of the input) to those recorded.</summary>
        protected void AddToSamplesList(object obj, int numSamples) => AddSamples(GetPropertyNames(obj), numSamples);

        protected override IEnumerable<string> GetPropertyNames(object obj) =>
            obj == null ? new string[0] : obj.GetType().GetProperties().Where(p => p.GetCustomAttribute<RandomVariableAttribute>() != null).Select(p => p.Name);
    }
}
