using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Media;
using devDept.Eyeshot.Entities;
using devDept.Geometry;

namespace RFC
{
    public partial class Geometer
    {
        /// <summary>True for a closed mesh (every edge shared by two triangles) that holds a volume.</summary>
        public static bool IsVolume(Entity entity)
        {
            if (!(entity is Mesh m) || m.Triangles == null || m.Triangles.Length < 4)
                return false;
            var edges = new Dictionary<(int, int), int>();
            foreach (IndexTriangle t in m.Triangles)
                foreach (var (a, b) in new[] { (t.V1, t.V2), (t.V2, t.V3), (t.V3, t.V1) })
                {
                    var key = a < b ? (a, b) : (b, a);
                    edges[key] = edges.TryGetValue(key, out int n) ? n + 1 : 1;
                }
            if (edges.Values.Any(n => n != 2))
                return false;
            double v6 = 0;
            foreach (IndexTriangle t in m.Triangles)
            {
                Point3D p = m.Vertices[t.V1], q = m.Vertices[t.V2], r = m.Vertices[t.V3];
                v6 += p.X * (q.Y * r.Z - q.Z * r.Y) - p.Y * (q.X * r.Z - q.Z * r.X) + p.Z * (q.X * r.Y - q.Y * r.X);
            }
            return Math.Abs(v6) > 1e-12;
        }
    }

    /// <summary>An operation node left in the graph after its geometry was discarded.</summary>
    public abstract class DiscardedOperationNode : OperationNode
    {
        protected DiscardedOperationNode(string uid, string name, CAD3DGraph graph) : base(uid, name, graph) { }
    }

    /// <summary>A geometry node whose geometry was discarded.</summary>
    public abstract class DiscardedGeometryNode : GeometryNode
    {
        protected DiscardedGeometryNode(string uid, string name, Entity entity, CAD3DGraph graph) : base(uid, name, entity, graph, true, false) { }
    }

    public partial class CAD3DNode
    {
        /// <summary>True for a node that is the external volume or a piece made from it.</summary>
        public bool IsExternalPiece { get; set; }
    }

    public partial class GeometryNode
    {
        /// <summary>True for the graph's external node (the volume the model is cut from).</summary>
        public bool IsExternal { get; set; }
    }

    // The external volume, roles and defaults of a graph, which a project's graph overrides.
    public partial class CAD3DGraph
    {
        protected GeometryNode _external;
        /// <summary>Without an external volume, divide-all is refused unless this is set.</summary>
        protected bool canDivideWithoutExternal = true;
        private readonly List<ICollectionView> _nodeViews = new List<ICollectionView>();
        private readonly Dictionary<string, PropertyData> _colourProperties = new Dictionary<string, PropertyData>();

        /// <summary>The volume the model is cut from (null: none set).</summary>
        public GeometryNode External => _external;

        /// <summary>Property applicators are detached from geometry an operation replaces.</summary>
        public bool DetachPropertyApplicatorNodeOnGeomOperation { get; set; }

        /// <summary>The property a new node gets when none is given.</summary>
        public PropertyData DefaultPropertyData { get; set; }

        public PropertyData GetCurrentDefaultProperty() => DefaultPropertyData;

        public static void SetIsExternal(GeometryNode node, bool isExternal) => node.IsExternal = isExternal;

        public static void SetIsExternalPiece(CAD3DNode node, bool isExternalPiece) => node.IsExternalPiece = isExternalPiece;

        /// <summary>The boreholes of the model (none in a graph without).</summary>
        public virtual BoreholeContainer borehole_container => null;

        /// <summary>Whether geometry in the role affects the property ("Mesh", "Results").</summary>
        public virtual bool RoleAffects(string role, string property) => false;

        public bool NodeAffects(CAD3DNode node, string property) => node != null && RoleAffects(node.Role, property);

        public bool NodesAffect(IEnumerable<GeometryNode> nodes, string property) => nodes != null && nodes.Any(n => NodeAffects(n, property));

        /// <summary>Sets what an editor action affects ("Mesh", "Results"); the extra parameter is what the action works on.</summary>
        public virtual void SetAffectsFlagsForCommonActions(UndoableAction action, object extra_param = null) { }

        /// <summary>The roles the node may take: those whose applicable node types include it.</summary>
        public virtual List<string> GetApplicableRoles(CAD3DNode node) =>
            typeof(CAD3DGraph).GetFields().Where(f => f.IsLiteral && f.Name.EndsWith("_ROLE")).Select(f => (string)f.GetValue(null))
                .Where(r => Roles.IsApplicable(r, node)).ToList();

        public virtual bool SettingNodeToConstructionAffectsMesh() => false;

        /// <summary>The role new geometry takes on the view tab.</summary>
        public virtual string GetInitialGeometryRole(string cur_view_tab) => CONSTRUCTION_ROLE;

        public virtual bool CanTransformNode(GeometryNode g) => true;

        public virtual PropertyData GetDefaultProperty(CAD3DNode node) => GetDefaultProperty(node.Role);

        /// <summary>The property new geometry in the role gets: the default property for the model's volumes, else none.</summary>
        public virtual PropertyData GetDefaultProperty(string geometryRole) =>
            geometryRole == GEOLOGY_ROLE || geometryRole == EXCAVATION_ROLE ? DefaultPropertyData : StagedProject?.DummyPropOb();

        /// <summary>A plain property of that name and colour (one per name), for nodes shown in a colour of their own.</summary>
        public PropertyData GetDefaultProperty(string name, Color colour)
        {
            if (!_colourProperties.TryGetValue(name, out PropertyData p))
                _colourProperties[name] = p = new DummyProperty { Name = name, Colour = colour };
            return p;
        }

        /// <summary>Makes the node (in the graph, or null) the external volume; false when it already is.</summary>
        public virtual bool setExternal(GeometryNode newExt)
        {
            if (_external == newExt)
                return false;
            if (newExt != null && !Contains(newExt))
                throw new Exception("Attempting to set a non-existent node as External.");
            if (_external != null)
                SetIsExternal(_external, false);
            if (newExt != null)
                SetIsExternal(newExt, true);
            var old = _external;
            _external = newExt;
            RaisePropertyChanged("External", old, newExt);
            if (old != null)
                updateIsExternalPiece(false, old);
            if (newExt != null)
                updateIsExternalPiece(true, newExt);
            return true;
        }

        /// <summary>As setExternal(newExt); the operations taken off the old external volume (its divide) are given back.</summary>
        public virtual bool setExternal(Project proj, GeometryNode newExt, out IList<OperationNode> oldSubTrees, bool remove_divided = true) =>
            setExternal(proj, newExt, out oldSubTrees, out _, remove_divided);

        /// <summary>
        /// As setExternal(newExt); with remove_divided, the divide-all operations below the old external volume are
        /// taken out of the graph and given back in oldSubTrees (newSubTrees: operations added, none here).
        /// </summary>
        public virtual bool setExternal(Project proj, GeometryNode newExt, out IList<OperationNode> oldSubTrees, out IList<OperationNode> newSubTrees, bool remove_divided = true)
        {
            oldSubTrees = new List<OperationNode>();
            newSubTrees = new List<OperationNode>();
            if (remove_divided && _external != null)
                foreach (var op in _external.Children.OfType<DivideAllOperationNode>().ToList())
                {
                    oldSubTrees.Add(op);
                    removeSubTreeFromGraph(op);
                }
            return setExternal(newExt);
        }

        /// <summary>Marks the nodes and everything below them as pieces of the external volume, or not.</summary>
        protected virtual void updateIsExternalPiece(bool isExternal, params CAD3DNode[] nodes)
        {
            if (nodes == null || nodes.Length == 0)
                return;
            topoSort(nodes, true, true, out IList<CAD3DNode> order);
            foreach (var node in order)
                SetIsExternalPiece(node, isExternal);
        }

        /// <summary>
        /// The nodes in topological order (every node before its children): with includeDescendants the nodes
        /// below them too; with parentsFirst false, the reverse order. False when the links hold a cycle.
        /// </summary>
        public bool topoSort(IEnumerable<CAD3DNode> nodes, bool includeDescendants, bool parentsFirst, out IList<CAD3DNode> order)
        {
            var set = new HashSet<CAD3DNode>(nodes);
            if (includeDescendants)
            {
                var stack = new Stack<CAD3DNode>(set);
                while (stack.Count > 0)
                    foreach (var c in stack.Pop().Children)
                        if (set.Add(c))
                            stack.Push(c);
            }
            var inDegree = set.ToDictionary(n => n, n => n.Parents.Count(set.Contains));
            var ready = new Queue<CAD3DNode>(set.Where(n => inDegree[n] == 0));
            var sorted = new List<CAD3DNode>();
            while (ready.Count > 0)
            {
                var n = ready.Dequeue();
                sorted.Add(n);
                foreach (var c in n.Children.Where(set.Contains))
                    if (--inDegree[c] == 0)
                        ready.Enqueue(c);
            }
            if (!parentsFirst)
                sorted.Reverse();
            order = sorted;
            return sorted.Count == set.Count;
        }

        /// <summary>The geometry leaves that are not boundary applications (operations applying properties and boreholes aside).</summary>
        public virtual IEnumerable<GeometryNode> getVolumeAndBoreholeLeaves() => getVolumeLeaves();

        /// <summary>The geometry nodes with no children but property applicators, boundary applications aside.</summary>
        public virtual IEnumerable<GeometryNode> getVolumeLeaves() =>
            GeometryNodes.Where(n => !(n is BoundaryApplicationGeometryNode) && !n.Children.Any(c => !(c is PropertyApplicatorNode)));

        /// <summary>The model leaves a cut may split: its volumes.</summary>
        public virtual IEnumerable<GeometryNode> GetCutableNodes() =>
            getModelLeaves().Where(n => (n.Role == GEOLOGY_ROLE || n.Role == EXCAVATION_ROLE) && Geometer.IsVolume(n.CleanEntity));

        /// <summary>The node with that UID.</summary>
        public IGraphGeometryNode getGraphGeometryNodeFromID(string uid) => GeometryNodes.FirstOrDefault(n => n.UID == uid);

        /// <summary>A view over the nodes that is refreshed whenever the nodes change.</summary>
        public void registerNodeCollectionView(ICollectionView view)
        {
            _nodeViews.Add(view);
            PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == nameof(Nodes))
                    view.Refresh();
            };
        }

        /// <summary>Until the matching end, changes to the nodes are told once, at the end.</summary>
        public void BeginTotalSuppression() => beginLongNodeListOperation();

        public void EndTotalSuppression() => endLongNodeListOperation();

        /// <summary>The entity moved from the graph's coordinates (about GlobalOffset) to world coordinates; a copy when clone is set.</summary>
        public Entity ApplyGlobalOffset(Entity entity, bool clone)
        {
            var e = clone ? (Entity)entity.Clone() : entity;
            e.Translate(GlobalOffset.X, GlobalOffset.Y, GlobalOffset.Z);
            return e;
        }
    }
}
