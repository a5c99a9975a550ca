/*
 * Provides the chart contexts for SolveTor statistics: a cumulative plot with one results axis and
 * a scatter plot with two. Each context takes its block list from a picker model, wrapped in a
 * PickerModelBasedBlockListSupplier. The copy constructors call Clone on the source's picker model
 * and rebuild any results data types over the clone. They then run copyProperties to carry the
 * source's settings into the new objects. For the scatter plot, input-variable samples are
 * repeated to line up with the result samples. The highlight filter also rejects negative block
 * factor of safety values.
 */
using RFC;

namespace SolveTor
{
    public class SolveTorCumulativeEvaluationContext : CumulativeEvaluationContext
    {
        /// <summary>
        /// Picker model whose block list name appears in ChartTitle; copyProperties updates it from
        /// another context.
        /// </summary>
        private IPickerModel blockListSupplier_;

        /// <summary>
        /// Sets the single axis to a results dimension over the given picker model, using the
        /// default chart type.
        /// </summary>
        public SolveTorCumulativeEvaluationContext(SolveTorProject proj, IPickerModel blockListSupplier) : base(proj)
        {
            this.DataType = new DataTypeSolveTorStatsResultsDimension(proj, new PickerModelBasedBlockListSupplier(proj, blockListSupplier), SolveTorCharting.DEFAULT_CHART_TYPE);
            this.blockListSupplier_ = blockListSupplier;
        }

        public SolveTorCumulativeEvaluationContext(SolveTorCumulativeEvaluationContext other) : base(other)
        {
            this.blockListSupplier_ = other.blockListSupplier_.Clone();
            // A result data type is rebuilt over the copy's picker model; copyProperties then
            // copies the source's settings into it.
            var proj = other.Proj as SolveTorProject;
            this.DataType = other.DataType is DataTypeSolveTorStatsResultsDimension ? new DataTypeSolveTorStatsResultsDimension(proj, new PickerModelBasedBlockListSupplier(proj, this.blockListSupplier_), SolveTorCharting.DEFAULT_CHART_TYPE) : other.DataType;
            this.copyProperties(other);
        }

        /// <summary>
        /// Copies the data type settings and then the picker model state from other; a null other
        /// changes nothing. The direct cast needs DataType to be a SolveTorDataTypeStatsDimension
        /// or null, and a null DataType skips only the settings copy.
        /// </summary>
        public void copyProperties(SolveTorCumulativeEvaluationContext other)
        {
            if (other != null)
            {
                ((SolveTorDataTypeStatsDimension)this.DataType)?.CopyProperties(other.DataType);
                this.blockListSupplier_.CopyFromOther(other.blockListSupplier_);
            }
        }

        public override string Label => "";

        public IPickerModel BlockListSupplier => this.blockListSupplier_;

        /// <summary>
        /// Example: with a data type labelled X and a block list named B, the title is "Cumulative
        /// Plot of X [B]".
        /// </summary>
        public override string ChartTitle
        {
            get
            {
                string blkName = this.blockListSupplier_.NameOfBlockList;
                return string.Format("Cumulative Plot of {0} [{1}]", this.DataType.Label, blkName);
            }
        }
    }

    /// <summary>
    /// Scatter plot context whose two axes read from one block list supplier built over the same
    /// picker model.
    /// </summary>
    public class SolveTorScatterPlotEvaluationContext : ScatterPlotEvaluationContext
    {
        private IPickerModel blockListSupplier_;

        public SolveTorScatterPlotEvaluationContext(SolveTorProject proj, IPickerModel blockListSupplier) : base(proj)
        {
            // Both axes are given this one supplier, so they read the same block list.
            PickerModelBasedBlockListSupplier blk_list_supplier = new PickerModelBasedBlockListSupplier(proj, blockListSupplier);
            this.DataType = new DataTypeSolveTorStatsResultsDimension(proj, blk_list_supplier, SolveTorCharting.DEFAULT_CHART_TYPE);
            this.DataType2 = new DataTypeSolveTorStatsResultsDimension(proj, blk_list_supplier, SolveTorCharting.DEFAULT_CHART_TYPE2);
            this.blockListSupplier_ = blockListSupplier;
        }

        public SolveTorScatterPlotEvaluationContext(SolveTorScatterPlotEvaluationContext other) : base(other)
        {
            // The picker model is cloned, and the result data types are rebuilt over it, one
            // block list supplier for both axes, before copyProperties copies the source's
            // settings into them.
            this.blockListSupplier_ = other.blockListSupplier_.Clone();
            var proj = other.Proj as SolveTorProject;
            PickerModelBasedBlockListSupplier blk_list_supplier = new PickerModelBasedBlockListSupplier(proj, this.blockListSupplier_);
            this.DataType = other.DataType is DataTypeSolveTorStatsResultsDimension ? new DataTypeSolveTorStatsResultsDimension(proj, blk_list_supplier, SolveTorCharting.DEFAULT_CHART_TYPE) : other.DataType;
            this.DataType2 = other.DataType2 is DataTypeSolveTorStatsResultsDimension ? new DataTypeSolveTorStatsResultsDimension(proj, blk_list_supplier, SolveTorCharting.DEFAULT_CHART_TYPE2) : other.DataType2;
            this.copyProperties(other);
        }

        /// <summary>
        /// Same steps as the cumulative version, but for both axes; each cast needs that axis to be
        /// a SolveTorDataTypeStatsDimension or null.
        /// </summary>
        public void copyProperties(SolveTorScatterPlotEvaluationContext other)
        {
            if (other != null)
            {
                ((SolveTorDataTypeStatsDimension)this.DataType)?.CopyProperties(other.DataType);
                ((SolveTorDataTypeStatsDimension)this.DataType2)?.CopyProperties(other.DataType2);
                this.blockListSupplier_.CopyFromOther(other.blockListSupplier_);
            }
        }

        /// <summary>
        /// Builds samples for an input variable that line up index by index with the result
        /// samples, which hold several variations per input sample. Example: 10 input samples and
        /// 35 results give 35 / 10 = 3 variations, so data_count is 30. all_data is added to
        /// data_range three times, which places input sample k at positions k, k+10 and k+20. The
        /// last 5 results have no matching entry.
        /// </summary>
        private static StatsSamples createCorrectedScatterSamples(DataTypeSolveTorStatsDistributionDimension inputVariableDataType, DataTypeSolveTorStatsResultsDimension resultDataType)
        {
            StatsSamples scatterSamples = new StatsSamples(inputVariableDataType.samples.name);

            int samples_count = inputVariableDataType.samples.num_samples;
            int results_count = resultDataType.samples.num_samples;
            // Guards the division below against a zero sample count; if either count is zero, no
            // data is added.
            if (samples_count > 0 && results_count > 0)
            {
                // Integer division drops any remainder, so extra results beyond a whole multiple
                // are not covered.
                int num_variations = results_count / samples_count;
                scatterSamples.data_count = samples_count * num_variations;
                for (int vid = 0; vid < num_variations; ++vid)
                {
                    scatterSamples.data_range += inputVariableDataType.samples.all_data;
                }
            }

            return scatterSamples;
        }

        /// <summary>
        /// When X is an input variable and Y is a result, the X samples are repeated to match the
        /// result count. Otherwise the X axis's own samples are returned.
        /// </summary>
        public override StatsSamples GetDataTypeSamples()
        {
            DataTypeSolveTorStatsDistributionDimension inputVarData = this.DataType as DataTypeSolveTorStatsDistributionDimension;
            if (inputVarData != null)
            {
                DataTypeSolveTorStatsResultsDimension resultData = this.DataType2 as DataTypeSolveTorStatsResultsDimension;
                if (resultData != null)
                {
                    return createCorrectedScatterSamples(inputVarData, resultData);
                }
            }

            return this.DataType.samples;
        }

        /// <summary>
        /// Mirror of GetDataTypeSamples with the axes swapped: Y is stretched when it is the input
        /// variable and X is a result.
        /// </summary>
        public override StatsSamples GetDataType2Samples()
        {
            DataTypeSolveTorStatsDistributionDimension inputVarData = this.DataType2 as DataTypeSolveTorStatsDistributionDimension;
            if (inputVarData != null)
            {
                DataTypeSolveTorStatsResultsDimension resultData = this.DataType as DataTypeSolveTorStatsResultsDimension;
                if (resultData != null)
                {
                    return createCorrectedScatterSamples(inputVarData, resultData);
                }
            }
            return this.DataType2.samples;
        }

        public IPickerModel BlockListSupplier => this.blockListSupplier_;

        public override string ChartTitle
        {
            get
            {
                string blkName = this.blockListSupplier_.NameOfBlockList;
                return string.Format("Scatter Plot of {0} vs {1} [{2}]", this.DataType.Label, this.DataType2.Label, blkName);
            }
        }

        public override string Label => "";

        /// <summary>
        /// Decides whether a sample is highlighted. With no filter set, no filters, or highlighting
        /// off, the result is false. In all-pass mode, any failing filter rejects the sample. In
        /// any-pass mode, the first qualifying pass accepts it.
        /// </summary>
        public override bool DoesSampleAtIndexPassAllFilters(int sampleIndex)
        {
            if (sample_filters == null) return false;

            bool must_all_pass = sample_filters.GetDataMustPassAllFilters();
            System.Collections.Generic.List<SampleFilter> filters = sample_filters.filters;
            // This check comes before any value is read, so turning highlighting off gives false
            // even when every filter would pass.
            if (filters.Count == 0 || !bHighlightData)
            {
                return false;
            }

            foreach (SampleFilter f in filters)
            {
                foreach (DataTypeStatsDimension st in all_dimensions)
                {
                    // A filter is applied only if the same dimension object is in all_dimensions;
                    // filters on any other dimension are skipped.
                    if (st == f.stats_dim)
                    {
                        double val = st.samples.get_data(sampleIndex);

                        if (must_all_pass)
                        {
                            if (!f.is_valid(val))
                            {
                                return false;
                            }
                            else if ((f.stats_dim as DataTypeSolveTorStatsResultsDimension)?.resultType == Results.ResultType.BlockFactorOfSafety && val < 0)
                            {
                                // The filter accepted the value, but a negative block factor of
                                // safety is still rejected in all-pass mode.
                                return false;
                            }
                        }
                        else
                        {
                            if (f.is_valid(val))
                            {
                                // A passing value does not count if it is a negative block factor
                                // of safety; the loops then go on to the remaining filters.
                                if ((f.stats_dim as DataTypeSolveTorStatsResultsDimension)?.resultType != Results.ResultType.BlockFactorOfSafety || val >= 0)
                                {
                                    return true;
                                }
                            }
                        }
                    }
                }
            }

            // Reaching this point in all-pass mode means no filter rejected the sample, so the
            // result is true; in any-pass mode nothing qualified, so it is false.
            return must_all_pass;
        }
    }
}
