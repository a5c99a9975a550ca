/*
 * Applies a load as an undoable action: the first Do builds a LoadOperationNode and performs it,
 * and later Do calls reinstall that same node. A replacement load node, when given, is taken out
 * by Do and put back by Undo. The private remove and reinstall methods mirror each other: they
 * keep the graph, the graph's Magnitudes, the project's property data and the node's hidden host
 * parents in step, then recompute the scale factors. Two helpers go with it: a comparer of graph
 * nodes by UID and a unique-name picker.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace RFC
{
    /// <summary>Compares graph nodes by UID.</summary>
    public class CAD3DNodeEqualityComparer : IEqualityComparer<CAD3DNode>
    {
        /// <summary>
        /// Two null nodes are equal, and so are a null node and a node whose UID is null.
        /// </summary>
        public bool Equals(CAD3DNode a, CAD3DNode b) => a?.UID == b?.UID;
        /// <summary>
        /// Gives 0 for a null node or a null UID, which keeps it consistent with Equals.
        /// </summary>
        public int GetHashCode(CAD3DNode n) => n?.UID?.GetHashCode() ?? 0;
    }

    public partial class NodeNames
    {
        /// <summary>The name if no node or reservation holds it, else the name with the first free number, e.g. "Load (2)".</summary>
        public string GetUniqueName(string name)
        {
            // Names held by nodes and reserved names both count as taken.
            var taken = new HashSet<string>(_uidToName.Values.Concat(_reserved));
            string unique = name;
            // Numbering starts at 2: with "Load" and "Load (2)" taken, the loop returns "Load
            // (3)".
            for (int i = 2; taken.Contains(unique); i++)
                unique = $"{name} ({i})";
            return unique;
        }
    }

    /// <summary>
    /// Undoable: applies a load to faces, edges or vertices of nodes (a new load operation node with its
    /// pieces), optionally replacing an existing load node, which Undo puts back.
    /// </summary>
    public class AddLoadAction : UndoableAction
    {
        private readonly CAD3DProject _proj;
        private readonly CAD3DGraph _graph;
        private readonly List<GeometryNode> _parentNodes;
        private readonly List<EntityPiece> _pieces = new List<EntityPiece>();
        private readonly LoadConditions _load;
        private readonly BoundaryApplicationDuration _duration;
        private readonly GeometryNode _imprint_operand;
        private readonly List<GeometryNode> _imprint_nodes;
        private readonly BCApplicationWizardParameters _params;
        private readonly LoadOperationNode _replacement;
        private LoadOperationNode _newNode;

        public AddLoadAction(CAD3DProject proj, CAD3DGraph graph, IEnumerable<GeometryNode> parentNodes, IList<EntityPiece> faces,
            IList<EntityPiece> edges, IList<EntityPiece> vertices, LoadConditions load, BoundaryApplicationDuration duration = null,
            GeometryNode imprint_operand = null, List<GeometryNode> imprint_nodes = null, BCApplicationWizardParameters params_ = null,
            LoadOperationNode replacement_node = null) : base("Add Load")
        {
            _proj = proj;
            _graph = graph;
            _parentNodes = parentNodes.ToList();
            // Faces, edges and vertices go into one list in that order, and null lists are
            // skipped.
            foreach (var l in new[] { faces, edges, vertices })
                if (l != null)
                    _pieces.AddRange(l);
            _load = load;
            _duration = duration ?? BoundaryApplicationDuration.AllStages;
            _imprint_operand = imprint_operand;
            _imprint_nodes = imprint_nodes;
            _params = params_;
            _replacement = replacement_node;
            // The mesh is marked affected only when an imprint operand is given.
            Affects.Add("Mesh", _imprint_operand != null);
            Affects.Add("Results", true);
        }

        public LoadOperationNode op_node => _newNode;

        public override bool Do()
        {
            Log = "";
            // A failed removal of the replacement does not stop the new load; it only makes Do
            // return false.
            bool result = _replacement == null || remove(_replacement);
            // The node is built only on the first Do, so a redo keeps the same UID that is used as
            // the Magnitudes key.
            if (_newNode == null)
            {
                _newNode = new LoadOperationNode(Guid.NewGuid().ToString(), _load.Name, _parentNodes, _pieces, _load, _duration, _graph,
                    _imprint_operand, _imprint_nodes, _params);
                if (!_newNode.perform())
                {
                    Log = "Failed to apply " + _load.Name + " on\n" + string.Join("", _parentNodes.Select(n => "\t" + n.Name));
                    // Clearing the node makes the next Do try to build it again, and lets Undo
                    // skip its removal.
                    _newNode = null;
                    return false;
                }
                // The imprint operands that hosted the load are recorded; none: the not_direct_host marker.
                if (_imprint_nodes != null && _params != null)
                {
                    _params.geom_node_ids.Clear();
                    _params.geom_node_ids.AddRange(_imprint_nodes.Select(n => n.UID));
                    if (_imprint_nodes.Count == 0)
                        _params.geom_node_ids.Add(BCApplicationWizardParameters.not_direct_host);
                }
            }
            // The reinstall comes first in the expression, so it runs even when the replacement's
            // removal failed.
            return reinstall(_newNode) && result;
        }

        public override bool Undo()
        {
            Log = "";
            bool result = _newNode == null || remove(_newNode);
            if (_replacement != null)
                result &= reinstall(_replacement);
            return result;
        }

        /// <summary>Takes the load node, its pieces, its magnitude, its property and its hidden hosts (e.g. the wizard's shape) out.</summary>
        private bool remove(LoadOperationNode node)
        {
            // The hidden host parents are removed after the node, and reinstall adds them back
            // before it.
            bool result = _graph.removeSubTreeFromGraph(node);
            _graph.Magnitudes.Remove(node.UID);
            if (node.AppliedProperty != null)
                result &= _proj.RemovePropertyData(node.AppliedProperty);
            foreach (var parent in node.Parents.OfType<GeometryNode>().Where(p => p.hide_from_visibility_tree))
                _graph.removeSubTreeFromGraph(parent);
            // The scale factors are recomputed because an entry of Magnitudes has just been
            // removed.
            _graph.computeScaleFactors(true);
            return result;
        }

        private bool reinstall(LoadOperationNode node)
        {
            foreach (var parent in node.Parents.OfType<GeometryNode>().Where(p => p.hide_from_visibility_tree))
                _graph.addExistingNode(parent);
            bool result = _graph.addExistingNode(node);
            if (node.AppliedProperty != null)
                result &= _proj.AddPropertyData(node.AppliedProperty);
            if (node.AppliedProperty is LoadConditions load)
                _graph.Magnitudes[node.UID] = load.greatestMagnitude(true);
            _graph.computeScaleFactors(true);
            return result;
        }
    }
}
