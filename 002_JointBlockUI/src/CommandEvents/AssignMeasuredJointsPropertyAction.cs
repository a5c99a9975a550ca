/*
 * Undoable command that sets the joint property ID of the selected measured joints to the ID of a
 * given joint property. The constructor records each selected joint's current property ID. Do
 * writes the new ID into those same joint objects, and Undo writes the recorded IDs back. Both
 * then signal the change under the joint collection's name.
 */
using JointBlock_Model;
using JointBlock_Model.Actions;
using JointBlock_Model.Model;
using RFC;
using System;
using System.Collections.Generic;
using System.Linq;

namespace JointBlock_UI.CommandEvents
{
    public class AssignMeasuredJointsPropertyAction : UndoableAction
    {
        Dictionary<MeasuredJointData.IndividualMeasuredJoint, string> oldindividualMeasuredJoints;
        MeasuredJointData _measuredJointData;
        JointData _jointData;
        public AssignMeasuredJointsPropertyAction(IList<string> selectedJointIDs, MeasuredJointData mjd, JointData jointData) : base("Assign Joint Property to Measured Joints")
        {
            _measuredJointData = mjd;
            _jointData = jointData;
            Affects.Add("Mesh", false);
            Affects.Add("Results", true);
            Affects.Add(JointAffects.AFFECTS_JOINT_OVERLAY, true);


            // The capacity is only a hint. IDs that match no joint add nothing.
            oldindividualMeasuredJoints = new Dictionary<MeasuredJointData.IndividualMeasuredJoint, string>(selectedJointIDs.Count);

            // The selection is taken once here, so Do and Undo always act on the joints chosen at
            // construction. Every joint whose ID is selected is captured.
            foreach (var j in mjd.individualMeasuredJoints.Where(x => selectedJointIDs.Contains(x.ID)))
            {
                oldindividualMeasuredJoints[j] = j.JointPropID;
            }

        }

        public override bool Do()
        {
            foreach (var a in oldindividualMeasuredJoints.Keys)
            {
                a.JointPropID = _jointData.ID;
            }
            // The collection reference is unchanged because only values inside its items changed,
            // so this call is what reports the edit.
            _measuredJointData.InvokeChangelessEvent(nameof(MeasuredJointData.individualMeasuredJoints));
            return true;
        }
        public override bool Undo()
        {
            foreach (var a in oldindividualMeasuredJoints.Keys)
            {
                a.JointPropID = oldindividualMeasuredJoints[a];
            }
            _measuredJointData.InvokeChangelessEvent(nameof(MeasuredJointData.individualMeasuredJoints));

            return true;
        }
    }
}
