using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Runtime.CompilerServices;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Eyeshot.Environment;
using devDept.Geometry;

namespace RFC
{
    /// <summary>Something picked in the view: an entity, its level, and the graph node it belongs to.</summary>
    public interface IViewIndependentEntityWrapper
    {
        Entity Entity { get; }
        EntityLevel EntityLevel { get; }
        GeometryNode ViewIndependentNode { get; }
    }

    public partial class GeometryNode : IViewIndependentEntityWrapper
    {
        /// <summary>The node's (first) clean entity.</summary>
        public Entity Entity => CleanEntity;
        EntityLevel IViewIndependentEntityWrapper.EntityLevel => EntityLevel.Part;
        public GeometryNode ViewIndependentNode => this;
    }

    public partial class EntityPiece : IViewIndependentEntityWrapper
    {
        public GeometryNode ViewIndependentNode => Node;
    }

    /// <summary>
    /// What is selected in the view of the graph (whole nodes or pieces of them) and what the
    /// pointer last hit. The view itself draws nothing here; a node leaving the graph leaves the
    /// selection.
    /// </summary>
    public partial class ActivePieces
    {
        public List<IViewIndependentEntityWrapper> SelectedGeometry { get; } = new List<IViewIndependentEntityWrapper>();
        public IEnumerable<IViewIndependentEntityWrapper> SelectedNodes => SelectedGeometry.Where(w => w is GeometryNode);
        public IEnumerable<EntityPiece> SelectedFaces => SelectedGeometry.OfType<EntityPiece>().Where(w => w.EntityLevel == EntityLevel.Face);

        /// <summary>The level picks select at.</summary>
        public EntityLevel EntityLevelSelectionFilter { get; set; } = EntityLevel.GeometryNode;

        /// <summary>What the pointer last hit in the view: the node, its piece (the node itself at the node level) and the point.</summary>
        public GeometryNode HitNode { get; set; }
        public IViewIndependentEntityWrapper HitPiece { get; set; }
        public Point3D HitPoint { get; set; }

        public event EventHandler SelectionChanged;

        public void ClearSelection(object sender)
        {
            foreach (IViewIndependentEntityWrapper w in SelectedGeometry)
                Unpick(w);
            SelectedGeometry.Clear();
            HitNode = null;
            HitPiece = null;
            HitPoint = null;
            SelectionChanged?.Invoke(sender, EventArgs.Empty);
        }

        /// <summary>
        /// A pick in the view: each entity picked or dropped (its node through its EntityData) enters or leaves the
        /// selection at the filter's level, as its node (selected while any of its entities is) or as a piece of it.
        /// </summary>
        public void OnViewSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            bool byNode = EntityLevelSelectionFilter == EntityLevel.GeometryNode;
            foreach (Entity entity in e.AddedItems.Concat(e.RemovedItems).Select(i => i.Item).OfType<Entity>())
                if (entity.EntityData is GeometryNode node)
                {
                    SelectedGeometry.RemoveAll(w => byNode ? w == node : w is EntityPiece p && p.Entity == entity);
                    if (byNode ? node.CleanEntities.Any(c => c.Selected) : entity.Selected)
                        SelectedGeometry.Add(byNode ? node : (IViewIndependentEntityWrapper)new EntityPiece(node, entity, EntityLevelSelectionFilter));
                }
            SelectionChanged?.Invoke(sender, EventArgs.Empty);
        }

        /// <summary>
        /// The pointer over an entity in the view (a line of the stand-in's list, moved over or clicked): the hit is its node, its piece at
        /// the filter's level and a point of it: a vertex's point, a point on a face or mesh (the centre of its largest triangle), else the
        /// mean of its vertices (the middle of an edge). Off the entities (null) there is no hit piece or point; the node last hit stays
        /// (a pattern's Pick button takes the polyline from it).
        /// </summary>
        public void OnViewHit(object sender, Entity entity)
        {
            HitPiece = null;
            HitPoint = null;
            if (!(entity?.EntityData is GeometryNode node))
                return;
            HitNode = node;
            HitPiece = EntityLevelSelectionFilter == EntityLevel.GeometryNode ? node : (IViewIndependentEntityWrapper)new EntityPiece(node, entity, EntityLevelSelectionFilter);
            var v = entity.Vertices;
            var largest = (entity as Mesh)?.Triangles.OrderByDescending(t => Vector3D.Cross(v[t.V2] - v[t.V1], v[t.V3] - v[t.V1]).Length).FirstOrDefault();
            var corners = largest != null ? new[] { v[largest.V1], v[largest.V2], v[largest.V3] } : v;
            HitPoint = entity is Point point ? point.Position
                : corners.Length == 0 ? null : new Point3D(corners.Average(p => p.X), corners.Average(p => p.Y), corners.Average(p => p.Z));
        }

        private readonly ConditionalWeakTable<Entity, Dictionary<EntityLevel, IList<Entity>>> _parts = new ConditionalWeakTable<Entity, Dictionary<EntityLevel, IList<Entity>>>();

        /// <summary>
        /// The entity's parts a pick takes at the filter's level, each tied to the entity's node (null at the node level: the
        /// entity itself is picked); made once per entity and level, so that a part picked stays the one listed.
        /// </summary>
        public IList<Entity> PartsOf(Entity entity)
        {
            if (EntityLevelSelectionFilter == EntityLevel.GeometryNode)
                return null;
            var byLevel = _parts.GetOrCreateValue(entity);
            if (!byLevel.TryGetValue(EntityLevelSelectionFilter, out var parts))
            {
                byLevel[EntityLevelSelectionFilter] = parts = Geometer.SplitInto(entity, EntityLevelSelectionFilter);
                foreach (Entity part in parts)
                    part.EntityData = entity.EntityData;
            }
            return parts;
        }

        /// <summary>
        /// Shows the graph in the view and takes the view's picks and hits: the view holds each geometry node's entities (tied to the
        /// node) with their parts at the filter's level, and lists them anew whenever the nodes or the selection change or an
        /// action of the undo manager ran (which may give a node new entities, e.g. a joint set's discs).
        /// </summary>
        public void ShowIn(ViewportLayout view, CAD3DGraph graph, UndoRedoManager undo = null)
        {
            view.SelectionChanged += OnViewSelectionChanged;
            view.Hit += OnViewHit;
            view.PickableParts = PartsOf;
            void show()
            {
                view.Entities.Clear();
                foreach (GeometryNode node in graph.GeometryNodes)
                    foreach (Entity entity in node.CleanEntities.Where(e => e != null))
                    {
                        GeometryNode.SetEntityData(entity, node);
                        view.Entities.Add(entity);
                    }
                view.Invalidate();
            }
            graph.Nodes.CollectionChanged += (s, e) => show();
            SelectionChanged += (s, e) => show();
            if (undo != null)
                undo.ActionRun += show;
            show();
        }

        /// <summary>Before nodes leave the graph, they and their pieces leave the selection.</summary>
        public void OnNodesPreviewCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Add)
                return;
            var leaving = e.Action == NotifyCollectionChangedAction.Reset
                ? new HashSet<CAD3DNode>((sender as IEnumerable<CAD3DNode>) ?? new CAD3DNode[0])
                : new HashSet<CAD3DNode>(e.OldItems?.OfType<CAD3DNode>() ?? new CAD3DNode[0]);
            foreach (IViewIndependentEntityWrapper w in SelectedGeometry.Where(w => leaving.Contains(w.ViewIndependentNode)))
                Unpick(w);
            if (SelectedGeometry.RemoveAll(w => leaving.Contains(w.ViewIndependentNode)) > 0)
                SelectionChanged?.Invoke(this, EventArgs.Empty);
            if (HitNode != null && leaving.Contains(HitNode))
            {
                HitNode = null;
                HitPiece = null;
            }
        }

        /// <summary>The picked node's entities, or the piece's entity, are no longer picked in the view.</summary>
        private static void Unpick(IViewIndependentEntityWrapper w)
        {
            foreach (Entity entity in w is GeometryNode node ? node.CleanEntities : new[] { w.Entity })
                entity.Selected = false;
        }

        /// <summary>After the node list changed: the stand-in view has nothing to redraw.</summary>
        public void OnNodesCollectionChanged(object sender, NotifyCollectionChangedEventArgs e) { }
    }

    public partial class Geometer
    {
        /// <summary>The entity as a mesh (a copy); a region is triangulated; null for entities without a surface.</summary>
        public static Mesh ConvertToMesh(Entity entity) =>
            entity is Region region ? region.ConvertToMesh(0, Mesh.natureType.Plain) : entity?.ConvertToMesh();

        /// <summary>
        /// The surface's flat faces (edge-connected triangles of one normal, each a mesh of its own), its edges (each side of a
        /// triangle between two faces or bounding one, as a two-point path) or its vertices (the ends of those edges, as points);
        /// none for an entity without a surface.
        /// </summary>
        public static IList<Entity> SplitInto(Entity entity, EntityLevel level)
        {
            var mesh = ConvertToMesh(entity);
            var t = mesh?.Triangles ?? new IndexTriangle[0];
            var p = mesh?.Vertices;
            var face = Enumerable.Range(0, t.Length).ToArray();
            int find(int i) => face[i] == i ? i : face[i] = find(face[i]);
            Vector3D normal(int i) { var n = Vector3D.Cross(p[t[i].V2] - p[t[i].V1], p[t[i].V3] - p[t[i].V1]); n.Normalize(); return n; }
            var sides = Enumerable.Range(0, t.Length).SelectMany(i => new[] { (t[i].V1, t[i].V2), (t[i].V2, t[i].V3), (t[i].V3, t[i].V1) }
                .Select(e => (side: e.Item1 < e.Item2 ? e : (e.Item2, e.Item1), i))).GroupBy(x => x.side, x => x.i).ToList();
            foreach (var side in sides)
                foreach (int j in side.Skip(1))
                    if (Vector3D.Dot(normal(side.First()), normal(j)) > 1 - 1e-9)
                        face[find(j)] = find(side.First());
            if (level == EntityLevel.Face)
                return Enumerable.Range(0, t.Length).GroupBy(find).Select(f => (Entity)AuxiliaryImprinter.compact(f.Select(i => t[i]), p)).ToList();
            var edges = sides.Where(side => side.Count() == 1 || side.Select(find).Distinct().Count() > 1).Select(side => side.Key).ToList();
            if (level == EntityLevel.Edge)
                return edges.Select(e => (Entity)new LinearPath(new[] { p[e.Item1], p[e.Item2] })).ToList();
            return edges.SelectMany(e => new[] { e.Item1, e.Item2 }).Distinct().Select(v => (Entity)new Point(p[v])).ToList();
        }
    }

    public partial class CAD3DGraph
    {
        public static bool IsBoundaryApplicationGeometryNode(CAD3DNode node) => node is BoundaryApplicationGeometryNode;

        /// <summary>The selection in the graph's view.</summary>
        public ActivePieces GeometryDisplayControl { get; } = new ActivePieces();
    }
}
