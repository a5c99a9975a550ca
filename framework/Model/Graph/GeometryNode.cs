using System.Collections.Generic;
using System.Linq;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using RFC.StageFactors;

namespace RFC
{
    /// <summary>The level of an entity that a selection or an applied property refers to.</summary>
    public enum EntityLevel { None, GeometryNode, Part, Body, Surface, SurfaceRegion, Face, Polyline, Edge, Vertex }

    /// <summary>A piece of a geometry node's entity: the whole of it, or some of its faces, edges or vertices (by index).</summary>
    public partial class EntityPiece
    {
        public EntityPiece(GeometryNode node, Entity entity, EntityLevel entityLevel, List<int> indices = null)
        {
            Node = node;
            Entity = entity;
            EntityLevel = entityLevel;
            Indices = indices ?? new List<int>();
        }

        public GeometryNode Node { get; }
        public Entity Entity { get; }
        public EntityLevel EntityLevel { get; }
        public List<int> Indices { get; }

        /// <summary>
        /// The unit normal of a flat face piece (area-weighted over its triangles), or of an edge or vertex piece (over the triangles of
        /// its node's surface that hold its ends); null when there is none.
        /// </summary>
        public Vector3D GetNormal()
        {
            Mesh mesh = Entity as Mesh;
            IEnumerable<IndexTriangle> tris;
            if (mesh != null && (EntityLevel == EntityLevel.Face || EntityLevel == EntityLevel.Surface || EntityLevel == EntityLevel.SurfaceRegion))
                tris = Indices.Count > 0 ? Indices.Select(i => mesh.Triangles[i]) : mesh.Triangles;
            else if ((Entity is devDept.Eyeshot.Entities.Point || Entity is LinearPath) && (mesh = Geometer.ConvertToMesh(Node?.CleanEntity)) != null)
            {
                var ends = Entity is devDept.Eyeshot.Entities.Point point ? new[] { point.Position } : Entity.Vertices;
                tris = mesh.Triangles.Where(t => ends.All(q => new[] { t.V1, t.V2, t.V3 }.Any(i => mesh.Vertices[i].DistanceTo(q) < 1e-9)));
            }
            else
                return null;
            var n = new Vector3D(0, 0, 0);
            foreach (var t in tris)
                n = n + Vector3D.Cross(mesh.Vertices[t.V2] - mesh.Vertices[t.V1], mesh.Vertices[t.V3] - mesh.Vertices[t.V1]);
            if (n.Length == 0)
                return null;
            n.Normalize();
            return n;
        }
    }

    /// <summary>A label drawn at a point of the model.</summary>
    public class LabelModel
    {
        public LabelModel(string text, Point3D location)
        {
            Text = text;
            Location = location;
        }

        public string Text { get; set; }
        public Point3D Location { get; set; }
    }

    /// <summary>A mesh whose edges the user drew are kept apart from the triangulation's own edges.</summary>
    public class MeshWithUserDefinedEdges : Mesh
    {
        public MeshWithUserDefinedEdges(IList<Point3D> vertices, IList<IndexTriangle> triangles, IList<(int, int)> userDefinedEdges = null)
            : base(vertices, triangles)
        {
            UserDefinedEdges = userDefinedEdges?.ToList() ?? new List<(int, int)>();
        }

        public List<(int, int)> UserDefinedEdges { get; }
    }

    /// <summary>
    /// A node holding entities: the clean entities the model works on (in the graph's offset
    /// coordinates), copies of them as first made (the original entities), and the property applied
    /// in each stage.
    /// </summary>
    public partial class GeometryNode : CAD3DNode
    {
        protected List<Entity> _cleanEntities = new List<Entity>();
        protected List<Entity> _originalEntities = new List<Entity>();

        /// <summary>One entity: the original (null: a copy of the clean one) and the clean one.</summary>
        public GeometryNode(string uid, string name, Entity original, Entity clean, CAD3DGraph graph, bool derived, bool initializeLater)
            : base(uid, name, graph)
        {
            IsDerived = derived;
            AppliedProperties = new StageDictionary<PropertyData>(graph?.StagedProject, null);
            if (clean != null)
                setCleanEntityList(new[] { clean }, !initializeLater);
            if (original != null)
                _originalEntities = new List<Entity> { original };
            else if (clean != null)
                updateOriginalEntityFromClean();
        }

        public GeometryNode(string uid, string name, Entity entity, CAD3DGraph graph, bool derived, bool initializeLater)
            : this(uid, name, null, entity, graph, derived, initializeLater) { }

        /// <summary>Several entities with a label.</summary>
        public GeometryNode(string uid, string name, IEnumerable<Entity> entities, LabelModel label, CAD3DGraph graph, bool derived, bool initializeLater, OperationNode parent)
            : this(uid, name, null, null, graph, derived, initializeLater)
        {
            Label = label;
            if (entities != null)
            {
                setCleanEntityList(entities, !initializeLater);
                updateOriginalEntityFromClean();
            }
            if (parent != null)
                addParent(parent);
        }

        /// <summary>True for a node made by an operation rather than given.</summary>
        public bool IsDerived { get; }
        public LabelModel Label { get; set; }

        public Entity CleanEntity => _cleanEntities.FirstOrDefault();
        public IList<Entity> CleanEntities => _cleanEntities;
        public Entity OriginalEntity => _originalEntities.FirstOrDefault();
        public IList<Entity> OriginalEntities => _originalEntities;

        /// <summary>Shown in the view whatever the visibility tree says.</summary>
        public bool IsVisibleOverride { get; set; } = true;
        public bool hide_from_visibility_tree;

        /// <summary>The operation that made this node.</summary>
        public OperationNode ParentOperation => Parents.OfType<OperationNode>().FirstOrDefault();

        /// <summary>Makes the operation a child of this node (it works on this node's entities).</summary>
        public void attachOperation(OperationNode operation) => addChild(operation);

        /// <summary>Replaces the clean entities; regen refreshes their bounding boxes, notify tells listeners.</summary>
        public void setCleanEntityList(IEnumerable<Entity> entities, bool regen = true, bool notify = false)
        {
            _cleanEntities = entities?.ToList() ?? new List<Entity>();
            if (regen)
                foreach (var e in _cleanEntities)
                    e?.UpdateBoundingBox(null);
            if (notify)
                RaisePropertyChanged(nameof(CleanEntities));
        }

        /// <summary>The original entities become copies of the clean ones (the same objects when clone is false).</summary>
        public void updateOriginalEntityFromClean(bool clone = true)
        {
            _originalEntities = _cleanEntities.Select(e => clone ? (Entity)e?.Clone() : e).ToList();
        }

        /// <summary>Moves the clean meshes from coordinates about oldOffset to coordinates about newOffset.</summary>
        public void updateCleanEntitiesWithGlobalOffset(Vector3D oldOffset, Vector3D newOffset)
        {
            var shift = oldOffset - newOffset;
            foreach (var m in _cleanEntities.OfType<Mesh>())
            {
                m.Translate(shift.X, shift.Y, shift.Z);
                m.UpdateBoundingBox(null);
            }
        }

        /// <summary>True when undo and redo should reuse the stored entities instead of recomputing them.</summary>
        public virtual bool getShouldUseViewForExport() => false;

        #region Applied properties
        /// <summary>The property in force in each stage.</summary>
        public StageDictionary<PropertyData> AppliedProperties { get; protected set; }

        /// <summary>The property applies from stage s on.</summary>
        public virtual void ApplyProperty(Stage s, PropertyData p)
        {
            AppliedProperties[s] = p;
            RaisePropertyChanged(nameof(AppliedProperties));
        }

        /// <summary>
        /// The property applies from start_stage up to, not including, end_stage (the removal
        /// stage); from end_stage on, what was in force before comes back. Nothing changes when
        /// end_stage is not after start_stage.
        /// </summary>
        public virtual void ApplyPropertyForStages(PropertyData p, Stage start_stage, Stage end_stage)
        {
            var project = GeomGraph.StagedProject;
            if (!project.lessThan(start_stage, end_stage))
                return;
            bool removed = end_stage != Stage.AFTER_LAST;
            PropertyData restored = removed ? AppliedProperties[end_stage] : null;
            AppliedProperties.RemoveRange(AppliedProperties.OrderedStageValues().Select(kv => kv.Key)
                .Where(s => !project.lessThan(s, start_stage) && project.lessThan(s, end_stage)).ToList());
            AppliedProperties[start_stage] = p;
            if (removed && !AppliedProperties.TryGetValue(end_stage, out _))
                AppliedProperties[end_stage] = restored;
            RaisePropertyChanged(nameof(AppliedProperties));
        }

        /// <summary>The property applies in every stage.</summary>
        public virtual void ApplyPropertyForAllStages(PropertyData p)
        {
            AppliedProperties.Clear();
            AppliedProperties[Stage.BEFORE_FIRST] = p;
            RaisePropertyChanged(nameof(AppliedProperties));
        }
        #endregion
    }

    /// <summary>A geometry node made by an operation from its parents' entities.</summary>
    public class DerivedGeometryNode : GeometryNode
    {
        public DerivedGeometryNode(string uid, string name, Entity original, Entity clean, OperationNode parent, CAD3DGraph graph, bool derived, bool initializeLater)
            : base(uid, name, original, clean, graph, derived, initializeLater)
        {
            if (parent != null)
                addParent(parent);
        }
    }
}
