using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Eyeshot.Entities;
using devDept.Geometry;

namespace RFC
{
    /// <summary>The stages in which a boundary condition applies: from its installation stage up to, not including, its removal stage.</summary>
    public partial class BoundaryApplicationDuration
    {
        public BoundaryApplicationDuration(Stage installationStage, Stage removalStage)
        {
            InstallationStage = installationStage;
            RemovalStage = removalStage;
        }

        /// <summary>All stages.</summary>
        public BoundaryApplicationDuration() : this(Stage.BEFORE_FIRST, Stage.AFTER_LAST) { }

        /// <summary>From the installation stage on, never removed.</summary>
        public BoundaryApplicationDuration(Stage installationStage) : this(installationStage, Stage.AFTER_LAST) { }

        public BoundaryApplicationDuration(BoundaryApplicationDuration other) : this(other.InstallationStage, other.RemovalStage) { }

        public Stage InstallationStage { get; set; }
        public Stage RemovalStage { get; set; }

        public static BoundaryApplicationDuration AllStages => new BoundaryApplicationDuration(Stage.BEFORE_FIRST, Stage.AFTER_LAST);
    }

    /// <summary>What the load/support wizard chose: the host nodes, the flat entity the load points lie on, and the direction to find faces from it.</summary>
    public partial class BCApplicationWizardParameters
    {
        /// <summary>Put in geom_node_ids when the boundary condition has no host node of its own.</summary>
        public const string not_direct_host = "NOT_DIRECT_HOST";

        public List<string> geom_node_ids { get; } = new List<string>();
        public Vector3D search_direction { get; set; } = new Vector3D(0, 0, -1);
        public Entity BlankEntity { get; set; }

        /// <summary>The flat entity: the one kept, else the shape's outline made flat in the model.</summary>
        public Entity getBlankEntity() => BlankEntity ?? getFlatOutline(getOuterPolyline());
    }

    /// <summary>A load magnitude given at a point of the load plane.</summary>
    public partial class LoadPoint
    {
        public LoadPoint(Point3D unprojected, double magnitude)
        {
            this.unprojected = unprojected;
            Magnitude = magnitude;
        }

        /// <summary>The point on the load plane (before projection onto the faces).</summary>
        public Point3D unprojected { get; set; }
        public double Magnitude { get; set; }
    }

    /// <summary>
    /// An operation that applies a property (a load, a support) to pieces of its parents'
    /// entities, for some stages; its children are one geometry node per applied piece.
    /// </summary>
    public partial class PropertyApplicatorNode : OperationNode
    {
        public PropertyApplicatorNode(string uid, string name, IList<GeometryNode> geometryNodes, IList<EntityPiece> subEntities,
            PropertyData appliedProperty, BoundaryApplicationDuration duration, CAD3DGraph graph)
            : base(uid, name, graph)
        {
            AppliedProperty = appliedProperty;
            Duration = duration ?? BoundaryApplicationDuration.AllStages;
            var pieces = subEntities ?? new List<EntityPiece>();
            // Pieces name their entity and level; without any piece, each parent counts as a whole body.
            AppliedGeometry = pieces.Select(p => Tuple.Create(p.Entity, p.EntityLevel, p.Indices.ToList())).ToList();
            foreach (var g in geometryNodes ?? new List<GeometryNode>())
            {
                if (pieces.Count == 0 && g.CleanEntity != null)
                    AppliedGeometry.Add(Tuple.Create(g.CleanEntity, EntityLevel.Body, new List<int>()));
                g.attachOperation(this);
                addParent(g);
            }
            SubEntityPieces = pieces.ToList();
        }

        private PropertyData _appliedProperty;
        private BoundaryApplicationDuration _duration;

        /// <summary>The property applied; set, its pieces take it for the duration (an edit, or its undo).</summary>
        public PropertyData AppliedProperty
        {
            get => _appliedProperty;
            set { _appliedProperty = value; storePiecesAppliedProperties(); }
        }

        /// <summary>The stages the property applies in; set, its pieces take the property for them.</summary>
        public BoundaryApplicationDuration Duration
        {
            get => _duration;
            set { _duration = value; storePiecesAppliedProperties(); }
        }

        private void storePiecesAppliedProperties()
        {
            foreach (var piece in Children.OfType<BoundaryApplicationGeometryNode>())
                piece.storeAppliedProperties();
        }
        /// <summary>The pieces of the parents' entities the property is applied to.</summary>
        public List<EntityPiece> SubEntityPieces { get; }

        /// <summary>Each applied piece: its entity, its level and the indices of its faces, edges or vertices.</summary>
        public List<Tuple<Entity, EntityLevel, List<int>>> AppliedGeometry { get; }
    }

    /// <summary>
    /// A child of a property applicator: the piece the property is applied to (a copy of its entity, so that the piece picked stays
    /// its parent's), holding the property for the applicator's stages.
    /// </summary>
    public partial class BoundaryApplicationGeometryNode : DerivedGeometryNode
    {
        public const string NodeFileLabel = "BoundaryApplicationGeometryNode";

        public BoundaryApplicationGeometryNode(string uid, string name, PropertyApplicatorNode parent, Tuple<Entity, EntityLevel, List<int>> applied_geometry,
            bool derived, bool initializeLater)
            : base(uid, name, null, (Entity)applied_geometry.Item1?.Clone(), parent, parent.GeomGraph, derived, initializeLater)
        {
            AppliedOn = applied_geometry.Item2;
            SubEntityIndices = applied_geometry.Item3;
            storeAppliedProperties();
        }

        /// <summary>Takes the applicator's property for its duration again (after the duration or the property changed).</summary>
        public void storeAppliedProperties()
        {
            var parent = ParentOperation as PropertyApplicatorNode;
            if (parent?.AppliedProperty == null)
                return;
            AppliedProperties.Clear();
            if (GeomGraph?.StagedProject != null)
                ApplyPropertyForStages(parent.AppliedProperty, parent.Duration.InstallationStage, parent.Duration.RemovalStage);
            else
                AppliedProperties[Stage.BEFORE_FIRST] = parent.AppliedProperty;
        }

        /// <summary>The form a project file restores: entities, level, indices and label as stored.</summary>
        public BoundaryApplicationGeometryNode(string uid, string name, Entity origEntity, Entity cleanEntity, EntityLevel applied_on, List<int> idx,
            LabelModel label, CAD3DGraph graph, bool derived, bool initializeLater)
            : base(uid, name, origEntity, cleanEntity, null, graph, derived, initializeLater)
        {
            AppliedOn = applied_on;
            SubEntityIndices = idx ?? new List<int>();
            Label = label;
        }

        public EntityLevel AppliedOn { get; set; }
        public List<int> SubEntityIndices { get; }
    }
}
