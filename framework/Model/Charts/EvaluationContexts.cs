using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace RFC
{
    /// <summary>One axis of a chart: a label and the units its values are in.</summary>
    public interface IGraphableEvaluationContextDimension
    {
        string Label { get; }
        string getUnits(bool includeBrackets = false, Units.LabelLength labelLength = Units.LabelLength.LONG);
    }

    /// <summary>What a chart plots: its dimensions (independent variables), label and title.</summary>
    public interface IGraphableEvaluationContext
    {
        IEnumerable<IGraphableEvaluationContextDimension> Dimensions { get; }
        int NumDimensions { get; }
        IGraphableEvaluationContextDimension getDimension(int dimensionIndex);
        string Label { get; }
        string ChartTitle { get; }
    }

    /// <summary>
    /// A chart dimension holding sampled data: the distribution of an input property (StatsData, PropData)
    /// or a result. samples holds what get_samples last gave (refresh_samples).
    /// </summary>
    public abstract class DataTypeStatsDimension : IGraphableEvaluationContextDimension
    {
        protected DataTypeStatsDimension(Project proj, StatsDistribution statsData, PropertyData propData)
        {
            Proj = proj;
            StatsData = statsData;
            PropData = propData;
            ID = Guid.NewGuid().ToString();
        }

        /// <summary>A copy: the distribution is copied, the property shared.</summary>
        protected DataTypeStatsDimension(DataTypeStatsDimension other)
            : this(other.Proj, other.StatsData == null ? null : new StatsDistribution(other.StatsData), other.PropData)
        {
            ID = other.ID;
        }

        public Project Proj { get; }
        public StatsDistribution StatsData { get; set; }
        public PropertyData PropData { get; set; }
        public string ID { get; set; }

        public abstract StatsSamples get_samples();

        public StatsSamples samples;

        public StatsSamples refresh_samples() => samples = get_samples();

        public virtual string Label => StatsData?.prop_name ?? "";

        public virtual string getUnits(bool includeBrackets = false, Units.LabelLength labelLength = Units.LabelLength.LONG)
        {
            string units = StatsData == null ? "" : Units.GetUnitString(StatsData.unitType, Proj.Units, labelLength);
            return includeBrackets && units != "" ? "[" + units + "]" : units;
        }
    }

    /// <summary>
    /// Collects every distribution of a statistical property: its own map and the maps of its statistical members, and
    /// of theirs in turn (a joint property's strength, its GSI parameters).
    /// </summary>
    public static class RFCStatsPropertyGetter
    {
        public static List<StatsDistribution> GetAllStatsProperties(IRFCProperty prop, Project project)
        {
            var all = new List<StatsDistribution>();
            Add(prop, all);
            return all;
        }

        private static void Add(object owner, List<StatsDistribution> all)
        {
            foreach (var kv in (owner as IRFCStatsProperty)?.GetStatsMap() ?? new StatsDictionary())
            {
                kv.Value.prop_name = kv.Value.prop_name ?? kv.Key;
                kv.Value.backing_class = kv.Value.backing_class ?? (IRFCStatsProperty)owner;
                all.Add(kv.Value);
            }
            foreach (PropertyInfo pi in owner?.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance) ?? new PropertyInfo[0])
                if (typeof(IRFCStatsProperty).IsAssignableFrom(pi.PropertyType) && pi.GetIndexParameters().Length == 0)
                    Add(pi.GetValue(owner), all);
        }
    }

    /// <summary>A chart over one sampled data type.</summary>
    public abstract class StatsEvaluationContext : IGraphableEvaluationContext
    {
        protected StatsEvaluationContext(Project proj)
        {
            Proj = proj;
        }

        protected StatsEvaluationContext(StatsEvaluationContext other) : this(other.Proj) { }

        public Project Proj { get; }
        public DataTypeStatsDimension DataType { get; set; }

        public virtual IEnumerable<IGraphableEvaluationContextDimension> Dimensions => new List<IGraphableEvaluationContextDimension> { DataType };

        /// <summary>Reads the samples of every data type afresh, before the chart is drawn.</summary>
        public void RefreshSamples()
        {
            foreach (var dim in Dimensions.OfType<DataTypeStatsDimension>())
                dim.refresh_samples();
        }
        public virtual int NumDimensions => 1;
        public virtual IGraphableEvaluationContextDimension getDimension(int dimensionIndex) => Dimensions.ElementAt(dimensionIndex);
        public abstract string Label { get; }
        public abstract string ChartTitle { get; }
    }

    /// <summary>A histogram of one data type; its bars give the count or the share of the samples in each bin.</summary>
    public abstract class HistogramEvaluationContext : StatsEvaluationContext
    {
        public enum eFrequencyType
        {
            [DescriptionWithFileLabel("Relative Frequency", "Relative")] Relative,
            [DescriptionWithFileLabel("Frequency", "Absolute")] Absolute
        }

        protected HistogramEvaluationContext(Project proj) : base(proj) { }

        protected HistogramEvaluationContext(HistogramEvaluationContext other) : base(other) { }

        /// <summary>True when the data shown are computed statistics rather than an input distribution.</summary>
        public virtual bool HasStatsBeenCalculatedNotInput() => true;
    }

    /// <summary>A cumulative plot of one data type.</summary>
    public abstract class CumulativeEvaluationContext : StatsEvaluationContext
    {
        protected CumulativeEvaluationContext(Project proj) : base(proj) { }

        protected CumulativeEvaluationContext(CumulativeEvaluationContext other) : base(other) { }
    }

    /// <summary>Bounds on the values of one dimension.</summary>
    public class SampleFilter
    {
        public DataTypeStatsDimension stats_dim;
        public double min = double.MinValue;
        public double max = double.MaxValue;

        public bool is_valid(double value) => value >= min && value <= max;
    }

    /// <summary>The filters that pick the highlighted samples of a chart; a sample passes all of them or any one.</summary>
    public class SampleFilters
    {
        public List<SampleFilter> filters = new List<SampleFilter>();
        public bool must_pass_all_filters = true;

        public bool GetDataMustPassAllFilters() => must_pass_all_filters;
    }

    /// <summary>A scatter plot of one data type against another, sample by sample.</summary>
    public abstract class ScatterPlotEvaluationContext : StatsEvaluationContext
    {
        protected ScatterPlotEvaluationContext(Project proj) : base(proj) { }

        protected ScatterPlotEvaluationContext(ScatterPlotEvaluationContext other) : base(other)
        {
            sample_filters = other.sample_filters;
            bHighlightData = other.bHighlightData;
        }

        public DataTypeStatsDimension DataType2 { get; set; }
        public SampleFilters sample_filters = new SampleFilters();
        public bool bHighlightData;

        public IEnumerable<DataTypeStatsDimension> all_dimensions => new[] { DataType, DataType2 };

        public override IEnumerable<IGraphableEvaluationContextDimension> Dimensions => all_dimensions;
        public override int NumDimensions => 2;

        public virtual StatsSamples GetDataTypeSamples() => DataType.samples;
        public virtual StatsSamples GetDataType2Samples() => DataType2.samples;

        /// <summary>Whether the sample is highlighted by the filters.</summary>
        public abstract bool DoesSampleAtIndexPassAllFilters(int sampleIndex);
    }
}

namespace RFC
{
    /// <summary>A value shown on a chart and its kind.</summary>
    public class GraphableDataValue
    {
        public GraphableDataValue(double value, string label)
        {
            Value = value;
            Label = label;
        }

        public double Value { get; }
        public string Label { get; }
    }

    /// <summary>What a charted sample is (e.g. its run), with supplementary information shown beside it.</summary>
    public interface IGraphableSampleIdentifier
    {
        string ValueTypeLabel { get; }
        GraphableDataValue DataValue { get; }
        int NumSupplementaryInfo { get; }
        string getSupplementaryInfoTypeLabel(int supplementaryInfoIndex);
        string getSupplementaryInfoValue(int supplementaryInfoIndex);
    }

    /// <summary>Settings of a document the program keeps between sessions but not in the project file (the last charts and exports).</summary>
    public class PersistentProjectData
    {
    }
}

namespace RFC
{
    /// <summary>The property is edited with a spinner (up and down buttons) in the generic property window.</summary>
    [System.AttributeUsage(System.AttributeTargets.Property)]
    public class SpinnerPropertyAttribute : System.Attribute
    {
    }
}
