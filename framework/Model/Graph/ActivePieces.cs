using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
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
        EntityLevel IViewIndependentEntityWrapper.EntityLevel => EntityLevel.GeometryNode;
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

        public GeometryNode HitNode { get; set; }
        public IViewIndependentEntityWrapper HitPiece { get; set; }
        public Point3D HitPoint { get; set; }

        public event EventHandler SelectionChanged;

        public void ClearSelection(object sender)
        {
            foreach (IViewIndependentEntityWrapper w in SelectedGeometry)
                foreach (Entity entity in w is GeometryNode node ? node.CleanEntities : new[] { w.Entity })
                    entity.Selected = false;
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

        /// <summary>Before nodes leave the graph, they and their pieces leave the selection.</summary>
        public void OnNodesPreviewCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Add)
                return;
            var leaving = e.Action == NotifyCollectionChangedAction.Reset
                ? new HashSet<CAD3DNode>((sender as IEnumerable<CAD3DNode>) ?? new CAD3DNode[0])
                : new HashSet<CAD3DNode>(e.OldItems?.OfType<CAD3DNode>() ?? new CAD3DNode[0]);
            if (SelectedGeometry.RemoveAll(w => leaving.Contains(w.ViewIndependentNode)) > 0)
                SelectionChanged?.Invoke(this, EventArgs.Empty);
            if (HitNode != null && leaving.Contains(HitNode))
            {
                HitNode = null;
                HitPiece = null;
            }
        }

        /// <summary>After the node list changed: the stand-in view has nothing to redraw.</summary>
        public void OnNodesCollectionChanged(object sender, NotifyCollectionChangedEventArgs e) { }
    }

    public partial class Geometer
    {
        /// <summary>The entity as a mesh (a copy); a region is triangulated; null for entities without a surface.</summary>
        public static Mesh ConvertToMesh(Entity entity) =>
            entity is Region region ? region.ConvertToMesh(0, Mesh.natureType.Plain) : entity?.ConvertToMesh();
    }

    public partial class CAD3DGraph
    {
        public static bool IsBoundaryApplicationGeometryNode(CAD3DNode node) => node is BoundaryApplicationGeometryNode;

        /// <summary>The selection in the graph's view.</summary>
        public ActivePieces GeometryDisplayControl { get; } = new ActivePieces();
    }
}
