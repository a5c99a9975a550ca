/*
 * Statistics dimensions for charts: an abstract base adds a copy routine, and two concrete kinds
 * either pool computed result samples from a block supplier when asked or hand back a fixed input
 * distribution sample set. CopyProperties copies the shared stats data, property and ID, and then
 * the subclass hook copies the rest.
 */
using System;
using System.Linq;
using System.Reflection;

namespace SolveTor
{
    #region  SolveTor Stats Data Types

    public abstract class SolveTorDataTypeStatsDimension : RFC.DataTypeStatsDimension
    {
        protected SolveTorDataTypeStatsDimension(RFC.DataTypeStatsDimension other) : base(other)
        {
                
        }

        protected SolveTorDataTypeStatsDimension(RFC.Project proj, RFC.StatsDistribution dataType, RFC.PropertyData prop) : base(proj, dataType, prop)
        {
        }

        protected abstract void CopyDerivedProperties(RFC.DataTypeStatsDimension other);

        public void CopyProperties(RFC.DataTypeStatsDimension other)
        {
            // A new StatsDistribution is built from other's, while PropData is shared by
            // reference; nulls in other leave this instance's values as they were.
            if (other.StatsData != null)
                StatsData = new RFC.StatsDistribution(other.StatsData);

            if (other.PropData != null)
                PropData = other.PropData;

            ID = other.ID;

            CopyDerivedProperties(other);
        }
    }

    /// <summary>
    /// Has no stats distribution or property of its own; its samples come from whatever blocks the
    /// supplier returns when get_samples runs.
    /// </summary>
    public class DataTypeSolveTorStatsResultsDimension : SolveTorDataTypeStatsDimension
    {
        #region Private Fields
        private readonly IBlockListSupplierExceptItActuallySuppliesBlocks blockListSupplier;
        public Results.IResultType resultType
        {
            get; private set;
        }

        #endregion
        public DataTypeSolveTorStatsResultsDimension(SolveTorProject proj, IBlockListSupplierExceptItActuallySuppliesBlocks blockListSupplier_, Results.IResultType resultType_) : base(proj, null, null)
        {
            resultType = resultType_;
            blockListSupplier = blockListSupplier_;
        }

        public override RFC.StatsSamples get_samples()
        {
            // Note: This only checks if the type is FoS, not if it's a block FoS and not other variants
            bool lower_bound_is_zero = resultType == Results.ResultType.BlockFactorOfSafety;

            var computedBlocks = blockListSupplier.GetBlocks();
            var blockCount = computedBlocks.Count();

            RFC.StatsSamples results_stats = new RFC.StatsSamples(resultType.EngineName);
            // A lone block's own samples are returned directly, so the skip rule below does not
            // apply to it.
            if(blockCount==1)
            {
                var firstBlockStats = computedBlocks.First();
                results_stats = firstBlockStats.StatsResults.GetSamples(firstBlockStats.BlockID, resultType.EngineName);
            }
            else //we trying to compute stats across a bunch of blocks
            {
                // Zero blocks also land here and give an empty sample set. data_count is set once,
                // from the first block with samples: e.g. 4 blocks with 100 samples each gives
                // 400, a count that includes blocks skipped below.
                bool setDataCount = false;
                foreach (ComputedBlock bl_result in computedBlocks)
                {
                    // If this block doesn't have results because of some reasons we don't count it towards stats
                    if (bl_result.KinematicBlockResults?.IsSmall != false)
                    {
                        // The != false test skips blocks whose kinematic results are missing as
                        // well as blocks that are small.
                        continue;
                    }

                    var s = bl_result.StatsResults?.GetSamples(bl_result.BlockID, resultType.EngineName);
                    if (s?.num_samples > 0)
                    {
                        if (!setDataCount)
                        {
                            results_stats.data_count = blockCount * s.num_samples;
                            setDataCount = true;
                        }
                        // Each counted block's all_data is added into data_range in enumeration
                        // order.
                        results_stats.data_range += s.all_data;
                    }
                }
            }

            // Reachable only when the single-block lookup returns null; the empty set keeps null
            // out of the wrapper.
            if (results_stats == null)
                results_stats = new RFC.StatsSamples("");

            // Only factor of safety gets a zero lower bound; the result type name fills both name
            // arguments.
            return new SolveTorStatsSamples(results_stats, lower_bound_is_zero, resultType.Name, resultType.Name, "");
        }

        protected override void CopyDerivedProperties(RFC.DataTypeStatsDimension other)
        {
            DataTypeSolveTorStatsResultsDimension temp = other as DataTypeSolveTorStatsResultsDimension;

            if (temp != null)
            {
                this.resultType = temp.resultType;
            }
        }
        /// <summary>
        /// The unit string for the result's unit type, in the project's units, goes in parentheses;
        /// a blank one leaves the bare name.
        /// </summary>
        public override string Label { get {
                var temp_units = RFC.Units.GetUnitString(resultType.UnitType, Proj.Units);
                if (!string.IsNullOrWhiteSpace(temp_units))
                {
                    return resultType.Name + " (" + temp_units + ")";
                }
                else
                {
                    return resultType.Name;
                }
            } }
    }

    /// <summary>
    /// Returns the same precomputed sample instance on every get_samples call.
    /// </summary>
    public class DataTypeSolveTorStatsDistributionDimension : SolveTorDataTypeStatsDimension
    {
        #region Private Fields

        private readonly SolveTorStatsSamples input_sample_data;

        #endregion Private Fields

        public DataTypeSolveTorStatsDistributionDimension(SolveTorProject proj, RFC.StatsDistribution stats_data, RFC.PropertyData prop, SolveTorStatsSamples input_sample_data) : base(proj, stats_data, prop)
        {
            this.input_sample_data = input_sample_data;
        }

        public override RFC.StatsSamples get_samples()
        {
            return input_sample_data;
        }

        protected override void CopyDerivedProperties(RFC.DataTypeStatsDimension other)
        {
            // We don't really have any, this class is just the base class copy
        }

        public override string Label
        {
            get
            {
                // Both the property and its distribution are needed; otherwise the label is empty.
                if (PropData != null && StatsData != null)
                {
                    var prop_name = StatsData.prop_name;
                    var temp_units = RFC.Units.GetUnitString(StatsData.unitType, Proj.Units);

                    // Try grabbing the display name for the property only if we have something to actuall try to grab it from
                    var temp_display_prop = StatsData.backing_class?.GetType().GetProperty(StatsData.prop_name)?.GetCustomAttribute<RFC.DisplayPropertyAttribute>();
                    // A DisplayProperty attribute found on the backing class property named
                    // prop_name replaces the raw name; the result reads 'property name : name
                    // (units)'.
                    if (temp_display_prop != null)
                    {
                        prop_name = temp_display_prop.displayString;
                    }

                    if (!string.IsNullOrWhiteSpace(temp_units))
                    {
                        return string.Format("{0} : {1} ({2})", PropData.Name, prop_name, temp_units);
                    }
                    else
                    {
                        return string.Format("{0} : {1}", PropData.Name, prop_name);
                    }
                }

                return "";
            }
        }
    }

    #endregion SolveTor Stats Data Types
}
