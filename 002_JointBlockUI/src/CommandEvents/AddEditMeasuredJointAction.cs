/*
 * Undoable command that defines a measured-joint property and, when the project has no
 * measured-joints node yet, adds a node for it to the project. Add or edit mode is fixed in the
 * constructor. Edit mode only runs or undoes the property action. Add mode also creates the node
 * on the first Do, re-attaches that same node on later Do calls, and removes it on Undo.
 */
using JointBlock_Model;
using JointBlock_Model.Model;
using RFC;
using System.Collections.Generic;
using System.Linq;

namespace JointBlock_UI.CommandEvents
{
    public class AddEditMeasuredJointAction : UndoableAction
    {
        private CAD3DProject _proj;
        private IJointActionProvider _jointProvider;
        private GeometryNode _gn;
        private MeasuredJointsNode _existingNode;
        private MeasuredJointData _jointProperty;
        private DefinePropertiesAction _prop_action;

        public AddEditMeasuredJointAction(CAD3DProject proj, IJointActionProvider jointProvider, MeasuredJointData jData) : base("Add Measured Joint")
        {
            _proj = proj;
            _jointProvider = jointProvider;
            _jointProperty = jData;

            // Only the first node returned is kept. A null result or an empty list leaves
            // _existingNode null, which selects add mode for every later Do and Undo.
            MeasuredJointsNode m = _jointProvider.GetMeasuredJointsNodes()?.FirstOrDefault();

            if (m is not null)
                //The assumption is that we are only to deal with one MeasuredJointsNode in the project
                _existingNode = m;

            Affects.Add("Mesh", false);
            Affects.Add("Results", true);
            Affects.Add(JointAffects.AFFECTS_JOINT_OVERLAY, true);
            Affects.Add(JointAffects.AFFECTS_JOINT_TRACES, true);
            Affects.Add(JointAffects.AFFECTS_JOINT_MESH_COMPUTATIONS, true);

            // jData is wrapped in a one-item list for the property action, and every branch of Do
            // and Undo runs or reverts that action.
            _prop_action = new DefinePropertiesAction(_proj, new List<PropertyData>() { jData }, MeasuredJointData.PROPERTY_TYPE_STRING, typeof(MeasuredJointData));

        }

        public override bool Do()
        {
            if (_existingNode is not null)
            {
                _prop_action.Do();
                return true;
            }
            // _gn is only set by an earlier Do that created a node, so this Do is a redo and
            // reuses that node instead of building a new one.
            if (_gn is not null)
                return redo();



            _prop_action.Do();

            // With a null or empty joint list no node is made and _gn stays null, so Undo will
            // only revert the property.
            if (_jointProperty.individualMeasuredJoints?.Count > 0)
            {
                _gn = _jointProvider.AddMeasuredJointNode("Measured Joints", _jointProperty);
                return _gn is not null;
            }
            else
                return true;
            
        }

        bool redo()
        {
            // On redo the node is re-added before the property is defined, and the returned value
            // reflects only the node re-add.
            var result = _jointProvider.AddExistingNode(_gn);
            _prop_action.Do();

            return result;
        }

        public override bool Undo()
        {
            Log = "";
            if(_existingNode is not null)
            {
                _prop_action.Undo();
                return true;
            }



            if (_gn is null)
            {
                _prop_action.Undo();
                return true;
            }
            // A failed removal is recorded in Log, which was cleared above, and the property is
            // still undone.
            var result = _jointProvider.RemoveSubTreeFromGraph(_gn);
            if (!result)
                Log = $"Failed to remove {_gn.Name}";

            _prop_action.Undo();
            return result;
        }
    }
}
