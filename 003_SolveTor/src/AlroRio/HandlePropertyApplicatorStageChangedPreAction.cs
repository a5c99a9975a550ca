/*
 * Before stages change, snapshots the install and removal stages of the property applicator that
 * owns a boundary-application node. When the applied property is a JointBlockLoadConditionsBase,
 * it also builds a StageDictionary from its load stage factors. Undo writes these values back and
 * stores the node's applied properties again. Do is sealed as a no-op in the base class.
 */
using JointBlock_Model;
using RFC;
using RFC.StageFactors;

namespace AlroRio
{
    /// <summary>
    /// <see cref="UndoableAction"/> for handling Property Applicator Phases.
    /// </summary>
    /// <see cref="HandlePropertyApplicatorStageChangedPostAction"/>
    public class HandlePropertyApplicatorStageChangedPreAction : StageChangedPreAction
    {
        private BoundaryApplicationGeometryNode _node;
        private PropertyApplicatorNode _opNode;
        private Stage _oldInstallStage;
        private Stage _oldRemoveStage;
        private StageDictionary<LoadStageFactors> _oldLoadStageFactors;

        public HandlePropertyApplicatorStageChangedPreAction(BoundaryApplicationGeometryNode node)
        {
            _node = node;
            _opNode = _node?.ParentOperation as PropertyApplicatorNode;

            // Both stages stay null when the parent is not a PropertyApplicatorNode; Undo skips
            // everything in that case.
            _oldInstallStage = _opNode?.Duration.InstallationStage;
            _oldRemoveStage = _opNode?.Duration.RemovalStage;

            if (_opNode != null)
            {
                var jointBlockLoadCondition = _opNode.AppliedProperty as JointBlockLoadConditionsBase;
                if (jointBlockLoadCondition != null)
                {
                    if (jointBlockLoadCondition != null)
                    {
                        // Stays null for other applied property types, and Undo then leaves
                        // StageFactors untouched.
                        _oldLoadStageFactors = new StageDictionary<LoadStageFactors>(jointBlockLoadCondition.StageFactors);
                    }
                }
            }
        }

        public override bool Undo()
        {
            if (_node != null && _opNode != null)
            {
                // Stages are restored only when the parent operation was a PropertyApplicatorNode
                // at the time the snapshot was taken.
                _opNode.Duration.InstallationStage = _oldInstallStage;
                _opNode.Duration.RemovalStage = _oldRemoveStage;
                if (_oldLoadStageFactors != null)
                {
                    (_opNode.AppliedProperty as LoadConditions).StageFactors = _oldLoadStageFactors;
                }
                // Called last, after the duration and factors are reset, matching the order used
                // in the post-action.
                _node.storeAppliedProperties();
            }
            return true;
        }
    }
}
