/*
 * Picks at most one computed block, the one with the stored ID, from a staged result; stages are
 * searched in order and the first stage holding that ID wins.
 */
using System.Collections.Generic;
using System.Linq;

namespace SolveTor
{
    public class IndividualBlockPickerMethod : IPickerModel
    {
        #region Public Fields

        /// <summary>
        /// Defaults to 0 on a new instance; Clone carries it over through CopyFromOther.
        /// </summary>
        public int blockID;

        #endregion Public Fields

        #region Public Properties

        public string NameOfBlockList => $"Block ID: {blockID}";

        public string NameOfPickerMethod => "Single Block";

        #endregion Public Properties

        #region Public Methods

        public IPickerModel Clone()
        {
            var nv = new IndividualBlockPickerMethod();
            nv.CopyFromOther(this);
            return nv;
        }

        public void CopyFromOther(IPickerModel other)
        {
            if (other is IndividualBlockPickerMethod otherCasted)
            {
                blockID = otherCasted.blockID;
            }
        }

        public IEnumerable<ComputedBlock> GetBlocksFromResult(StagedComputedResultsBase result)
        {
            // Returns on the first match, so later stages are never checked; if no stage holds the
            // ID the result is an empty sequence.
            foreach (var stage in result.stagedResults)
            {
                if (stage.ComputedBlocks.TryGetValue(blockID, out var block))
                {
                    return new[] { block };
                }
            }
            return Enumerable.Empty<ComputedBlock>();
        }

        #endregion Public Methods
    }
}
