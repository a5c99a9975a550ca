/*
 * Undoable command that replaces a synthetic joint set's data for all stages and its parameters,
 * with Undo putting back the values captured when the action was built.
 */
using RFC;
using JointBlock_Model;
using JointBlock_Model.Model;

namespace JointBlock_UI.CommandEvents
{
    public class EditSyntheticJointAction : UndoableAction
    {
        private SyntheticJointData _newJointProperty;
        private SyntheticJointParameters _newJointParameters;
        private SyntheticJointData _oldJointProperty;
        private SyntheticJointParameters _oldJointParameters;
        private SyntheticJointsNode _jointNode;
        public EditSyntheticJointAction(
            SyntheticJointsNode jointsNode,
            SyntheticJointData jData,
            SyntheticJointParameters sjp,
            SyntheticJointParameters old_sjp
            ) : base("Edit Synthetic Joint Set")
        {
            _newJointProperty = jData;
            _newJointParameters = sjp;
            _jointNode = jointsNode;
            // The old data is read from the node at construction, so the action has to be built
            // before the node changes; the old parameters come from old_sjp instead.
            _oldJointProperty = new SyntheticJointData(_jointNode.SyntheticJointData);
            _oldJointParameters = new SyntheticJointParameters(old_sjp);
            Affects.Add("Mesh", false);
            Affects.Add("Results", true);
            Affects.Add(JointAffects.AFFECTS_JOINT_MESH_COMPUTATIONS, true);
            Affects.Add(JointAffects.AFFECTS_JOINT_OVERLAY, true);
            Affects.Add(JointAffects.AFFECTS_JOINT_TRACES, true);
        }

        public override bool Do()
        {
            // Data is applied before parameters here and in Undo.
            _jointNode.ApplyPropertyForAllStages(_newJointProperty);
            _jointNode.ApplyNewParameters(_newJointParameters);
            return true;
        }
        public override bool Undo()
        {
            _jointNode.ApplyPropertyForAllStages(_oldJointProperty);
            _jointNode.ApplyNewParameters(_oldJointParameters);
            return true;
        }
    }
}
