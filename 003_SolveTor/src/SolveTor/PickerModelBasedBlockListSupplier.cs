/*
 * Adapts a picker model into a block supplier by applying it to the project's computed results as
 * they stand on each GetBlocks call; with no project or no computed results yet it returns an
 * empty sequence without running the picker.
 */
using CSharpFunctionalExtensions;
using System.Collections.Generic;
using System.Linq;

namespace SolveTor
{
    public class PickerModelBasedBlockListSupplier : IBlockListSupplierExceptItActuallySuppliesBlocks
    {
        #region Instance Fields

        // This project can be null (copies)
        private readonly SolveTorProject proj;

        // Should not be used if the project is null
        private readonly IPickerModel pickerModel;

        #endregion Instance Fields

        #region Constructors

        public PickerModelBasedBlockListSupplier(SolveTorProject proj, IPickerModel pickerModel)
        {
            this.proj = proj;
            this.pickerModel = pickerModel;
        }

        #endregion Constructors

        #region Private Methods

        /// <summary>
        /// Maps both a null project and missing results to None.
        /// </summary>
        private Maybe<StagedComputedResultsBase> GetResultsFromProj()
        {
            StagedComputedResultsBase results = proj?.computedResults;
            return results != null ? Maybe<StagedComputedResultsBase>.From(results) : Maybe<StagedComputedResultsBase>.None;
        }

        #endregion Private Methods

        #region IBlockListSupplierExceptItActuallySuppliesBlocks Methods

        public IEnumerable<ComputedBlock> GetBlocks()
        {
            var maybe_results = GetResultsFromProj();
            if (maybe_results.HasValue)
            {
                // The picker is dereferenced only here, so it must be non-null whenever the
                // project has results.
                return pickerModel.GetBlocksFromResult(maybe_results.Value);
            }
            else
            {
                return Enumerable.Empty<ComputedBlock>();
            }
        }


        #endregion IBlockListSupplierExceptItActuallySuppliesBlocks Methods
    }
}
