/*
 * Records an imported bolt's install and removal stages at construction, before stages change. On
 * undo it reapplies them through an edit action and also writes them directly to the node's
 * staging settings. Do is sealed as a no-op in the base class.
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
    /// <see cref="HandleImportBoltStageChangedPostAction"/>
    public class HandleImportBoltStageChangedPreAction : StageChangedPreAction
    {
        private SolveTorProject _proj;
        private ImportedBoltGeometryNode _node;
        private Stage _oldInstallStage;
        private Stage _oldRemoveStage;

        public HandleImportBoltStageChangedPreAction(ImportedBoltGeometryNode node, SolveTorProject proj)
        {
            _node = node;
            // Null-conditional reads leave both snapshots null when no node is given; Undo then
            // skips all work because it checks _node.
            _oldInstallStage = node?.Property.StagingSettings.InstallStage;
            _oldRemoveStage = node?.Property.StagingSettings.RemovalStage;
            _proj = proj;
        }

        public override bool Undo()
        {
            if (_node != null)
            {
                // _proj supplies only the stage list for the restored StagingSettings.
                new EditSingleImportedBoltsAction(_node, _node.Name, _node.BoltGeometryDataList, _node.Property.ImportedBoltData, new StagingSettings(_proj.Stages, _oldInstallStage, _oldRemoveStage), false).Do();
                _node.Property.StagingSettings.InstallStage = _oldInstallStage;
                _node.Property.StagingSettings.RemovalStage = _oldRemoveStage;
            }
            return true;
        }
    }
}
