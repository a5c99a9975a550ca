/*
 * Undoable command that adds a support pressure operation through the load provider and can
 * replace an existing one. Do first takes any replacement node out of the graph. On the first run
 * it asks the provider to build the new node and registers its property data; on later runs it
 * reinstalls the node kept from the first run. Undo removes the new node and reinstalls the
 * replaced one, using the paired remove and reinstall helpers. Failures are and-ed into the
 * boolean result and described in Log.
 */
using RFC;
using System.Collections.Generic;
using JointBlock_Model;
using JointBlock_Model.Model;

namespace JointBlock_UI.CommandEvents
{
    public class AddSupportPressureAction : UndoableAction
    {
        /// <summary>
        /// Wizard parameters whose geom_node_ids list Do overwrites with the UIDs of
        /// _imprint_operand0 after the provider has built the node.
        /// </summary>
        private BCApplicationWizardParameters _params;
        private GeometryNode _imprint_operand;
        private List<GeometryNode> _imprint_operand0;
        /// <summary>
        /// Existing operation node that this action replaces: removed in Do and reinstalled in
        /// Undo. Null when nothing is replaced.
        /// </summary>
        private SupportPressureOperationNode _replacement_node;
        private ILoadActionProvider _loadProvider;
        private List<GeometryNode> _parentNodes;
        private IList<EntityPiece> _faces;
        private IList<EntityPiece> _edges;
        private IList<EntityPiece> _vertices;
        private SupportPressureConditions _appliedProperty;
        private BoundaryApplicationDuration _duration;
        /// <summary>
        /// Set by the first successful Do and kept after Undo, so that a later Do reinstalls this
        /// same node instead of building another.
        /// </summary>
        private OperationNode _newNode;
        public OperationNode op_node => _newNode;

        public AddSupportPressureAction(
            ILoadActionProvider loadProvider,
            IEnumerable<GeometryNode> parentNodes,
            IList<EntityPiece> faces,
            IList<EntityPiece> edges,
            IList<EntityPiece> vertices,
            SupportPressureConditions appliedProperty,
            BoundaryApplicationDuration duration = null,
            GeometryNode imprint_operand = null,
            List<GeometryNode> imprint_operand0 = null,
            BCApplicationWizardParameters params_ = null,
            SupportPressureOperationNode replacement_node_ = null
            ) : base("Add Support Pressure")
        {
            _params = params_;
            _imprint_operand = imprint_operand;
            _imprint_operand0 = imprint_operand0;
            _replacement_node = replacement_node_;
            _loadProvider = loadProvider;
            // The parent sequence is copied into a list so it is enumerated once here and can be
            // walked again for the failure message.
            _parentNodes = new List<GeometryNode>(parentNodes);
            _faces = faces;
            _edges = edges;
            _vertices = vertices;
            _appliedProperty = appliedProperty;
            // A null duration falls back to AllStages.
            if (duration == null)
            {
                _duration = BoundaryApplicationDuration.AllStages;
            }
            else
            {
                _duration = duration;
            }
            _newNode = null;
            // The mesh is marked affected only when an imprint operand is given; results are
            // always marked.
            Affects.Add("Mesh", _imprint_operand != null);
            Affects.Add("Results", true);
        }

        private bool RemovePrevSupportPressure(SupportPressureOperationNode old_sp)
        {
            bool result = true;
            Log = "";
            // Each child geometry node is told to remove itself before the operation's magnitude
            // entry and subtree leave the graph.
            foreach (SupportPressureGeometryNode spg in old_sp.Children)
            {
                spg.Call("Remove");
            }
            _loadProvider.RemoveMagnitudeFromGraph(old_sp.UID);
            // result is reassigned at this point, so the return value comes from the subtree
            // removal and the steps after it.
            result = _loadProvider.RemoveSubTreeFromGraph(old_sp);
            // Property data is removed only when the applied property is
            // SupportPressureConditions.
            SupportPressureConditions lc = old_sp.AppliedProperty as SupportPressureConditions;
            if (lc != null)
            {
                result &= _loadProvider.RemovePropertyData(lc);
            }

            // Only parents flagged hide_from_visibility_tree are removed along with the operation;
            // visible parent geometry stays in the graph.
            foreach (CAD3DNode parent in old_sp.Parents)
            {
                if ((parent as GeometryNode)?.hide_from_visibility_tree ?? false)
                {
                    result &= _loadProvider.RemoveSubTreeFromGraph(parent as GeometryNode);
                }
            }
            _loadProvider.ComputeScaleFactors(true);
            return result;
        }

        /// <summary>
        /// Reverses RemovePrevSupportPressure: hidden parents are re-added first, then the
        /// operation node, then its property data and its greatest magnitude.
        /// </summary>
        private bool ReinstallPrevSupportPressure(SupportPressureOperationNode old_sp)
        {
            bool result = true;
            foreach (CAD3DNode parent in old_sp.Parents)
            {
                if ((parent as GeometryNode)?.hide_from_visibility_tree ?? false)
                {
                    result &= _loadProvider.AddExistingNode(parent as GeometryNode);
                }
            }
            result &= _loadProvider.AddExistingNode(old_sp);
            SupportPressureConditions lc = old_sp.AppliedProperty as SupportPressureConditions;
            if (lc != null)
            {
                result &= _loadProvider.AddPropertyData(lc);
                _loadProvider.UpdateMagnitudeFromGraph(old_sp.UID, lc.greatestMagnitude(true));
            }
            _loadProvider.ComputeScaleFactors(true);
            return result;
        }

        public override bool Do()
        {
            bool result = true;
            Log = "";
            //Remove previous support pressure
            if (_replacement_node != null)
            {
                // The replaced node leaves the graph before the new one is added.
                result &= RemovePrevSupportPressure(_replacement_node);
            }

            if (_newNode == null)
            {
                _newNode = _loadProvider.AddSupportPressure(_parentNodes, _faces, _edges, _vertices, _appliedProperty, _duration, _imprint_operand, _imprint_operand0, _params);
                // A null node means the provider could not apply the property; _newNode stays
                // null, so the next Do tries to build it again.
                if (_newNode == null)
                {
                    result = false;
                    // For a property named P on parents A and B, Log becomes "Failed to apply P
                    // on\n\tA\tB".
                    Log = "Failed to apply " + _appliedProperty.Name + " on\n";
                    foreach (GeometryNode node in _parentNodes)
                    {
                        Log += "\t" + node.Name;
                    }
                }
                else
                {
                    _loadProvider.AddPropertyData(_appliedProperty);
                    // The imprint operand UIDs are recorded in the wizard parameters; an empty
                    // list records not_direct_host in their place.
                    if (_imprint_operand0 != null)
                    {
                        _params.geom_node_ids.Clear();
                        foreach (var imprint_op in _imprint_operand0)
                        {
                            _params.geom_node_ids.Add(imprint_op.UID);
                        }
                        if (_imprint_operand0.Count == 0)
                        {
                            _params.geom_node_ids.Add(BCApplicationWizardParameters.not_direct_host);
                        }
                    }
                }
            }
            else
            {
                //Restore everything
                result &= ReinstallPrevSupportPressure(_newNode as SupportPressureOperationNode);
                // Uses the same failure message as a failed first build.
                if (!result)
                {
                    Log = "Failed to apply " + _appliedProperty.Name + " on\n";
                    foreach (GeometryNode node in _parentNodes)
                    {
                        Log += "\t" + node.Name;
                    }
                }
            }
            return result;
        }

        public override bool Undo()
        {
            bool result = true;
            Log = "";
            // Skipped when Do never produced a node, so only the replaced node is reinstalled.
            if (_newNode != null)
            {
                result &= RemovePrevSupportPressure(_newNode as SupportPressureOperationNode);
            }
            //Restore old Support Pressure
            if (_replacement_node != null)
            {
                // The old node is reinstalled only after the new one has been removed.
                result &= ReinstallPrevSupportPressure(_replacement_node);
            }
            if (!result)
            {
                Log += " Failed to remove " + _newNode.Name;
            }

            return result;
        }
    }
}
