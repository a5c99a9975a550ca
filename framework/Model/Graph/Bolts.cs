using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Eyeshot.Entities;
using devDept.Geometry;

namespace RFC
{
    /// <summary>How a line element (a bolt) is laid from its head.</summary>
    public class LineElementProperty : PropertyChangedRaiser
    {
        /// <summary>Normal: into the face; CustomDirection: along vector; RadialFixedLength: away from RadialPoint.</summary>
        public enum OrientationType { Normal, CustomDirection, RadialFixedLength }

        public OrientationType Orientation { get; set; } = OrientationType.Normal;
        public double Length { get; set; } = 3;
        public Vector3D vector { get; set; } = new Vector3D(0, 0, -1);
        public Point3D RadialPoint { get; set; }
        /// <summary>Lays the bolt the other way.</summary>
        public bool FlipOrientation { get; set; }

        public LineElementProperty() { }

        /// <summary>A copy of other's settings; the defaults when other is null.</summary>
        public LineElementProperty(LineElementProperty other)
        {
            if (other == null)
                return;
            Orientation = other.Orientation;
            Length = other.Length;
            vector = (Vector3D)other.vector?.Clone();
            RadialPoint = (Point3D)other.RadialPoint?.Clone();
            FlipOrientation = other.FlipOrientation;
        }

        /// <summary>Writes orientation, length, direction vector, radial point (with a flag for none) and flip, in that order.</summary>
        public virtual SerialHierarchicalObjectElement toSerialObject(SerialHierarchicalObjectElement shObject, SerialHierarchicalDocumentWithMetadata shDoc)
        {
            shObject.WriteEnum(Orientation);
            shObject.Write(Length);
            foreach (var c in new[] { vector.X, vector.Y, vector.Z })
                shObject.Write(c);
            shObject.Write(RadialPoint != null);
            if (RadialPoint != null)
                foreach (var c in new[] { RadialPoint.X, RadialPoint.Y, RadialPoint.Z })
                    shObject.Write(c);
            shObject.Write(FlipOrientation);
            return shObject;
        }

        public virtual void fromSerialObject(SerialHierarchicalObjectElement shObject, SerialHierarchicalDocumentWithMetadata shDoc)
        {
            Orientation = shObject.ReadEnum<OrientationType>();
            Length = shObject.ReadDouble();
            vector = new Vector3D(shObject.ReadDouble(), shObject.ReadDouble(), shObject.ReadDouble());
            RadialPoint = shObject.ReadBoolean() ? new Point3D(shObject.ReadDouble(), shObject.ReadDouble(), shObject.ReadDouble()) : null;
            FlipOrientation = shObject.ReadBoolean();
        }

        /// <summary>The unit direction of a bolt with its head at location on a face of the given normal; null when there is none.</summary>
        public Vector3D Direction(Point3D location, Vector3D faceNormal)
        {
            Vector3D d;
            switch (Orientation)
            {
                case OrientationType.CustomDirection: d = new Vector3D(vector.X, vector.Y, vector.Z); break;
                case OrientationType.RadialFixedLength: d = RadialPoint == null ? null : new Vector3D(RadialPoint, location); break;
                default: d = faceNormal == null ? null : -faceNormal; break;
            }
            if (d == null || d.IsZero)
                return null;
            d.Normalize();
            return FlipOrientation ? -d : d;
        }
    }

    /// <summary>How bolts are laid out: orientation and length.</summary>
    public partial class BoltApplicationProperties : PatternedLineElementProperty
    {
        public BoltApplicationProperties() { }

        public BoltApplicationProperties(BoltApplicationProperties other) : base(other) { }

        /// <summary>Writes the line settings, then whether it is a pattern, the secondary path's use, the spacings, the offsets and the paths.</summary>
        public override SerialHierarchicalObjectElement toSerialObject(SerialHierarchicalObjectElement shObject, SerialHierarchicalDocumentWithMetadata shDoc)
        {
            base.toSerialObject(shObject, shDoc);
            shObject.Write(IsPattern);
            shObject.Write(UseSecondary);
            foreach (var d in new[] { HorizontalSpacing, VerticalSpacing, HorizontalOffset, VerticalOffset })
                shObject.Write(d);
            new EyeshotBinWriter(shDoc, shObject).WriteElements(new Entity[] { PrimaryPath, SecondaryPath });
            return shObject;
        }

        public override void fromSerialObject(SerialHierarchicalObjectElement shObject, SerialHierarchicalDocumentWithMetadata shDoc)
        {
            base.fromSerialObject(shObject, shDoc);
            IsPattern = shObject.ReadBoolean();
            UseSecondary = shObject.ReadBoolean();
            HorizontalSpacing = shObject.ReadDouble();
            VerticalSpacing = shObject.ReadDouble();
            HorizontalOffset = shObject.ReadDouble();
            VerticalOffset = shObject.ReadDouble();
            var paths = new EyeshotBinReader(shDoc, shObject).LoadElements();
            PrimaryPath = paths[0] as LinearPath;
            SecondaryPath = paths[1] as LinearPath;
        }
    }

    /// <summary>Places bolts (a property applicator): heads at the locations, each on the piece it maps to.</summary>
    public partial class BoltOperationNode : PropertyApplicatorNode, IBCApplicationProvider
    {
        public GeometryNode imprint_operand;
        public List<GeometryNode> imprint_nodes;
        public BCApplicationWizardParameters bc_application_parameters { get; set; }

        public BoltOperationNode(string uid, string name, IList<GeometryNode> geometryNodes, IList<EntityPiece> pieces, List<Point3D> locations,
            Dictionary<int, int> location_to_subEntityIdx, PropertyData appliedProperty, BoltApplicationProperties boltAppProps,
            BoundaryApplicationDuration duration, CAD3DGraph graph, GeometryNode imprint_operand_, List<GeometryNode> imprint_nodes_,
            BCApplicationWizardParameters params_)
            : base(uid, name, geometryNodes, pieces, appliedProperty, duration, graph)
        {
            Locations = locations ?? new List<Point3D>();
            LocationToPieceIndex = location_to_subEntityIdx ?? new Dictionary<int, int>();
            BoltAppProps = boltAppProps;
            imprint_operand = imprint_operand_;
            imprint_nodes = imprint_nodes_;
            bc_application_parameters = params_;
            FileLabel = nameof(BoltOperationNode);
        }

        public List<Point3D> Locations { get; private set; }
        /// <summary>Index of a location to the index of its piece in AppliedGeometry.</summary>
        public Dictionary<int, int> LocationToPieceIndex { get; private set; }
        public BoltApplicationProperties BoltAppProps { get; set; }

        /// <summary>Moves the bolt heads: new locations and their pieces; the bolts below are laid again.</summary>
        public void UpdateLocationInfo(List<Point3D> locations, Dictionary<int, int> locationToPieceIndex)
        {
            Locations = locations ?? new List<Point3D>();
            LocationToPieceIndex = locationToPieceIndex ?? new Dictionary<int, int>();
            foreach (var bolt in Children.OfType<BoltForceDiagramGeometryNode>())
                bolt.generate_start_and_end_locations(Locations, LocationToPieceIndex, BoltAppProps);
        }
    }

    /// <summary>A node holding bolts laid on one applied piece of a bolt operation.</summary>
    public partial class BoltGeometryNode : BoundaryApplicationGeometryNode
    {
        public BoltGeometryNode(string uid, string name, PropertyApplicatorNode parent, Tuple<Entity, EntityLevel, List<int>> appliedGeometry, bool initializeLater)
            : base(uid, name, parent, appliedGeometry, false, initializeLater) { FileLabel = nameof(BoltGeometryNode); }

        public BoltGeometryNode(string uid, string name, Entity origEntity, Entity cleanEntity, EntityLevel applied_on, List<int> idx, LabelModel label,
            CAD3DGraph graph, bool initializeLater)
            : base(uid, name, origEntity, cleanEntity, applied_on, idx, label, graph, false, initializeLater) { FileLabel = nameof(BoltGeometryNode); }

        /// <summary>How the bolts of the parent operation are laid.</summary>
        public BoltApplicationProperties BoltAppProps => (ParentOperation as BoltOperationNode)?.BoltAppProps;

        /// <summary>The bolts' heads and ends (a force-diagram node lays them; empty on others).</summary>
        public List<Point3D> StartLocations { get; protected set; } = new List<Point3D>();
        public List<Point3D> EndLocations { get; protected set; } = new List<Point3D>();
        /// <summary>For each bolt, the index of its piece in the applicator's AppliedGeometry.</summary>
        public List<int> BoltIndexToPieceIndex { get; protected set; } = new List<int>();
    }

    /// <summary>The bolts on one applied piece: their heads (start) and their ends in the rock.</summary>
    public class BoltForceDiagramGeometryNode : BoltGeometryNode
    {
        public BoltForceDiagramGeometryNode(string uid, string name, PropertyApplicatorNode parent, Tuple<Entity, EntityLevel, List<int>> appliedGeometry, bool initializeLater)
            : base(uid, name, parent, appliedGeometry, initializeLater)
        {
            PieceIndex = parent.AppliedGeometry.IndexOf(appliedGeometry);
        }

        public BoltForceDiagramGeometryNode(string uid, string name, Entity origEntity, Entity cleanEntity, EntityLevel applied_on, List<int> idx, LabelModel label,
            CAD3DGraph graph, OperationNode parent, List<Point3D> startLocations, List<Point3D> endLocations, List<int> boltToPiece, bool initializeLater)
            : base(uid, name, origEntity, cleanEntity, applied_on, idx, label, graph, initializeLater)
        {
            if (parent != null)
                addParent(parent);
            StartLocations = startLocations ?? new List<Point3D>();
            EndLocations = endLocations ?? new List<Point3D>();
            BoltIndexToPieceIndex = boltToPiece ?? new List<int>();
        }

        /// <summary>The index of this node's piece in its applicator's AppliedGeometry (read from a file: its place among the applicator's pieces).</summary>
        public int PieceIndex { get; internal set; } = -1;

        /// <summary>
        /// One bolt per location on this node's piece: from the location, Length along the
        /// direction the application properties give (into the face for the normal orientation).
        /// </summary>
        public void generate_start_and_end_locations(List<Point3D> locations, Dictionary<int, int> locationToPieceIndex, BoltApplicationProperties appProps)
        {
            StartLocations = new List<Point3D>();
            EndLocations = new List<Point3D>();
            BoltIndexToPieceIndex = new List<int>();
            if (locations == null || appProps == null)
                return;
            var normal = new EntityPiece(null, CleanEntity, AppliedOn, SubEntityIndices).GetNormal();
            for (int k = 0; k < locations.Count; k++)
            {
                if (locationToPieceIndex != null && (!locationToPieceIndex.TryGetValue(k, out int piece) || piece != PieceIndex))
                    continue;
                var dir = appProps.Direction(locations[k], normal);
                if (dir == null)
                    continue;
                StartLocations.Add((Point3D)locations[k].Clone());
                EndLocations.Add(locations[k] + dir * appProps.Length);
                BoltIndexToPieceIndex.Add(PieceIndex);
            }
        }
    }
}
