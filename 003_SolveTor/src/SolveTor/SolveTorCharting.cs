/*
 * Static charting helpers that map the four secondary plot codes (distance and X, Y, Z
 * coordinates) to axis names, length unit labels and an icon, filter data types by unit string,
 * and build the statistics dimensions offered for a block set. GetAllStatsForPlots pulls blocks
 * from the supplier, uses the first block's statistics results to find input samples, and returns
 * one dimension per relevant result type followed by one per input property distribution that has
 * samples.
 */
using System.Collections.Generic;
using System.Linq;

namespace SolveTor
{
    public class SolveTorCharting
    {
        #region Public Fields

        /// <summary>
        /// SolveTorHistogramEvaluationContext uses this as the result type whenever it builds a new
        /// results dimension.
        /// </summary>
        public static Results.IResultType DEFAULT_CHART_TYPE = Results.ResultType.BlockFactorOfSafety;

        public static Results.IResultType DEFAULT_CHART_TYPE2 = Results.ResultType.BlockWeight;

        /// <summary>
        /// Each entry gets one results dimension in GetAllResultsStatsDimensions, in list order.
        /// </summary>
        public static List<Results.IResultType> statsRelevantResultTypes = new List<Results.IResultType>()
        {
            Results.ResultType.BlockFactorOfSafety,
            Results.ResultType.BlockWeight,
            Results.ResultType.BlockRequiredSupportPressure,
            Results.ResultType.BlockFailedDepth
        };

        #endregion Public Fields

        #region Public Enums

        /// <summary>
        /// The codes sit above SECONDARY_DATA_TYPE_BEGIN, which keeps them distinct from lower
        /// ulong data codes; chartingDataTypeUnits gives every code below that marker an empty unit
        /// label.
        /// </summary>
        public enum SECONDARY_DATA_TYPE : int
        {
            SECONDARY_DATA_TYPE_BEGIN = 10000,

            PLOT_BY_DISTANCE = SECONDARY_DATA_TYPE_BEGIN + 1,
            PLOT_BY_X_COORDINATE = SECONDARY_DATA_TYPE_BEGIN + 2,
            PLOT_BY_Y_COORDINATE = SECONDARY_DATA_TYPE_BEGIN + 3,
            PLOT_BY_Z_COORDINATE = SECONDARY_DATA_TYPE_BEGIN + 4,
        };

        #endregion Public Enums

        #region Public Methods

        /// <summary>
        /// Any code outside the four plot codes, such as ulong.MaxValue, gives an empty name, and
        /// its unit label is also empty, so no stray space is added.
        /// </summary>
        public static string chartingDataTypeToName(SolveTorLocalEvaluationContext.DataTypeDimension dataType,
            RFC.Units units = null,
            bool include_units = false)
        {
            string dataTypeName = null, typeName = null;

            switch (dataType.DataType)
            {
                case (ulong)SECONDARY_DATA_TYPE.PLOT_BY_DISTANCE:
                    dataTypeName = "Distance";
                    break;

                case (ulong)SECONDARY_DATA_TYPE.PLOT_BY_X_COORDINATE:
                    dataTypeName = "X-Coordinate";
                    break;

                case (ulong)SECONDARY_DATA_TYPE.PLOT_BY_Y_COORDINATE:
                    dataTypeName = "Y-Coordinate";
                    break;

                case (ulong)SECONDARY_DATA_TYPE.PLOT_BY_Z_COORDINATE:
                    dataTypeName = "Z-Coordinate";
                    break;

                default:
                    dataTypeName = "";
                    break;
            }

            // Units are appended only when they are both requested and supplied; e.g.
            // PLOT_BY_DISTANCE with units gives 'Distance', a space, then the bracketed long
            // length label.
            if (include_units && units != null)
            {
                typeName = chartingDataTypeUnits(dataType, units);

                if (typeName != "")
                {
                    dataTypeName += " " + typeName;
                }
            }

            return dataTypeName;
        }

        /// <summary>
        /// Returns the project's length label for the four plot codes and an empty string for all
        /// other codes; units must be non-null whenever a plot code is passed.
        /// </summary>
        public static string chartingDataTypeUnits(SolveTorLocalEvaluationContext.DataTypeDimension dataType,
           RFC.Units units,
           bool include_brackets = true,
           RFC.Units.LabelLength label_length = RFC.Units.LabelLength.LONG)
        {
            string dataTypeUnits = null;

            // for DataTypes not representing physical quantities, return empty string
            if (dataType.DataType < (ulong)SECONDARY_DATA_TYPE.SECONDARY_DATA_TYPE_BEGIN)
            {
                dataTypeUnits = string.Empty;
            }
            else
            {
                switch (dataType.DataType)
                {
                    case (ulong)SECONDARY_DATA_TYPE.PLOT_BY_DISTANCE:
                    case (ulong)SECONDARY_DATA_TYPE.PLOT_BY_X_COORDINATE:
                    case (ulong)SECONDARY_DATA_TYPE.PLOT_BY_Y_COORDINATE:
                    case (ulong)SECONDARY_DATA_TYPE.PLOT_BY_Z_COORDINATE:
                        dataTypeUnits = units.length(label_length);
                        break;

                    default:
                        dataTypeUnits = "";
                        break;
                }

                // Empty labels stay unbracketed, which lets chartingDataTypeToName's empty check
                // skip them.
                if (include_brackets && dataTypeUnits != "")
                {
                    dataTypeUnits = "[" + dataTypeUnits + "]";
                }
            }
            return dataTypeUnits;
        }

        /// <summary>
        /// Gives the axes icon path for the four plot codes and null for any other code; group is
        /// not read.
        /// </summary>
        public static string chartingDataTypeToIcon(Results.ResultGroup group, ulong dataType)
        {
            string icon = null;

            switch (dataType)
            {
                case (ulong)SECONDARY_DATA_TYPE.PLOT_BY_DISTANCE:
                case (ulong)SECONDARY_DATA_TYPE.PLOT_BY_X_COORDINATE:
                case (ulong)SECONDARY_DATA_TYPE.PLOT_BY_Y_COORDINATE:
                case (ulong)SECONDARY_DATA_TYPE.PLOT_BY_Z_COORDINATE:
                    icon = @"/CADApplication;component/Icons/axes.ico";
                    break;
            }
            return icon;
        }

        /// <summary>
        /// Appends, without clearing the target, each data type whose getUnits() string equals the
        /// filter by ordinal comparison; units is not read. DataTypeDimension.getUnits always
        /// returns empty, so only an empty filter matches those.
        /// </summary>
        public static void FilterByUnits(IEnumerable<SolveTorLocalEvaluationContext.DataTypeDimension> allDataTypes, string unit_to_filter_by, RFC.Units units,
            IList<SolveTorLocalEvaluationContext.DataTypeDimension> matchingDataTypes)
        {
            foreach (var dataType in allDataTypes)
            {
                if (dataType.getUnits() == unit_to_filter_by)
                        matchingDataTypes.Add(dataType);
            }
        }
        /// <summary>
        /// A List argument binds to the IList overload above, because IList&lt;T&gt; is the more
        /// specific type.
        /// </summary>
        public static void FilterByUnits(IEnumerable<SolveTorLocalEvaluationContext.DataTypeDimension> allDataTypes, string unit_to_filter_by, RFC.Units units,
            ICollection<SolveTorLocalEvaluationContext.DataTypeDimension> matchingDataTypes)
        {
            foreach (var dataType in allDataTypes)
            {
                if (dataType.getUnits() == unit_to_filter_by)
                    matchingDataTypes.Add(dataType);
            }
        }

        #endregion Public Methods

        #region Stats Charting

        /// <summary>
        /// Returns an empty list when the supplier yields no blocks or when the first block has no
        /// statistics results.
        /// </summary>
        public static List<RFC.DataTypeStatsDimension> GetAllStatsForPlots(SolveTorProject project, IBlockListSupplierExceptItActuallySuppliesBlocks blockListSupplier)
        {
            var props = new List<RFC.DataTypeStatsDimension>();

            var computed_blocks = blockListSupplier.GetBlocks();
            // Only the first block's statistics results feed the input sample lookups; the results
            // dimensions keep the supplier and enumerate blocks again when they are sampled.
            var statisticsResults = computed_blocks?.FirstOrDefault()?.StatsResults;

            if (statisticsResults == null)
                return props;

            // Both sequences are lazy and are materialised by AddRange below, with the results
            // dimensions first.
            var results_dims = GetAllResultsStatsDimensions(project, blockListSupplier);
            var input_var_dims = GetAllInputVariableStatsDimensions(project, statisticsResults);

            props.AddRange(results_dims);
            props.AddRange(input_var_dims);

            return props;
        }

        private static IEnumerable<RFC.DataTypeStatsDimension> GetAllResultsStatsDimensions(SolveTorProject project, IBlockListSupplierExceptItActuallySuppliesBlocks blockListSupplier)
        {
            foreach (var resultType in statsRelevantResultTypes)
            {
                var distribution_dimension = new DataTypeSolveTorStatsResultsDimension(
                    project,
                    blockListSupplier,
                    resultType);

                yield return distribution_dimension;
            }
        }

        private static IEnumerable<RFC.DataTypeStatsDimension> GetAllInputVariableStatsDimensions(SolveTorProject project, BlockKinematicEngine.Statistics.StatisticalResults statisticsResults)
        {
            // Refreshed before the snapshot so that the current used properties are read.
            project.UsedProperties.Refresh();

            // The all_stats list might change the next frame so we locally save it
            var all_stats = project.UsedProperties.OfType<RFC.IRFCStatsProperty>().ToList();

            foreach (var statsProperty in all_stats)
            {
                if (statsProperty is RFC.IRFCProperty casted)
                {
                    var our_stats = RFC.RFCStatsPropertyGetter.GetAllStatsProperties(casted, project);

                    foreach (var distribution in our_stats)
                    {
                        // Skipped: NONE distributions, and any distribution lacking a property ID,
                        // a property name, or samples in the statistics results.
                        if (distribution.dist == RFC.StatsDistribution.StatsDistributionType.PROPERTY_STATS_DIST_NONE)
                            continue;

                        var prop_id = (casted as RFC.PropertyData)?.ID;
                        var prop_name = distribution?.prop_name;

                        if (prop_id == null || prop_name == null)
                            continue;

                        var temp_sample = statisticsResults.GetSamples(prop_id, prop_name);

                        if (temp_sample == null)
                            continue;

                        // false leaves the lower bound unforced, unlike the factor of safety
                        // results dimension; the wrapper then takes the distribution's mean, type,
                        // standard deviation and relative bounds.
                        var input_sample_data = new SolveTorStatsSamples(temp_sample, false, prop_name, prop_name, prop_id);
                        input_sample_data.set_all_values(distribution.mean, distribution.dist, distribution.stdv, distribution.relative_min, distribution.relative_max, true);

                        var distribution_dimension = new DataTypeSolveTorStatsDistributionDimension(
                            project,
                            distribution,
                            casted as RFC.PropertyData,
                            input_sample_data);

                        yield return distribution_dimension;
                    }
                }
            }
        }

        #endregion Stats Charting
    }
}
