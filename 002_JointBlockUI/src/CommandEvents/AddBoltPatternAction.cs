/*
 * Adds a bolt pattern to the geometry graph as an undoable step, optionally replacing an existing
 * bolt node. The first Do builds the node through the bolt action provider and keeps it in
 * newNode; later Do calls re-add that same node instead of building a new one, and Undo takes it
 * out again. When a replacement node is given, Do first removes it together with its hidden parent
 * geometry nodes, and Undo reinstalls it after removing the new pattern. Each Do, Undo, removal
 * and reinstall ends by asking the provider to refresh the bolt overlay table.
 */
using RFC;
using System.Collections.Generic;
using JointBlock_UI.View;
using devDept.Geometry;
using JointBlock_Model;
using devDept.Graphics;
using Xceed.Wpf.Toolkit;
using JointBlock_Model.Model;

namespace JointBlock_UI.CommandEvents
{
    public class AddBoltPatternAction : UndoableAction
    {
        /// <summary>
        /// Wizard parameters; after the first successful build their geom_node_ids are rewritten
        /// from _imprint_operand0.
        /// </summary>
        BCApplicationWizardParameters _params;

        GeometryNode                _imprint_operand;
        List<GeometryNode>          _imprint_operand0;
        /// <summary>
        /// Existing bolt that this action takes out in Do and puts back in Undo; null when nothing
        /// is replaced.
        /// </summary>
        BoltOperationNode           _replacement_node;
    //--------------------------------------------------

        IBoltActionProvider     _boltActionProvider;
        List<GeometryNode>      _parent_nodes;

        List<EntityPiece>       _faces;
        List<Point3D>           _locations;
        /// <summary>
        /// Passed unchanged to AddBoltPatternToGraph together with the faces and locations.
        /// </summary>
        Dictionary<int, int>    _point_to_entity_piece;

        BoltApplicationProperties   _boltAppProps;
        BlockJointBoltData          _appliedProperty;
        BoundaryApplicationDuration _duration;

        public AddBoltPatternAction(IBoltActionProvider boltActionProvider, List<GeometryNode> parent_nodes, 
            List<EntityPiece> faces, List<Point3D> locations, Dictionary<int, int> point_to_entity_piece, 
            BoltApplicationProperties boltAppProps, BlockJointBoltData appliedProperty, 
            BoundaryApplicationDuration duration, GeometryNode imprint_operand, 
            List<GeometryNode> imprint_operand0, BCApplicationWizardParameters params_, BoltOperationNode replacement_node_ = null)
            : base("Add Bolt Pattern")

        {
            _boltActionProvider     = boltActionProvider;
            _parent_nodes           = parent_nodes;
            _faces                  = faces;
            _locations              = locations;
            _point_to_entity_piece  = point_to_entity_piece;
            _boltAppProps           = boltAppProps;
            _appliedProperty        = appliedProperty;
            _duration               = duration;
            newNode                 = null;
            _imprint_operand        = imprint_operand;
            _imprint_operand0       = imprint_operand0;
            _params                 = params_;
            _replacement_node       = replacement_node_;

            // Marks the step as affecting results but not the mesh.
            Affects.Add("Mesh", false);
            Affects.Add("Results", true);
            // The overlay table is refreshed already at construction, before any Do.
            _boltActionProvider.SignalBoltOverlayTableUpdate();
        }

        /// <summary>
        /// Removes the bolt subtree, then each parent that is a GeometryNode flagged
        /// hide_from_visibility_tree. Results are combined with &amp;=, so every removal is still
        /// attempted after a failure and the method returns false if any of them failed.
        /// </summary>
        private bool RemovePrevBolt(BoltOperationNode old_bolt)
        {
            bool r_val = true;
            Log = "";

            r_val &= _boltActionProvider.RemoveSubTreeFromGraph(old_bolt);
            foreach(var parent in old_bolt.Parents)
			{
                // Parents that are not a GeometryNode give null here and are left in place.
                if ((parent as GeometryNode)?.hide_from_visibility_tree ?? false)
                {
                    r_val &= _boltActionProvider.RemoveSubTreeFromGraph(parent as GeometryNode);
                }
			}

            _boltActionProvider.SignalBoltOverlayTableUpdate();
            return r_val;
        }

        /// <summary>
        /// Reverse of RemovePrevBolt: hidden parents are added back first and the bolt last, so the
        /// bolt returns after the nodes it hangs from. Any failed add makes the result false.
        /// </summary>
        private bool ReinstallPrevBolt(BoltOperationNode old_bolt)
        {
            bool r_val = true;
            foreach (var parent in old_bolt.Parents)
            {
                if ((parent as GeometryNode)?.hide_from_visibility_tree ?? false)
                {
                    r_val &= _boltActionProvider.AddExistingNode(parent as GeometryNode);
                }
            }
            r_val &= _boltActionProvider.AddExistingNode(old_bolt);

            _boltActionProvider.SignalBoltOverlayTableUpdate();
            return r_val;
        }

		/// <summary>
		/// Null until the first Do builds it; once set, Do reinstalls this node rather than
		/// building another.
		/// </summary>
		public OperationNode newNode { get; protected set; }

		public override bool Do()
        {
            bool r_val = true;
            Log = "";

            if (_replacement_node != null)
            {
                r_val &= RemovePrevBolt(_replacement_node);
            }

            if (newNode == null)
            {
                r_val = false;
                // Built only on the first Do; a redo restores this same node object.
                newNode = _boltActionProvider.AddBoltPatternToGraph(_parent_nodes, _faces, _locations
                                                                 , _point_to_entity_piece, _boltAppProps
                                                                 , _appliedProperty, _duration, _imprint_operand, _imprint_operand0, _params);

                if (newNode == null)
                {
                    // The log puts each parent name after a tab on one line, e.g. "Failed to apply
                    // B on\n\tA\tC".
                    Log = "Failed to apply " + _appliedProperty.Name + " on\n";
                    foreach (var model in _parent_nodes)
                    {
                        Log += "\t" + model.Name;
                    }
                }
                else
                {
                    // A null list leaves the ids untouched; an empty list stores only the
                    // not_direct_host marker. For example, operands with UIDs 4 and 9 give ids [4,
                    // 9].
                    if (_imprint_operand0 != null)
                    {
                        _params.geom_node_ids.Clear();
                        foreach (var item in _imprint_operand0)
                        {
                            _params.geom_node_ids.Add(item.UID);
                        }
                        if (_imprint_operand0.Count == 0)
                        {
                            _params.geom_node_ids.Add(BCApplicationWizardParameters.not_direct_host);
                        }
                    }

                    r_val = true;
                }
            }
            else
            {
                // Redo path: puts back the node built on the first Do, together with its hidden
                // parents.
                r_val &= ReinstallPrevBolt(newNode as BoltOperationNode);

                if (!r_val)
                {
                    Log = "Failed to apply " + _appliedProperty.Name + " on\n";
                    foreach (var model in _parent_nodes)
                    {
                        Log += "\t" + model.Name;
                    }
                }
            }

            _boltActionProvider.SignalBoltOverlayTableUpdate();
            return r_val;
        }

        public override bool Undo()
        {
            bool r_val = true;
            Log = "";
            if (newNode != null)
            {
                // The pattern is removed first so the replaced bolt is reinstalled into a graph
                // without it.
                r_val &= r_val = RemovePrevBolt(newNode as BoltOperationNode);
            }

            if (_replacement_node != null)
            {
                r_val &= ReinstallPrevBolt(_replacement_node);
            }

            if (!r_val)
            {
                // newNode can be null here, in which case only the prefix text is logged.
                Log += " Failed to remove " + newNode?.Name;
            }

            _boltActionProvider.SignalBoltOverlayTableUpdate();
            return r_val;
        }
    }
}
