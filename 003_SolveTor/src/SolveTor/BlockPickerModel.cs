/*
 * Holds which blocks a picker targets: the current result set, the filtered blocks, or one block
 * by ID. The int constructor selects SingleBlock; the parameterless one leaves the option at
 * CurrentResultSet, the enum's first member, and BlockID at 1.
 */
using RFC;
using System;

namespace SolveTor
{
    public class BlockPickerModel
    {
        public int BlockID { get; set; } = 1;
        public enum BlockPickerOption
        {
            [DescriptionWithFileLabel("Current Results Set", "CurrentResultSet")]
            CurrentResultSet,
            /// <summary>
            /// This member is shown and saved as Filtered Blocks.
            /// </summary>
            [DescriptionWithFileLabel("Filtered Blocks", "FilteredBlocks")]
            VisibleBlocks,
            [DescriptionWithFileLabel("Single Block", "SingleBlock")]
            SingleBlock,
        }
        public BlockPickerModel() { }
        public BlockPickerModel(int block_id)
        {
            BlockID = block_id;
            blockPickerOption = BlockPickerOption.SingleBlock;
        }

        public BlockPickerOption blockPickerOption { get; set; }

    }
}
