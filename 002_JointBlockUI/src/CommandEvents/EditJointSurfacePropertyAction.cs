/*
 * Changes the joint property of one joint surface node across all stages, as an undoable step. The
 * constructor captures the node's current property. `Do` applies the new property, and `Undo`
 * applies the captured one. An exception from applying becomes `Log` and a false result.
 */
using JointBlock_Model;
using JointBlock_Model.Model;
using RFC;
using System;

namespace JointBlock_UI.CommandEvents
{
    public class EditJointSurfacePropertyAction : UndoableAction
	{
        private JointData _interfaceProperty;
        private JointData _interfacePropertyOld;
        private JointSurfaceGeometryNode _jnode;

        public EditJointSurfacePropertyAction(JointSurfaceGeometryNode n, JointData jData) : base("Edit Joint Surface Property")
        {
            _jnode = n;
            _interfaceProperty = jData;
            // The old value is read once, at construction. Undo restores the property the node had
            // when the action was built, even if it changed before `Do` ran.
            _interfacePropertyOld = _jnode.JointProperty;

            Affects.Add("Mesh", false);
            Affects.Add("Results", false);
            Affects.Add(JointAffects.AFFECTS_JOINT_OVERLAY, true);
        }

        public override bool Do()
        {
            var success = true;
            var log = "";

            try
            {
                _jnode.ApplyPropertyForAllStages(_interfaceProperty);
            }
            catch (Exception ex)
            {
                log = ex.Message;
                success = false;
            }

            Log = log;

            return success;
        }

        public override bool Undo()
        {
            var success = true;
            var log = "";

            try
            {
                _jnode.ApplyPropertyForAllStages(_interfacePropertyOld);
            }
            catch(Exception ex)
            {
                // Undo adds a prefix to the exception message, while `Do` reports the bare
                // message.
                log = "Failed to update Joint Surface. " + ex.Message;
                success = false;
            }

            Log = log;

            return success;
        }
	}
}
