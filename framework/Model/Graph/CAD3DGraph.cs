using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using devDept.Geometry;

namespace RFC
{
    /// <summary>
    /// An observable collection that holds each item once (adding an item it holds changes nothing) and also tells of each
    /// change just before it is made.
    /// </summary>
    public class PreviewObservableCollection<T> : ObservableCollection<T>
    {
        public event NotifyCollectionChangedEventHandler PreviewCollectionChanged;

        protected override void InsertItem(int index, T item)
        {
            if (Contains(item))
                return;
            PreviewCollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, item, index));
            base.InsertItem(index, item);
        }

        protected override void RemoveItem(int index)
        {
            PreviewCollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, this[index], index));
            base.RemoveItem(index);
        }

        protected override void SetItem(int index, T item)
        {
            PreviewCollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace, item, this[index], index));
            base.SetItem(index, item);
        }

        protected override void ClearItems()
        {
            PreviewCollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            base.ClearItems();
        }
    }

    /// <summary>The names of the graph's nodes, one per node UID.</summary>
    public partial class NodeNames
    {
        private readonly Dictionary<string, string> _uidToName = new Dictionary<string, string>();
        private readonly HashSet<string> _reserved = new HashSet<string>();

        /// <summary>Marks a name as taken without a node (e.g. one the user typed for what is being made).</summary>
        public void Add(string name) => _reserved.Add(name);

        /// <summary>
        /// Registers the name for the node: the name as given when no other node holds it, else the
        /// name with the first free number, e.g. "Bolt (2)".
        /// </summary>
        public string AddOrMakeUniqueName(string uid, string name)
        {
            var taken = new HashSet<string>(_uidToName.Where(kv => kv.Key != uid).Select(kv => kv.Value).Concat(_reserved));
            string unique = name;
            for (int i = 2; taken.Contains(unique); i++)
                unique = $"{name} ({i})";
            _uidToName[uid] = unique;
            return unique;
        }

        public bool Remove(string uid) => _uidToName.Remove(uid);
    }

    /// <summary>
    /// The model graph: the nodes in it, their names, the global offset of the model's
    /// coordinates, and the load magnitudes behind the drawing scale factors.
    /// </summary>
    public partial class CAD3DGraph : PropertyChangedRaiser
    {
        public const string JOINTSURFACE_ROLE = "JointSurface";
        public const string ANNOTATION_ROLE = "Annotation";
        public const string LOAD_ROLE = "Load";
        public const string GEOLOGY_ROLE = "Geology";
        public const string EXCAVATION_ROLE = "Excavation";

        /// <summary>Batches over more node links than this are worth a long node-list operation.</summary>
        public const int LONG_NODE_LIST_THRESHOLD = 100;

        protected PreviewObservableCollection<CAD3DNode> NodesWritable => Nodes;
        private int _longOperationDepth;
        private bool _changedDuringLongOperation;

        public CAD3DGraph(IStagedProject stagedProject)
        {
            StagedProject = stagedProject;
        }

        public IStagedProject StagedProject { get; }
        public NodeNames NodeNames { get; } = new NodeNames();
        public Vector3D GlobalOffset { get; set; } = new Vector3D(0, 0, 0);

        /// <summary>The nodes in the graph; listeners hear of each change before (Preview) and after it.</summary>
        public PreviewObservableCollection<CAD3DNode> Nodes { get; } = new PreviewObservableCollection<CAD3DNode>();
        public IEnumerable<GeometryNode> GeometryNodes => NodesWritable.OfType<GeometryNode>();

        public bool Contains(CAD3DNode node) => NodesWritable.Contains(node);

        #region Load magnitudes
        /// <summary>The greatest load magnitude of each load applicator, by its UID.</summary>
        public Dictionary<string, double> Magnitudes { get; } = new Dictionary<string, double>();

        /// <summary>Each applicator's magnitude over the greatest one, so the largest load draws at full size.</summary>
        public Dictionary<string, double> ScaleFactors { get; } = new Dictionary<string, double>();

        public void computeScaleFactors(bool raisePropertyChanged = false)
        {
            ScaleFactors.Clear();
            double max = Magnitudes.Values.Select(System.Math.Abs).DefaultIfEmpty(0).Max();
            foreach (var kv in Magnitudes)
                ScaleFactors[kv.Key] = max > 0 ? System.Math.Abs(kv.Value) / max : 1;
            if (raisePropertyChanged)
                RaisePropertyChanged(nameof(ScaleFactors));
        }
        #endregion

        #region Leaves
        /// <summary>True for the model's volumes (geology and excavation), as against joints, loads and annotations.</summary>
        public static bool GetIsExternalPiece(CAD3DNode node) =>
            node is GeometryNode && (node.Role == GEOLOGY_ROLE || node.Role == EXCAVATION_ROLE);

        /// <summary>The geometry nodes at the bottom of the graph that take part in the model.</summary>
        public IEnumerable<GeometryNode> getModelLeaves() =>
            GeometryNodes.Where(g => g.Children.Count == 0 && !(g is IUnusableGeometryNode)).ToList();

        /// <summary>The volumes of the model: its volume leaves that hold a closed volume, whatever loads and supports hang on them.</summary>
        public IList<GeometryNode> getExternalVolumeLeaves() => getVolumeLeaves().Where(n => GetIsExternalPiece(n) && Geometer.IsVolume(n.CleanEntity)).ToList();
        #endregion

        #region Adding and removing nodes
        /// <summary>Adds the node and its subtree to the graph (each once), with their names.</summary>
        internal void register(CAD3DNode node)
        {
            if (NodesWritable.Contains(node))
                return;
            NodesWritable.Add(node);
            NodeNames.AddOrMakeUniqueName(node.UID, node.Name);
            foreach (var child in node.Children)
                register(child);
            NodesChanged();
        }

        /// <summary>Takes the node and its subtree out of the graph; a child still held by a parent in the graph stays.</summary>
        internal void unregister(CAD3DNode node, ICollection<CAD3DNode> removed = null)
        {
            if (!NodesWritable.Remove(node))
                return;
            NodeNames.Remove(node.UID);
            removed?.Add(node);
            foreach (var child in node.Children)
                if (!child.Parents.Any(p => p != node && NodesWritable.Contains(p)))
                    unregister(child, removed);
            NodesChanged();
        }

        /// <summary>
        /// Takes ownership of the node: puts it, with its subtree, back into the graph under the
        /// parents it names, which get it back as a child.
        /// </summary>
        public bool addExistingNode(CAD3DNode node)
        {
            if (node == null)
                return false;
            foreach (var parent in node.Parents)
                if (!parent.Children.Contains(node))
                    parent.Children.Add(node);
            register(node);
            return true;
        }

        /// <summary>
        /// Takes the node and what hangs below it out of the graph and off its parents' children;
        /// the node keeps its own links, so addExistingNode can put it back. The removed nodes go
        /// into removed when it is given.
        /// </summary>
        public bool removeSubTreeFromGraph(CAD3DNode node, ICollection<CAD3DNode> removed = null)
        {
            if (node == null || !NodesWritable.Contains(node))
                return false;
            foreach (var parent in node.Parents)
                parent.Children.Remove(node);
            unregister(node, removed);
            return true;
        }
        #endregion

        /// <summary>The undoable deletion of the nodes; a project's graph may give its own kind.</summary>
        public virtual UndoableAction DeleteMultipleNodesAction(IReadOnlyList<CAD3DNode> nodes) => new RFC.DeleteMultipleNodesAction(nodes, this, true, false);

        #region Batching
        public bool getShouldBeginLongNodeListOperation(int numberOfLinks) =>
            _longOperationDepth == 0 && numberOfLinks > LONG_NODE_LIST_THRESHOLD;

        /// <summary>Until the matching end, changes to the node list are told once, at the end.</summary>
        public void beginLongNodeListOperation() => _longOperationDepth++;

        public void endLongNodeListOperation()
        {
            if (_longOperationDepth > 0 && --_longOperationDepth == 0 && _changedDuringLongOperation)
            {
                _changedDuringLongOperation = false;
                RaisePropertyChanged(nameof(Nodes));
            }
        }

        private void NodesChanged()
        {
            if (_longOperationDepth > 0)
                _changedDuringLongOperation = true;
            else
                RaisePropertyChanged(nameof(Nodes));
        }
        #endregion
    }
}
