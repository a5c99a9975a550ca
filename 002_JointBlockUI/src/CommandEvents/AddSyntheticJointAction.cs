/*
 * Undoable command that creates a synthetic joint set node through the joint provider, under a
 * fresh GUID and a name the provider derives from "Synthetic Joint Set" and makes unique. The
 * first Do builds the node and keeps it in _gn; a later Do re-adds that same node, and Undo
 * removes its subtree from the graph.
 */
using System;
using JointBlock_Model;
using RFC;
using JointBlock_Model.Model;

namespace JointBlock_UI.CommandEvents
{
    public class AddSyntheticJointAction : UndoableAction
    {
        private IJointActionProvider _jointProvider;
        private GeometryNode _gn;
        private SyntheticJointData _jointProperty;
        private SyntheticJointParameters _jointParameters;
        public AddSyntheticJointAction(
            IJointActionProvider jointProvider,
            SyntheticJointData jData,
            SyntheticJointParameters sjp
            ) : base("Add Synthetic Joint Set")
        {
            _jointProvider = jointProvider;
            _jointProperty = jData;
            _jointParameters = sjp;
            Affects.Add("Mesh", false);
            Affects.Add("Results", true);
            Affects.Add(JointAffects.AFFECTS_JOINT_OVERLAY, true);
            Affects.Add(JointAffects.AFFECTS_JOINT_TRACES, true);
        }
        public override bool Do()
        {
            // A stored node means the action has already built it, so redo reuses it rather than
            // creating a second set under a new GUID.
            if(_gn != null)
            {
                return redo();
            }

            string uid = Guid.NewGuid().ToString();
            string initial_name = "Synthetic Joint Set";
            string name = _jointProvider.AddOrMakeUniqueName(uid, initial_name);
            _gn = _jointProvider.AddSyntheticJointNode(uid, name, _jointProperty, _jointParameters);
            // False when the provider built no node; _gn then stays null and the next Do attempts
            // creation again.
            return _gn != null;
        }
        private bool redo()
        {
            return _jointProvider.AddExistingNode(_gn);
        }
        public override bool Undo()
        {
            Log = "";
            bool result = _jointProvider.RemoveSubTreeFromGraph(_gn);
            if (!result)
            {
                Log = "Failed to remove " + _gn.Name;
            }
            return result;
        }
    }
}
