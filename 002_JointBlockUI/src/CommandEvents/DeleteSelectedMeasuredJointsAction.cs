/*
 * Undoable command that deletes the selected measured joints by swapping the data's joint list
 * between two lists built in the constructor. If no joints would remain, it also deletes the whole
 * measured-joints node from the project's geometry graph. Do runs that node deletion before
 * setting the reduced list. Undo reverts the node deletion before restoring the full list.
 */
using JointBlock_Model;
using JointBlock_Model.Actions;
using JointBlock_Model.Model;
using RFC;
using System;
using System.Collections.Generic;

namespace JointBlock_UI.CommandEvents
{
    public class DeleteSelectedMeasuredJointsAction : UndoableAction
    {
        List<MeasuredJointData.IndividualMeasuredJoint> oldindividualMeasuredJoints;
        List<MeasuredJointData.IndividualMeasuredJoint> newindividualMeasuredJoints;
        MeasuredJointData _propertyData;
        bool _removeWholeNode;
        GeometryNode measuredJointsNode;
        RFC.DeleteMultipleNodesAction dmna;
        public DeleteSelectedMeasuredJointsAction(IList<string> selectedJointIDs, MeasuredJointData mjd, MeasuredJointsNode mj_node, CAD3DProject proj) : base("Delete Measured Joints")
        {
            _propertyData = mjd;
            Affects.Add("Mesh", false);
            Affects.Add("Results", true);
            Affects.Add(JointBlock_Model.Model.JointAffects.AFFECTS_JOINT_OVERLAY, true);
            Affects.Add(JointBlock_Model.Model.JointAffects.AFFECTS_JOINT_MESH_COMPUTATIONS, true);
            Affects.Add(JointBlock_Model.Model.JointAffects.AFFECTS_JOINT_TRACES, true);

            // Both are separate copies, so assigning one to the data never alters the other. The
            // old list keeps every joint, and the new one drops those whose ID is selected.
            oldindividualMeasuredJoints = new List<MeasuredJointData.IndividualMeasuredJoint>(mjd.individualMeasuredJoints);
            newindividualMeasuredJoints = new List<MeasuredJointData.IndividualMeasuredJoint>(mjd.individualMeasuredJoints);
            newindividualMeasuredJoints.RemoveAll(x => selectedJointIDs.Contains(x.ID));

            // Example: with three joints and all three IDs selected, zero remain, so the node is
            // deleted too. Selecting two of them leaves one joint, and only the list changes.
            if (newindividualMeasuredJoints.Count == 0)
            {
                _removeWholeNode = true;
                measuredJointsNode = mj_node;
                var lst = new List<CAD3DNode>() { mj_node };
                dmna = new JointBlock_Model.Actions.DeleteMultipleNodesAction(proj.GeomGraph, lst);
            }
        }

        public override bool Do()
        {
            if (_removeWholeNode && dmna is not null)
                dmna.Do();

            // The list object itself is assigned, so a Do after an Undo reassigns the same new
            // list instead of filtering again.
            _propertyData.individualMeasuredJoints = newindividualMeasuredJoints;


            return true;
        }
        public override bool Undo()
        {
            if (_removeWholeNode && dmna is not null)
                dmna.Undo();            

            // The original list instance from construction is restored, including the deleted
            // joints.
            _propertyData.individualMeasuredJoints = oldindividualMeasuredJoints;

            return true;
        }
    }
}
