/*
 * After stages change, clamps an imported bolt's install and removal stages to the project's
 * current stages through StageAdjuster and pushes the result into the bolt with an edit action.
 * Undo is the base no-op; the paired pre-action restores the old stages.
 */
using JointBlock_Model;
using JointBlock_Model.Model;
using RFC;
using RFC.Bolts;
using SolveTor;

namespace AlroRio
{
    /// <summary>
    /// <see cref="UndoableAction"/> for handling the staging settings of imported bolts when Stage Changes occur.
    /// </summary>
    /// <see cref="HandleImportBoltStageChangedPreAction"/>
    public class HandleImportBoltStageChangedPostAction : StageChangedPostAction
    {
        private SolveTorProject _proj;
        private ImportedBoltGeometryNode _node;

        public HandleImportBoltStageChangedPostAction(ImportedBoltGeometryNode node, SolveTorProject proj)
        {
            _node = node;
            _proj = proj; 
        }

        public override bool Do()
        {
            if (_node != null)
            {
                // Install is resolved first because removal is checked against it. With stages S1,
                // S2 and S3, a deleted install stage becomes S1, and a removal stage that is not
                // after S1 becomes AFTER_LAST.
                var newInstallStage = StageAdjuster.getInstallStage(_node.Property.StagingSettings.InstallStage, _proj);
                var newRemoveStage = StageAdjuster.getRemovalStage(newInstallStage, _node.Property.StagingSettings.RemovalStage, _proj);

                new EditSingleImportedBoltsAction(_node, _node.Name, _node.BoltGeometryDataList, _node.Property.ImportedBoltData, new StagingSettings(_proj.Stages, newInstallStage, newRemoveStage), false).Do();
                // The node's own staging settings are set to the same values passed to the edit
                // action.
                _node.Property.StagingSettings.InstallStage = newInstallStage;
                _node.Property.StagingSettings.RemovalStage = newRemoveStage;
            }
            return true;
        }
    }
}
