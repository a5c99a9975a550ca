using System.Collections.Generic;
using System.Linq;

namespace RFC
{
    /// <summary>
    /// Takes one node (with what hangs below it) out of the graph, and an operation left with no output with it;
    /// undo puts them back under the same parents.
    /// </summary>
    public class DeleteNodeAction : UndoableAction
    {
        protected readonly CAD3DNode _node;
        protected readonly CAD3DGraph _graph;
        /// <summary>The roles of the node and of the nodes below it, which leave the graph with it.</summary>
        public readonly List<string> _roles;

        public DeleteNodeAction(CAD3DGraph graph, CAD3DNode node) : base("Delete " + node.Name)
        {
            _node = node;
            _graph = graph;
            var below = new HashSet<CAD3DNode>();
            var stack = new Stack<CAD3DNode>(new[] { node });
            while (stack.Count > 0)
                foreach (var c in stack.Pop().Children)
                    if (below.Add(c)) stack.Push(c);
            _roles = new[] { node }.Concat(below).Select(n => n.Role).Where(r => !string.IsNullOrEmpty(r)).Distinct().ToList();
        }

        public CAD3DNode NodeToDelete => _node;

        private bool _removed;
        private List<OperationNode> _emptiedOperations = new List<OperationNode>();

        /// <summary>A node already gone with an earlier deleted node is left as it is.</summary>
        public override bool Do()
        {
            _removed = _graph.Contains(_node) && _graph.removeSubTreeFromGraph(_node);
            _emptiedOperations = _removed ? _node.Parents.OfType<OperationNode>().Where(o => o.Children.Count == 0 && _graph.Contains(o)).ToList() : new List<OperationNode>();
            foreach (var operation in _emptiedOperations)
                _graph.removeSubTreeFromGraph(operation);
            return true;
        }

        public override bool Undo() => !_removed || _emptiedOperations.All(_graph.addExistingNode) && _graph.addExistingNode(_node);
    }

    /// <summary>
    /// Deletes several nodes, one sub-action each (undone in reverse). A sub-action affects
    /// "Results" when affectsResults is set and its node takes part in the analysis, and
    /// "External" when its node is the graph's external volume, or affectsExternal is set and its node is a volume of the model.
    /// </summary>
    public class DeleteMultipleNodesAction : UndoableAction
    {
        protected readonly List<UndoableAction> SubActions;

        public DeleteMultipleNodesAction(IReadOnlyList<CAD3DNode> nodes, CAD3DGraph graph, bool affectsResults, bool affectsExternal)
            : base("Delete")
        {
            SubActions = nodes.Select(n =>
            {
                var a = new DeleteNodeAction(graph, n);
                a.Affects["Results"] = affectsResults && !(n is IUnusableGeometryNode);
                if (affectsExternal && CAD3DGraph.GetIsExternalPiece(n) || n == graph.External)
                    a.Affects["External"] = true;
                return (UndoableAction)a;
            }).ToList();
            if (SubActions.Any(a => a.Affects.ContainsKey("External")))
                Affects["External"] = true;
        }

        /// <summary>True when any sub-action affects key.</summary>
        public bool getAnySubActionsAffectKey(string key) => SubActions.Any(a => a.Affects.TryGetValue(key, out bool v) && v);

        public override bool Do()
        {
            Log = "";
            bool ok = true;
            foreach (var a in SubActions)
                if (!a.Do())
                {
                    ok = false;
                    Log += "Failed: " + a.Name + "\n";
                }
            return ok;
        }

        public override bool Undo()
        {
            Log = "";
            bool ok = true;
            for (int i = SubActions.Count - 1; i >= 0; i--)
                if (!SubActions[i].Undo())
                {
                    ok = false;
                    Log += "Failed to undo: " + SubActions[i].Name + "\n";
                }
            return ok;
        }
    }
}
