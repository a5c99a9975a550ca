/*
 * Models slope limits and pre-divided pieces as property data and graph nodes. SlopeLimitData is a
 * property that records which kind of limit it is, copies that kind from another limit, and writes
 * and reads it as XML under the key LimitType. A SlopeLimitOperationNode holds such a property,
 * and the geometry nodes for each kind of limit can be linked under it as children. Each
 * kind-specific geometry node sets its own role after its base constructor has run.
 * PredividedExternalPieceNode is a separate geometry node with its own role and an empty
 * sub-entity list.
 */
using System.Windows.Media;
using devDept.Eyeshot.Entities;

namespace RFC
{
    /// <summary>A slope limit: the part of the model the analysis keeps, and how it is given (limit_type).</summary>
    public class SlopeLimitData : PropertyData
    {
        /// <summary>
        /// Passed as the property type to the base class by both constructors that do not copy
        /// another limit.
        /// </summary>
        public const string FILE_LABEL = "Slope Limit";

        /// <summary>What bounds the kept part: an area in plan, entities, a surface below which it lies, a surface not projected.</summary>
        public enum SlopeLimitType
        {
            [DescriptionWithFileLabel("Area", "Area")] Area,
            [DescriptionWithFileLabel("Entity", "Entity")] Entity,
            [DescriptionWithFileLabel("Z Limit Surface", "ZLimitSurface")] ZLimitSurface,
            [DescriptionWithFileLabel("Non Projection Surface", "NonProjectionSurface")] NonProjectionSurface
        }

        /// <summary>
        /// LimitType stays at its default, Area, which is the enum member with value 0, until
        /// copyProperties or fromXML sets it.
        /// </summary>
        public SlopeLimitData() : base(FILE_LABEL, null) { }

        public SlopeLimitData(string name, Color colour, SlopeLimitType limit_type) : base(name, colour, FILE_LABEL, null)
        {
            LimitType = limit_type;
        }

        /// <summary>
        /// The copy is made in the same staged project as the source, and the limit type is copied
        /// after the base has copied the shared property data.
        /// </summary>
        public SlopeLimitData(SlopeLimitData other) : base(other, other.StagedProject)
        {
            LimitType = other.LimitType;
        }

        public SlopeLimitType LimitType { get; set; }

        public override void copyProperties(PropertyData other)
        {
            // Any other kind of property leaves LimitType unchanged, and the base class's copy is
            // not called here.
            if (other is SlopeLimitData s)
                LimitType = s.LimitType;
        }

        public override void fromXML(XObjectElement xData, XDocumentWithMetadata xDoc)
        {
            // The base reads the shared property fields before the limit type is read.
            base.fromXML(xData, xDoc);
            LimitType = xData.Item("LimitType", LimitType);
        }

        public override XObjectElement toXML(XObjectElement xData, XDocumentWithMetadata xDoc)
        {
            base.toXML(xData, xDoc);
            // This key must match the key fromXML reads, or a saved limit type cannot be read
            // back.
            xData.Item("LimitType", LimitType);
            return xData;
        }
    }

    /// <summary>Applies a slope limit to the geometry below which it hangs; IsParentDeletable: its parent goes with it.</summary>
    public class SlopeLimitOperationNode : OperationNode
    {
        public SlopeLimitOperationNode(string uid, string name, PropertyData slopeLimitProperty, CAD3DGraph graph, bool isParentDeletable)
            : base(uid, name, graph)
        {
            this.slopeLimitProperty = slopeLimitProperty;
            // This flag is set only here, because the property has no setter.
            IsParentDeletable = isParentDeletable;
            // The operation node gets the general operation role, and its geometry children carry
            // the slope-limit roles.
            Role = CAD3DGraph.OPERATION_ROLE;
        }

        public PropertyData slopeLimitProperty { get; set; }
        public bool IsParentDeletable { get; }
    }

    /// <summary>The geometry of a slope limit.</summary>
    public class SlopeLimitGeometryNode : GeometryNode
    {
        /// <summary>
        /// The node can be built without a parent and linked to one later.
        /// </summary>
        public SlopeLimitGeometryNode(string uid, string name, Entity original, Entity clean, LabelModel label, OperationNode parent, CAD3DGraph graph, bool initializeLater)
            : base(uid, name, original, clean, graph, true, initializeLater)
        {
            Label = label;
            // Subclasses replace this role in their own constructor bodies, which run after this
            // one.
            Role = CAD3DGraph.SLOPELIMIT_ROLE;
            if (parent != null)
                addParent(parent);
        }
    }

    public class SlopeLimitAreaNode : SlopeLimitGeometryNode
    {
        /// <summary>
        /// The role set here replaces SLOPELIMIT_ROLE, so an area limit is told apart from the
        /// other kinds by its role alone; no label is passed.
        /// </summary>
        public SlopeLimitAreaNode(string uid, string name, Entity original, Entity clean, OperationNode parent, CAD3DGraph graph, bool initializeLater)
            : base(uid, name, original, clean, null, parent, graph, initializeLater) { Role = CAD3DGraph.SLOPELIMITAREA_ROLE; }
    }

    public class SlopeLimitEntityNode : SlopeLimitGeometryNode
    {
        public SlopeLimitEntityNode(string uid, string name, Entity original, Entity clean, OperationNode parent, CAD3DGraph graph, bool initializeLater)
            : base(uid, name, original, clean, null, parent, graph, initializeLater) { Role = CAD3DGraph.SLOPELIMITENTITY_ROLE; }
    }

    public class SlopeLimitZLimitSurfaceNode : SlopeLimitGeometryNode
    {
        public SlopeLimitZLimitSurfaceNode(string uid, string name, Entity original, Entity clean, OperationNode parent, CAD3DGraph graph, bool initializeLater)
            : base(uid, name, original, clean, null, parent, graph, initializeLater) { Role = CAD3DGraph.SLOPELIMITZSURFACE_ROLE; }
    }

    public class SlopeLimitNonProjectionSurfaceNode : SlopeLimitGeometryNode
    {
        public SlopeLimitNonProjectionSurfaceNode(string uid, string name, Entity original, Entity clean, OperationNode parent, CAD3DGraph graph, bool initializeLater)
            : base(uid, name, original, clean, null, parent, graph, initializeLater) { Role = CAD3DGraph.SLOPELIMITNPSURFACE_ROLE; }
    }

    /// <summary>A volume of the model given already divided (not made by a divide-all).</summary>
    public class PredividedExternalPieceNode : GeometryNode
    {
        public PredividedExternalPieceNode(string uid, string name, Entity original, Entity clean, CAD3DGraph graph, bool initializeLater)
            : this(uid, name, original, clean, null, graph, initializeLater) { }

        /// <summary>
        /// This passes false for the flag that the slope-limit geometry nodes pass as true.
        /// </summary>
        public PredividedExternalPieceNode(string uid, string name, Entity original, Entity clean, LabelModel label, CAD3DGraph graph, bool initializeLater)
            : base(uid, name, original, clean, graph, false, initializeLater)
        {
            Label = label;
            Role = CAD3DGraph.GEOLOGY_ROLE_PREDIVIDED;
            // Each piece starts with a new, empty list of sub-entities.
            Sub = new SubEntityList();
        }
    }
}
