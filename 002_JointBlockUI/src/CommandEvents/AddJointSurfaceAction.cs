/*
 * Wraps the adding of one joint surface as an undoable step. The first `Do` asks the provider to
 * build a joint surface node from the given geometry nodes and joint data. Later calls re-add that
 * same node instead of building a new one. When the node is in the graph, its parent geometry
 * nodes are hidden. `Undo` removes the node's subtree and shows the parents again.
 */
using JointBlock_Model;
using JointBlock_Model.Model;
using RFC;
using System.Collections.Generic;
using System.Linq;

namespace JointBlock_UI.CommandEvents
{
    public class AddJointSurfaceAction : UndoableAction
	{
        private IJointActionProvider _jointProvider;
        private IEnumerable<GeometryNode> _gns;
        private JointData _interfaceProperty;
        private JointSurfaceOperationNode _op;

        public AddJointSurfaceAction(IJointActionProvider jointProvider, IEnumerable<GeometryNode> gns, JointData jData) : base("Add Joint Surface")
        {
            _jointProvider = jointProvider;
            _gns = gns;
            _interfaceProperty = jData;

            Affects.Add("Mesh", false);
            Affects.Add("Results", false);
            Affects.Add(JointAffects.AFFECTS_JOINT_OVERLAY, true);
            Affects.Add(JointAffects.AFFECTS_JOINT_TRACES, true);
        }

        public override bool Do()
        {
            // A stored node means the action already ran once and was undone, so this is a redo of
            // the same node instance.
            if(_op is not null)
            {
                return redo();
            }

            // The provider's log is kept whether or not a node came back, so the reason for a
            // failure reaches `Log`.
            _op = _jointProvider.AddJointSurfaceNode(_gns, _interfaceProperty, out string log);
            var success = _op is not null;

            if (success)
            {
                set_visible(false);
            }

            Log = log;

            return success;
        }

        private bool redo()
        {
            var success = _jointProvider.AddExistingNode(_op);

            if (success)
            {
                set_visible(false);
            }

            return success;
        }

        public override bool Undo()
        {
            Log = "";
            var success = _jointProvider.RemoveSubTreeFromGraph(_op);

            if (!success)
            {
                Log = "Failed to remove " + _op.Name;
                return success;
            }

            // Parents are shown again only after the removal succeeds, so a failed undo leaves
            // them hidden.
            set_visible(true);

            return success;
        }

        private void set_visible(bool visible)
        {
            // Returns quietly when no node was created or the node has no parent list.
            if (_op?.Parents is null) return;

            // Only parents that are `GeometryNode`s are touched; the others are filtered out by
            // the `as` cast plus the null check.
            foreach (GeometryNode? cgn in _op.Parents.Select(n => n as GeometryNode).Where(gn => gn is not null))
            {
                cgn.IsVisibleOverride = visible;
            }
        }
	}
}
