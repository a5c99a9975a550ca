/*
 * Snapshots the first PropertyData applied to a geometry node when constructed, before stages
 * change. On undo, it reapplies that snapshot across all stages. Do is sealed as a no-op in the
 * base class.
 */
using RFC;
using JointBlock_Model;

namespace AlroRio
{
    /// <summary>
    /// <see cref="UndoableAction"/> for handling applied properties phases.
    /// </summary>
    public class HandleAppliedPropertiesStageChangedPreAction : StageChangedPreAction
    {
        private RFC.GeometryNode _node;
        private RFC.PropertyData _oldPropertyData;

        public HandleAppliedPropertiesStageChangedPreAction(RFC.GeometryNode node)
        {
            _node = node;
            // Stays null when no node is given, and Undo then does nothing.
            _oldPropertyData = _node?.AppliedProperties.GetFirstOfType<RFC.PropertyData>();
        }

        public override bool Undo()
        {
            _node?.ApplyPropertyForAllStages(_oldPropertyData);
            return true;
        }
    }
}
