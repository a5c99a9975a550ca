/*
 * Yields computed blocks whose IDs come from a caller-supplied callback, looking each ID up in
 * every stage of a staged result, so an ID present in two stages yields two blocks.
 */
using System;
using System.Collections.Generic;

namespace SolveTor
{
    public class CurrentlyVisibleBlocksPicker : IPickerModel
    {
        #region Public Fields

        /// <summary>
        /// Must be set before GetBlocksFromResult is enumerated, which calls it without a null
        /// check; Clone and CopyFromOther copy the delegate reference.
        /// </summary>
        public Func<IEnumerable<int>> idToInvlude;

        #endregion Public Fields

        #region Public Properties

        // The name of the list of blocks based on the displayed result type
        public string NameOfBlockList => $"Filtered Blocks";

        // The name of the method of picking blocks
        public string NameOfPickerMethod => $"Currently Visible Blocks (Filtered Blocks)";

        #endregion Public Properties

        #region Public Methods

        public IPickerModel Clone()
        {
            var nv = new CurrentlyVisibleBlocksPicker();
            nv.CopyFromOther(this);
            return nv;
        }

        public void CopyFromOther(IPickerModel other)
        {
            if (other is CurrentlyVisibleBlocksPicker otherCasted)
            {
                idToInvlude = otherCasted.idToInvlude;
            }
        }

        public IEnumerable<ComputedBlock> GetBlocksFromResult(StagedComputedResultsBase result)
        {
            foreach (var stageRes in result.stagedResults)
            {
                // Runs lazily, once per stage, when the result is enumerated; IDs absent from a
                // stage's dictionary are skipped.
                var ids = idToInvlude();
                foreach (var id in ids)
                {
                    if (stageRes.ComputedBlocks.TryGetValue(id, out var block))
                        yield return block;
                }
            }
        }

        #endregion Public Methods
    }
}
