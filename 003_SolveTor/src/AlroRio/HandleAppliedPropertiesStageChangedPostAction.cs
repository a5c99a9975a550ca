using RFC;
using JointBlock_Model;

namespace AlroRio
{
    /// <summary>
    /// <see cref="UndoableAction"/> to be called after stages changed within the SolveTorProject to reapply the node's property to all stages.
    /// </summary>
    public class HandleAppliedPropertiesStageChangedPostAction : StageChangedPostAction
    {
        private RFC.GeometryNode _node;
        private RFC.PropertyData _oldPropertyData;

        public HandleAppliedPropertiesStageChangedPostAction(RFC.GeometryNode node)
        {
            _node = node;
            // The property is captured at construction, before the stage change, and reapplied
            // afterwards so newly added stages get it too.
            _oldPropertyData = _node?.AppliedProperties.GetFirstOfType<RFC.PropertyData>();
        }

        public override bool Do()
        {
            // Applying to all stages fills entries for added stages and keeps the node uniform; a
            // null node makes this a no-op.
            _node?.ApplyPropertyForAllStages(_oldPropertyData);
            return true;
        }
    }
}
