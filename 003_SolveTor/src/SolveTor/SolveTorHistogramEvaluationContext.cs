/*
 * Histogram context whose block source is a picker model: its results dimension reads blocks
 * through a PickerModelBasedBlockListSupplier wrapped around the context's own picker, so changing
 * the picker's state changes what the histogram samples. The chart title likewise names the
 * picker's current block list.
 */
using System.Collections.Generic;

namespace SolveTor
{
    public class SolveTorHistogramEvaluationContext : RFC.HistogramEvaluationContext
    {
        #region Public Fields

        /// <summary>
        /// copyProperties copies it into a new dictionary; a null source leaves this field
        /// unchanged.
        /// </summary>
        public Dictionary<RFC.StatsDistribution.StatsDistributionType, bool> BestFitDistributions;

        #endregion Public Fields

        #region Constructors

        public SolveTorHistogramEvaluationContext(SolveTorProject proj, IPickerModel blockListSupplier) : base(proj)
        {
            blockListSupplier_ = blockListSupplier;
            // The picker field is assigned first because the supplier captures it; the dimension
            // starts at DEFAULT_CHART_TYPE.
            DataType = new DataTypeSolveTorStatsResultsDimension(proj, new PickerModelBasedBlockListSupplier(proj, blockListSupplier_), SolveTorCharting.DEFAULT_CHART_TYPE);
        }
        /// <summary>
        /// The picker is cloned and copyProperties then copies its state, so the two contexts do
        /// not share a picker. A result DataType is rebuilt over the cloned picker before
        /// copyProperties copies the fields into it.
        /// </summary>
        public SolveTorHistogramEvaluationContext(SolveTorHistogramEvaluationContext other) : base(other)
        {
            blockListSupplier_ = other.blockListSupplier_.Clone();
            var proj = other.Proj as SolveTorProject;
            // Other dimension kinds are shared with the source by reference.
            DataType = other.DataType is DataTypeSolveTorStatsResultsDimension ? new DataTypeSolveTorStatsResultsDimension(proj, new PickerModelBasedBlockListSupplier(proj, blockListSupplier_), SolveTorCharting.DEFAULT_CHART_TYPE) : other.DataType;
            copyProperties(other);
        }

        #endregion Constructors

        #region Public Methods

        public void copyProperties(SolveTorHistogramEvaluationContext other)
        {
            // A null source changes nothing; a rebuilt results dimension receives the source's
            // result type here, replacing DEFAULT_CHART_TYPE.
            if (other != null)
            {
                (DataType as SolveTorDataTypeStatsDimension)?.CopyProperties(other.DataType);

                if (other.BestFitDistributions != null)
                {
                    BestFitDistributions = new Dictionary<RFC.StatsDistribution.StatsDistributionType, bool>(other.BestFitDistributions);
                }

                // State is copied into the existing picker rather than replacing it.
                blockListSupplier_.CopyFromOther(other.blockListSupplier_);
            }
        }

        // Gets times the dimension is not set to the results dimension
        public override bool HasStatsBeenCalculatedNotInput()
        {
            // Also true when DataType is null, since null never matches the is test.
            return !(DataType is DataTypeSolveTorStatsDistributionDimension);
        }

        public override string Label => "";

        public override string ChartTitle
        {
            get
            {
                var blockName = blockListSupplier_.NameOfBlockList;

                return $"Histogram of {DataType.Label} [{blockName}]";
            }
        }

        #endregion Public Methods
        #region Private Fields

        private IPickerModel blockListSupplier_;

        #endregion
        #region Public Properties

        public IPickerModel BlockListSupplier => blockListSupplier_;

        #endregion Public Properties
    }
}
