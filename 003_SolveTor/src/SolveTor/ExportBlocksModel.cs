/*
 * Holds export choices: filtered blocks only and block pyramids on by default, isJointPy off.
 */
namespace SolveTor
{
    public class ExportBlocksModel
    {
        public ExportBlocksModel() { }

        public bool isJointPy = false;
        public bool isBlockPyramid = true;
        public bool FilteredBlocksOnly = true;
    }

}
