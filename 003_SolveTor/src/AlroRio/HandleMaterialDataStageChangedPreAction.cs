/*
 * Builds a StageDictionary from a material's stage factors when constructed. On undo, it assigns
 * that dictionary back as the material's StageFactors, reversing the pruning done by the paired
 * post-action.
 */
using JointBlock_Model;
using RFC;
using RFC.StageFactors;

namespace AlroRio
{
    /// <summary>
    /// <see cref="UndoableAction"/> for handling <see cref="MaterialData.StageFactors"/> when Stage Changes occur.
    /// </summary>
    /// <see cref="HandleMaterialDataStageChangedPostAction"/>
    public class HandleMaterialDataStageChangedPreAction : StageChangedPreAction
    {
        private MaterialData _materialData;
        private StageDictionary<MaterialStageFactors> _oldMaterialStageFactors;

        public HandleMaterialDataStageChangedPreAction(MaterialData materialData)
        {
            _materialData = materialData;
            // Reads materialData.StageFactors directly, so a null material throws here instead of
            // being skipped.
            _oldMaterialStageFactors = new StageDictionary<MaterialStageFactors>(materialData.StageFactors);
        }


        public override bool Undo()
        {
            _materialData.StageFactors = _oldMaterialStageFactors;
            return true;
        }
    }
}
