/*
 * Defines chart setup models as a chain of abstract classes. The base supplies a title and asks
 * subclasses to build a property tree, say whether the result type is an input, and give a value
 * label. The SolveTor layer adds a result group, which defaults to BLOCKS, and the data to plot.
 * The distribution layer adds a bin count, which defaults to 50, and a frequency type.
 */
using CSharpFunctionalExtensions;
using KinematicEngine;
using RFC;

namespace SolveTor
{
    public abstract class ChartSetupModel : IRFCProperty
    {
        public virtual string ChartTypeTitle { get { return string.Empty; } }
        public abstract RFCPropertyTree buildTree(RFC.IStagedProject proj);
        public abstract bool IsResultTypeInput();
        public abstract string GetValueLabel(RFC.Units units);

    }
    public abstract class SolveTorChartSetupModel : ChartSetupModel
    {
        public SolveTorChartSetupModel()
        {
            resultsGroup = Results.ResultGroup.BLOCKS;
        }
        public Results.ResultGroup resultsGroup { get; set; }
        public abstract Results.IResultType dataToPlot();
    }

    public abstract class DistributionChartSetupModel : SolveTorChartSetupModel
    {
        public DistributionChartSetupModel()
        {
            numberOfBins = 50;
        }

        public override string ChartTypeTitle { get { return "Distribution"; } }

        /// <summary>
        /// The attribute gives the spinner the range [1,10000].
        /// </summary>
        [DisplayProperty("Number of Bins", "[1,10000]", RFC.Unit.UnitType.DIMENSIONLESS, "numberOfBins")]
        [SpinnerProperty]
        public int numberOfBins { get; set; }
        /// <summary>
        /// Returns double.MaxValue unless a subclass overrides it.
        /// </summary>
        public virtual double customMin { get { return double.MaxValue; } }

        [DisplayProperty("Value to Plot", "FrequencyType")]
        [ComboProperty(typeof(HistogramEvaluationContext.eFrequencyType))]
        public virtual HistogramEvaluationContext.eFrequencyType FrequencyType { get; set; }
    }

}
