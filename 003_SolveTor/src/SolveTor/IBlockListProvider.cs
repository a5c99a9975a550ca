/*
 * Declares three block-related contracts: a supplier of current and visible block IDs together
 * with the active results set and stage results, a source that yields computed blocks, and a
 * cloneable picker that extracts blocks from staged results.
 */
using System.Collections.Generic;

namespace SolveTor
{
    public interface IBlockListSupplier 
    {
        IList<int> getAllCurrentBlockIDs();
        IList<int> getAllVisibleBlockIDs();
        string ActiveResultsSetName { get; }
        ResultsForAStage GetCurrentResultsForStage();
    }

    public interface IBlockListSupplierExceptItActuallySuppliesBlocks
    {
        IEnumerable<ComputedBlock> GetBlocks();
    }
    public interface IPickerModel
    {
        string NameOfBlockList { get; }
        string NameOfPickerMethod { get; }
        IEnumerable<ComputedBlock> GetBlocksFromResult(StagedComputedResultsBase result);
        void CopyFromOther(IPickerModel other);
        IPickerModel Clone();
    }
}
