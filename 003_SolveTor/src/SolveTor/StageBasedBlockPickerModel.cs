/*
 * Picks the blocks of one stage that satisfy the chosen result set's predicate, looking the stage
 * up by its UID in a staged result.
 */
using System.Collections.Generic;
using System.Linq;

namespace SolveTor
{
    public class StageBasedBlockPickerModel : IPickerModel
    {
        #region Public Fields

        /// <summary>
        /// Both fields must be set before the names or blocks are read, since they are dereferenced
        /// without null checks; Clone copies both references.
        /// </summary>
        public RFC.Stage StageToUse;

        public ThingsAComputedBlockCanBe ResultSetToUse;

        #endregion Public Fields

        #region Public Properties

        public string NameOfBlockList => $"{ResultSetToUse.DisplayName} Blocks - {StageToUse.Name}";

        public string NameOfPickerMethod => "Results Set";

        #endregion Public Properties

        #region Public Methods

        public IPickerModel Clone()
        {
            var nv = new StageBasedBlockPickerModel();
            nv.CopyFromOther(this);
            return nv;
        }

        public void CopyFromOther(IPickerModel other)
        {
            if (other is StageBasedBlockPickerModel otherCasted)
            {
                StageToUse = otherCasted.StageToUse;
                ResultSetToUse = otherCasted.ResultSetToUse;
            }
        }

        public IEnumerable<ComputedBlock> GetBlocksFromResult(StagedComputedResultsBase result)
        {
            // A stage with no results yields an empty sequence; the filter is lazy, so the
            // predicate runs only when callers enumerate.
            if (result.stagedResults.TryGetValue(StageToUse.UID, out var blocks))
            {
                return blocks.ComputedBlocks.Where(ResultSetToUse.predicate);
            }
            else
            {
                return Enumerable.Empty<ComputedBlock>();
            }
        }

        #endregion Public Methods
    }
}
