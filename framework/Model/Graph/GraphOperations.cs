using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using devDept.Eyeshot.Entities;
using devDept.Geometry;

namespace RFC
{
    /// <summary>An operation that changes the external volume (a divide); at most one hangs below it.</summary>
    public interface IExternalModifier { }

    public partial class DivideAllOperationNode : IExternalModifier { }

    // The kinds of geometry operation a graph tells apart (nodes made by the CAD editor's operations).
    public abstract class UnionNode : OperationNode { protected UnionNode(string uid, string name, CAD3DGraph graph) : base(uid, name, graph) { } }
    public abstract class DifferenceNode : OperationNode { protected DifferenceNode(string uid, string name, CAD3DGraph graph) : base(uid, name, graph) { } }
    public abstract class IntersectionNode : OperationNode { protected IntersectionNode(string uid, string name, CAD3DGraph graph) : base(uid, name, graph) { } }
    public abstract class TransformationNode : OperationNode { protected TransformationNode(string uid, string name, CAD3DGraph graph) : base(uid, name, graph) { } }
    public abstract class SplittedGeometryNode : GeometryNode { protected SplittedGeometryNode(string uid, string name, Entity entity, CAD3DGraph graph) : base(uid, name, entity, graph, true, false) { } }
    public abstract class SectionNode : GeometryNode { protected SectionNode(string uid, string name, Entity entity, CAD3DGraph graph) : base(uid, name, entity, graph, true, false) { } }
    public abstract class SeismicDataNode : GeometryNode { protected SeismicDataNode(string uid, string name, Entity entity, CAD3DGraph graph) : base(uid, name, entity, graph, false, false) { } }

    /// <summary>Adds a primitive geometry node (undo takes it out again).</summary>
    public class AddPrimitiveGeomAction : UndoableAction
    {
        private readonly CAD3DGraph _graph;
        private readonly string _name;
        private readonly Entity _original, _clean;
        private readonly PropertyData _property;
        private readonly bool _requiresSubentities;
        public readonly string _role;
        private PrimitiveGeomNode _node;

        public AddPrimitiveGeomAction(CAD3DGraph graph, string name, Entity original, Entity clean, string role, PropertyData property, object tag, bool requires_subentities)
            : base("Add " + name)
        {
            _graph = graph;
            _name = name;
            _original = original;
            _clean = clean;
            _role = role;
            _property = property;
            _requiresSubentities = requires_subentities;
            graph.SetAffectsFlagsForCommonActions(this);
        }

        public PrimitiveGeomNode NewNode => _node;

        public override bool Do()
        {
            if (_node == null)
                return (_node = _graph.addPrimitive(_original, _clean, _name, _role, _property, _requiresSubentities, false)) != null;
            return _graph.addExistingNode(_node);
        }

        public override bool Undo() => _node != null && _graph.removeSubTreeFromGraph(_node);
    }

    /// <summary>Geometry being edited before it is committed, with an undo history of its own.</summary>
    public partial class TemporaryGeometry
    {
        public UndoRedoManager UndoRedoManager { get; } = new UndoRedoManager();
    }

    public partial class WaterSurfaceOperationNode
    {
        /// <summary>Its parent was made only to carry the water surface, so it goes when the water surface goes.</summary>
        public bool IsParentDeletable { get; set; }
    }

    public partial class WaterSurfaceGeometryNode
    {
        /// <summary>The water surface property in force in the first stage.</summary>
        public WaterSurfaceData current_property => AppliedProperties[GeomGraph.StagedProject.Stages.FirstOrDefault() ?? Stage.BEFORE_FIRST] as WaterSurfaceData;
    }

    public partial class CAD3DGraph
    {
        private TemporaryGeometry _temporaryGeom;

        public TemporaryGeometry TemporaryGeom => _temporaryGeom ?? (_temporaryGeom = new TemporaryGeometry());

        /// <summary>Before nodes leave the graph: the external volume leaving, the graph has none.</summary>
        protected void OnNodesPreviewCollectionChangedForGeometry(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (_external != null && (e.Action == NotifyCollectionChangedAction.Reset || (e.OldItems?.Contains(_external) ?? false)))
                setExternal(null);
        }

        /// <summary>
        /// After nodes are added (or read), their entities point back at them; the first geology volume of a graph
        /// without an external volume is the model's rock volume, and becomes the external volume.
        /// </summary>
        protected void OnNodesCollectionChangedForGeometry(object sender, NotifyCollectionChangedEventArgs e)
        {
            foreach (var g in e.NewItems?.OfType<GeometryNode>() ?? Enumerable.Empty<GeometryNode>())
            {
                foreach (var entity in g.CleanEntities)
                    GeometryNode.SetEntityData(entity, g);
                if (_external == null && g.Role == GEOLOGY_ROLE && Geometer.IsVolume(g.CleanEntity))
                    setExternal(g);
            }
        }

        /// <summary>The water table through the boreholes' water levels, hung below the borehole application node.</summary>
        protected void addWaterFromBorehole(IEnumerable<BoreholeData> boreholes, BoreholeContainer container, BoreholeApplicationNode application)
        {
            var levels = boreholes.Where(b => b != null).Select(b => new Point3D(b.Collar.X, b.Collar.Y, b.Collar.Z - b.WaterDepth)).ToList();
            var surface = levels.Count >= 3 ? UtilityEx.Triangulate(levels, Mesh.natureType.Plain) : null;
            if (surface == null || borehole_water_settings == null)
                return;
            var node = new BoreholeSurfaceNode(System.Guid.NewGuid().ToString(), borehole_water_settings.Name, surface, this);
            node.ApplyPropertyForAllStages(borehole_water_settings);
            node.addParent(application);
            application.addChild(node);
        }

        /// <summary>
        /// Adds the water surface through the property's locations. The node takes the property's ID as its UID, so the materials
        /// that take it keep it when AddWaterByLocationAction makes the nodes anew.
        /// </summary>
        public WaterSurfaceByLocationNode addWaterSurfaceByLocationNode(WaterSurfaceByLocationData property)
        {
            var node = new WaterSurfaceByLocationNode(property.ID, property.Name, null, this, property);
            node.UpdateIfExtendOn(_external?.CleanEntity?.BoxMin, _external?.CleanEntity?.BoxMax);
            return addExistingNode(node) ? node : null;
        }
    }

    public partial class WaterSurfaceByLocationNode
    {
        /// <summary>
        /// Rebuilds the surface through the locations; with a box given and the property's extend_to_model set,
        /// the surface reaches the box's corners in plan at the locations' mean level.
        /// </summary>
        public void UpdateIfExtendOn(Point3D boxMin, Point3D boxMax)
        {
            if (!(current_property is WaterSurfaceByLocationData data) || data.locations.Count == 0)
                return;
            var points = data.locations.ToList();
            if (data.extend_to_model && boxMin != null && boxMax != null)
            {
                double z = points.Average(p => p.Z);
                points.AddRange(new[] { new Point3D(boxMin.X, boxMin.Y, z), new Point3D(boxMax.X, boxMin.Y, z), new Point3D(boxMax.X, boxMax.Y, z), new Point3D(boxMin.X, boxMax.Y, z) });
            }
            var surface = UtilityEx.Triangulate(points, Mesh.natureType.Plain);
            if (surface != null)
                setCleanEntity(surface, true, true);
        }
    }

    public partial class WaterSurfaceByLocationData
    {
        /// <summary>The surface reaches the model's edges.</summary>
        [DisplayProperty("Extend to Model", "extend_to_model")]
        public bool extend_to_model { get; set; }
    }

    public abstract partial class CAD3DProject
    {
        public const string AFFECTS_MATERIAL_OVERLAY = "MaterialOverlay";

        /// <summary>
        /// Derived geometry nodes, but for a property applicator's pieces and a divide's pieces (each holds the materials given to it),
        /// take again the staged properties of the geometry their operation works on.
        /// </summary>
        public void TryInheritForAllDerivedNodes()
        {
            if (GeomGraph == null)
                return;
            GeomGraph.topoSort(GeomGraph.Nodes.Where(n => n.Parents.Count == 0), true, true, out var order);
            foreach (var g in order.OfType<DerivedGeometryNode>().Where(d => !(d is BoundaryApplicationGeometryNode) && !(d.ParentOperation is DivideAllOperationNode)))
            {
                var source = g.ParentOperation?.Parents.OfType<GeometryNode>().FirstOrDefault();
                if (source == null || source.AppliedProperties.StageValues.Count == 0)
                    continue;
                g.AppliedProperties.Clear();
                g.AppliedProperties.SetDefaultValue(source.AppliedProperties.DefaultValue);
                g.AppliedProperties.AddRange(source.AppliedProperties.StageValues);
            }
        }

        /// <summary>A property applied to a node changed: the views of used properties are brought up to date.</summary>
        protected void OnGeometryNodeAppliedPropertyChanged(object sender, PropertyChangedExtendedEventArgs args)
        {
            if (args.PropertyName == nameof(GeometryNode.AppliedProperties))
                _usedProperties?.Refresh();
        }
    }
}

namespace RFC
{
    /// <summary>A cross-section's settings.</summary>
    public abstract class SectionData : PropertyData
    {
        protected SectionData(string propertyType) : base(propertyType, null) { }
    }

    /// <summary>One cross-section through the model: a plane given by a point and its normal.</summary>
    public class SingleSectionData : SectionData
    {
        public const string FILE_LABEL = "Single Section Data";

        public SingleSectionData() : base(FILE_LABEL) { }

        public devDept.Geometry.Point3D Origin { get; set; } = new devDept.Geometry.Point3D();
        public devDept.Geometry.Vector3D Normal { get; set; } = new devDept.Geometry.Vector3D(0, 0, 1);

        public override void fromXML(XObjectElement xData, XDocumentWithMetadata xDoc)
        {
            base.fromXML(xData, xDoc);
            Origin = xData.Item("Origin", Origin);
            Normal = xData.Item("Normal", Normal);
        }

        public override XObjectElement toXML(XObjectElement xData, XDocumentWithMetadata xDoc)
        {
            base.toXML(xData, xDoc);
            xData.Item("Origin", Origin);
            xData.Item("Normal", Normal);
            return xData;
        }
    }

    public partial class GeometryNode
    {
        /// <summary>The materials applied to the node, by the stage they apply from.</summary>
        public IEnumerable<KeyValuePair<Stage, PropertyData>> Materials => AppliedProperties.OrderedStageValues().Where(kv => kv.Value is MaterialProperty);

        /// <summary>Applies the properties, each from its stage on, in the order given.</summary>
        public void ApplyProperties(IEnumerable<KeyValuePair<Stage, PropertyData>> properties)
        {
            foreach (var kv in properties)
                ApplyProperty(kv.Key, kv.Value);
        }

        /// <summary>Unlinks the operation from this node (the reverse of attachOperation).</summary>
        public void detachOperation(OperationNode operation)
        {
            Children.Remove(operation);
            operation.Parents.Remove(this);
        }
    }
}

namespace RFC
{
    public partial class CAD3DGraph
    {
        /// <summary>The geometry nodes that supports and loads were imprinted with (their imprint operands).</summary>
        public List<GeometryNode> SurfaceImprints { get; } = new List<GeometryNode>();

        /// <summary>The node is no longer kept as an imprint operand.</summary>
        public void removeSurfaceImprintWritable(GeometryNode node) => SurfaceImprints.Remove(node);
    }

    public abstract partial class StagedProject
    {
        /// <summary>
        /// Makes the project's stages the given ones, in their order: stages kept are the same objects, new ones
        /// are inserted where they stand (announced first through PreviewStageCollectionChange), others dropped.
        /// </summary>
        public void SetStages(IList<Stage> stages)
        {
            foreach (Stage gone in _stages.Where(s => !stages.Contains(s)).ToList())
                _stages.Remove(gone);
            for (int i = 0; i < stages.Count; i++)
            {
                int at = _stages.IndexOf(stages[i]);
                if (at == i)
                    continue;
                if (at >= 0)
                    _stages.Move(at, i);
                else
                {
                    PreviewStageCollectionChange?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, stages[i], i));
                    _stages.Insert(i, stages[i]);
                }
            }
        }
    }
}
