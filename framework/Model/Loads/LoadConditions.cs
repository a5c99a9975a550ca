using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Media;
using devDept.Geometry;

namespace RFC
{
    /// <summary>A load of one magnitude over the whole application (Points: where it was picked).</summary>
    public partial class UniformLoad : PropertyChangedRaiser, IXMLConvertible
    {
        private double _magnitude;

        public double Magnitude
        {
            get { return _magnitude; }
            set { if (_magnitude != value) { double old = _magnitude; _magnitude = value; RaisePropertyChanged("Magnitude", old, value); } }
        }

        public ObservableCollection<LoadPoint> Points { get; set; } = new ObservableCollection<LoadPoint>();

        /// <summary>The magnitude and the points' magnitudes (of the kind given: pressures on faces) into newUnit.</summary>
        public void ConvertToUnit(Units oldUnit, Units newUnit, Unit.UnitType magnitude)
        {
            Magnitude = Units.SpecialConversions(Magnitude, oldUnit, newUnit, magnitude);
            foreach (LoadPoint p in Points)
                p.Magnitude = Units.SpecialConversions(p.Magnitude, oldUnit, newUnit, magnitude);
        }

        public virtual void fromXML(XObjectElement x, XDocumentWithMetadata xDoc)
        {
            if (x == null)
                return;
            Magnitude = x.Item("Magnitude", Magnitude);
            Points = new ObservableCollection<LoadPoint>(LoadPointsFromXML(x.ObjectElement("Points")));
        }

        public virtual XObjectElement toXML(XObjectElement x, XDocumentWithMetadata xDoc)
        {
            x.Item("Magnitude", Magnitude);
            x.Add(LoadPointsToXML("Points", Points.Select(p => (p.unprojected, p.Magnitude))));
            return x;
        }

        internal static XObjectElement LoadPointsToXML(string name, IEnumerable<(Point3D p, double m)> points)
        {
            var xPoints = new XObjectElement(name, typeof(LoadPoint[]));
            foreach (var (p, m) in points)
            {
                var xp = new XObjectElement("Point", typeof(LoadPoint));
                xp.Item("X", p.X);
                xp.Item("Y", p.Y);
                xp.Item("Z", p.Z);
                xp.Item("Magnitude", m);
                xPoints.Add(xp);
            }
            return xPoints;
        }

        internal static IEnumerable<LoadPoint> LoadPointsFromXML(XObjectElement xPoints)
        {
            if (xPoints == null)
                return Enumerable.Empty<LoadPoint>();
            return xPoints.ObjectElements("Point").Select(x =>
                new LoadPoint(new Point3D(x.Item("X", 0.0), x.Item("Y", 0.0), x.Item("Z", 0.0)), x.Item("Magnitude", 0.0))).ToList();
        }
    }

    /// <summary>
    /// A load whose magnitude varies over the application: Points are the given magnitudes on the load plane,
    /// interpolated the magnitudes found from them at the vertices of the loaded faces.
    /// </summary>
    public partial class NonUniformLoad : PropertyChangedRaiser, IXMLConvertible
    {
        public ObservableCollection<LoadPoint> Points { get; set; } = new ObservableCollection<LoadPoint>();

        public Dictionary<Point3D, double> interpolated = new Dictionary<Point3D, double>(new PointEqualityComparer(0.0001));

        /// <summary>
        /// The magnitudes by point: the points' own (an elevation load's: each of its elevation), then the interpolated
        /// ones by face vertex.
        /// </summary>
        public IDictionary<Point3D, LoadPoint> PointsLookup
        {
            get
            {
                var lookup = new Dictionary<Point3D, LoadPoint>(new PointEqualityComparer(0.0001));
                foreach (var p in Points)
                    lookup[p.Point] = p;
                foreach (var kv in interpolated)
                    lookup[kv.Key] = new LoadPoint(kv.Key, kv.Value);
                return lookup;
            }
        }

        public double GreatestMagnitude(bool absolute) =>
            interpolated.Values.Concat(Points.Select(p => p.Magnitude)).Select(m => absolute ? System.Math.Abs(m) : m).DefaultIfEmpty(0.0).Max();

        /// <summary>The points' and the interpolated magnitudes (of the kind given: pressures on faces) into newUnit; perLength is their change per unit length's.</summary>
        public virtual void ConvertToUnit(Units oldUnit, Units newUnit, Unit.UnitType magnitude, Unit.UnitType perLength)
        {
            foreach (LoadPoint p in Points)
                p.Magnitude = Units.SpecialConversions(p.Magnitude, oldUnit, newUnit, magnitude);
            foreach (Point3D p in interpolated.Keys.ToList())
                interpolated[p] = Units.SpecialConversions(interpolated[p], oldUnit, newUnit, magnitude);
        }

        public virtual void fromXML(XObjectElement x, XDocumentWithMetadata xDoc)
        {
            if (x == null)
                return;
            Points = new ObservableCollection<LoadPoint>(UniformLoad.LoadPointsFromXML(x.ObjectElement("Points")));
            foreach (var (p, projected) in Points.Zip(UniformLoad.LoadPointsFromXML(x.ObjectElement("Projected")), (p, q) => (p, q)))
                p.Point = projected.unprojected;
            interpolated = new Dictionary<Point3D, double>(new PointEqualityComparer(0.0001));
            foreach (LoadPoint lp in UniformLoad.LoadPointsFromXML(x.ObjectElement("Interpolated")))
                interpolated[lp.unprojected] = lp.Magnitude;
        }

        public virtual XObjectElement toXML(XObjectElement x, XDocumentWithMetadata xDoc)
        {
            x.Add(UniformLoad.LoadPointsToXML("Points", Points.Select(p => (p.unprojected, p.Magnitude))));
            x.Add(UniformLoad.LoadPointsToXML("Projected", Points.Select(p => (p.Point, p.Magnitude))));
            x.Add(UniformLoad.LoadPointsToXML("Interpolated", interpolated.Select(kv => (kv.Key, kv.Value))));
            return x;
        }
    }

    /// <summary>A load whose magnitude grows with depth: TopElevationMagnitude at the top, plus DeltaElevationPerUnitLength per unit below it.</summary>
    public partial class ElevationLoad : NonUniformLoad
    {
        public double TopElevationMagnitude { get; set; }
        public double DeltaElevationPerUnitLength { get; set; }

        /// <summary>Besides the magnitudes, the top magnitude and its change per unit length into newUnit.</summary>
        public override void ConvertToUnit(Units oldUnit, Units newUnit, Unit.UnitType magnitude, Unit.UnitType perLength)
        {
            base.ConvertToUnit(oldUnit, newUnit, magnitude, perLength);
            TopElevationMagnitude = Units.SpecialConversions(TopElevationMagnitude, oldUnit, newUnit, magnitude);
            DeltaElevationPerUnitLength = Units.SpecialConversions(DeltaElevationPerUnitLength, oldUnit, newUnit, perLength);
        }

        public override void fromXML(XObjectElement x, XDocumentWithMetadata xDoc)
        {
            if (x == null)
                return;
            base.fromXML(x, xDoc);
            TopElevationMagnitude = x.Item("TopElevationMagnitude", TopElevationMagnitude);
            DeltaElevationPerUnitLength = x.Item("DeltaElevationPerUnitLength", DeltaElevationPerUnitLength);
        }

        public override XObjectElement toXML(XObjectElement x, XDocumentWithMetadata xDoc)
        {
            base.toXML(x, xDoc);
            x.Item("TopElevationMagnitude", TopElevationMagnitude);
            x.Item("DeltaElevationPerUnitLength", DeltaElevationPerUnitLength);
            return x;
        }
    }

    /// <summary>
    /// A load (or support pressure) property: its kind of magnitude (uniform, non-uniform, by elevation), its direction
    /// (a vector, trend/plunge, or normal to the faces), what it is attached to, and factors on the magnitude by stage.
    /// </summary>
    public abstract partial class LoadConditions : PropertyData
    {
        public enum LoadType
        {
            [DescriptionWithFileLabel("Uniform", "Uniform")] UNIFORM,
            [DescriptionWithFileLabel("Non-Uniform", "NonUniform")] MAGNITUDE_VS_POSITION,
            [DescriptionWithFileLabel("Elevation Dependent", "Elevation")] ELEVATION,
            [DescriptionWithFileLabel("Block Load", "BlockLoad")] BLOCK_LOAD,
            [DescriptionWithFileLabel("Joint Normal Stiffness", "JointNormalStiffness")] JOINT_NORMAL_STIFFNESS
        }

        /// <summary>Whether the load carries its own magnitude or takes it from the magnitude given with it.</summary>
        public enum LoadAttachmentType
        {
            [DescriptionWithFileLabel("Own", "Own")] Own,
            [DescriptionWithFileLabel("Magnitude", "Magnitude")] MAGNITUDE
        }

        public enum LoadOrientationType
        {
            [DescriptionWithFileLabel("Custom Vector", "CustomVector")] CUSTOM_VECTOR,
            [DescriptionWithFileLabel("Base Vector", "BaseVector")] BASE_VECTOR,
            [DescriptionWithFileLabel("Outward Normal", "OutwardNormal")] OUTWARD_NORMAL,
            [DescriptionWithFileLabel("Inward Normal", "InwardNormal")] INWARD_NORMAL,
            [DescriptionWithFileLabel("Major Principal", "MajorPrincipal")] MAJOR_PRINCIPAL,
            [DescriptionWithFileLabel("Minor Principal", "MinorPrincipal")] MINOR_PRINCIPAL,
            [DescriptionWithFileLabel("Normal to Excavation Face", "NormalToExcavationFace")] NORMAL_TO_EXCAVATION_FACE
        }

        /// <summary>Whether the load drives failure (takes the unfavourable design factor) or resists it.</summary>
        public enum eLoadAction
        {
            [DescriptionWithFileLabel("Unfavourable", "Unfavourable")] UNFAVOURABLE,
            [DescriptionWithFileLabel("Favourable", "Favourable")] FAVOURABLE
        }

        public static IReadOnlyList<Color> DEFAULT_COLOURS => new[] { Colors.Blue, Colors.Red, Colors.Green, Colors.Orange, Colors.Purple };

        protected LoadType _loadTypeIndex = LoadType.UNIFORM;
        protected LoadAttachmentType _loadAttachment = LoadAttachmentType.Own;
        protected LoadOrientationType _orientationType = LoadOrientationType.CUSTOM_VECTOR;
        protected bool _flipOrientation;
        protected double _vectorX, _vectorY, _vectorZ = -1.0;
        protected double _trend, _plunge = 90.0;
        protected bool _applyStageFactors;

        protected LoadConditions(IStagedProject project) : base("Load Property", project)
        {
            StageFactors = new StageFactors.StageDictionary<LoadStageFactors>(project, new LoadStageFactors());
        }

        protected LoadConditions(IStagedProject project, string name, LoadAttachmentType attachment) : this(project)
        {
            Name = name;
            _loadAttachment = attachment;
        }

        protected LoadConditions(LoadConditions other, IStagedProject project) : base(other, project)
        {
            copyProperties(other);
        }

        public UniformLoad UniformLoad { get; private set; } = new UniformLoad();
        public NonUniformLoad NonUniformLoad { get; private set; } = new NonUniformLoad();
        public ElevationLoad ElevationLoad { get; private set; } = new ElevationLoad();
        public StageFactors.StageDictionary<LoadStageFactors> StageFactors { get; set; }

        public LoadType LoadTypeIndex
        {
            get { return _loadTypeIndex; }
            set { if (_loadTypeIndex != value) { var old = _loadTypeIndex; _loadTypeIndex = value; RaisePropertyChanged("LoadTypeIndex", old, value); } }
        }

        public LoadAttachmentType LoadAttachment
        {
            get { return _loadAttachment; }
            set { if (_loadAttachment != value) { var old = _loadAttachment; _loadAttachment = value; RaisePropertyChanged("LoadAttachment", old, value); } }
        }

        public LoadOrientationType OrientationType
        {
            get { return _orientationType; }
            set { if (_orientationType != value) { var old = _orientationType; _orientationType = value; RaisePropertyChanged("OrientationType", old, value); } }
        }

        public bool FlipOrientation
        {
            get { return _flipOrientation; }
            set { if (_flipOrientation != value) { _flipOrientation = value; RaisePropertyChanged("FlipOrientation", !value, value); } }
        }

        public double VectorX { get { return _vectorX; } set { _vectorX = value; RaisePropertyChanged("VectorX"); } }
        public double VectorY { get { return _vectorY; } set { _vectorY = value; RaisePropertyChanged("VectorY"); } }
        public double VectorZ { get { return _vectorZ; } set { _vectorZ = value; RaisePropertyChanged("VectorZ"); } }
        public double Trend { get { return _trend; } set { _trend = value; RaisePropertyChanged("Trend"); } }
        public double Plunge { get { return _plunge; } set { _plunge = value; RaisePropertyChanged("Plunge"); } }

        public bool ApplyStageFactors
        {
            get { return _applyStageFactors; }
            set { if (_applyStageFactors != value) { _applyStageFactors = value; RaisePropertyChanged("ApplyStageFactors", !value, value); } }
        }

        /// <summary>The magnitude at a stage and point (ref_location: the point the load was picked from).</summary>
        public abstract double Magnitude(Stage s, Point3D location, Point3D ref_location = null);

        /// <summary>The largest magnitude of the current load type (by absolute value when absolute), before stage factors.</summary>
        public double greatestMagnitude(bool absolute)
        {
            switch (_loadTypeIndex)
            {
                case LoadType.MAGNITUDE_VS_POSITION:
                    return NonUniformLoad.GreatestMagnitude(absolute);
                case LoadType.ELEVATION:
                    return ElevationLoad.GreatestMagnitude(absolute);
                default:
                    return absolute ? System.Math.Abs(UniformLoad.Magnitude) : UniformLoad.Magnitude;
            }
        }

        /// <summary>Called before the project's stages change.</summary>
        public virtual void OnPreviewStagesChange(object sender, NotifyCollectionChangedEventArgs args) { }

        public virtual void restoreDefaults(Units units) { }

        public override void copyProperties(PropertyData other)
        {
            if (other is LoadConditions o)
            {
                _loadTypeIndex = o._loadTypeIndex;
                _loadAttachment = o._loadAttachment;
                _orientationType = o._orientationType;
                _flipOrientation = o._flipOrientation;
                _vectorX = o._vectorX;
                _vectorY = o._vectorY;
                _vectorZ = o._vectorZ;
                _trend = o._trend;
                _plunge = o._plunge;
                _applyStageFactors = o._applyStageFactors;
                UniformLoad.Magnitude = o.UniformLoad.Magnitude;
                UniformLoad.Points = CopyPoints(o.UniformLoad.Points);
                NonUniformLoad.Points = CopyPoints(o.NonUniformLoad.Points);
                NonUniformLoad.interpolated = new Dictionary<Point3D, double>(o.NonUniformLoad.interpolated, new PointEqualityComparer(0.0001));
                ElevationLoad.Points = CopyPoints(o.ElevationLoad.Points);
                ElevationLoad.interpolated = new Dictionary<Point3D, double>(o.ElevationLoad.interpolated, new PointEqualityComparer(0.0001));
                ElevationLoad.TopElevationMagnitude = o.ElevationLoad.TopElevationMagnitude;
                ElevationLoad.DeltaElevationPerUnitLength = o.ElevationLoad.DeltaElevationPerUnitLength;
                // The copy holds its own points and stage factors: the edit windows write into them, the project's load keeps its own.
                StageFactors = new StageFactors.StageDictionary<LoadStageFactors>(o.StageFactors.Project, o.StageFactors.DefaultValue);
                StageFactors.AddRange(o.StageFactors.StageValues.Select(kv => (kv.Key, new LoadStageFactors { Stage = kv.Key, MagnitudeFactor = kv.Value.MagnitudeFactor })));
            }
        }

        private static ObservableCollection<LoadPoint> CopyPoints(IEnumerable<LoadPoint> points) =>
            new ObservableCollection<LoadPoint>(points.Select(p => new LoadPoint(p.unprojected, p.Magnitude) { Point = p.Point, Index = p.Index, IsBoundary = p.IsBoundary }));

        /// <summary>The kind of a load's magnitudes where it acts: pressures on faces, forces per length on edges, forces at vertices.</summary>
        public static Unit.UnitType MagnitudeKind(EntityLevel appliedOn) => appliedOn == EntityLevel.Edge || appliedOn == EntityLevel.Polyline ? Unit.UnitType.TYPE_BOND_STRENGTH
            : appliedOn == EntityLevel.Vertex ? Unit.UnitType.TYPE_FORCE : Unit.UnitType.LOAD;

        /// <summary>The magnitudes into newUnit as what they are where the load acts: pressures on faces, forces per length on edges, forces at vertices.</summary>
        public void ConvertToUnit(Units oldUnit, Units newUnit, EntityLevel appliedOn)
        {
            var magnitude = MagnitudeKind(appliedOn);
            // A magnitude's change per unit length: a pressure's is a unit weight, a force per length's a pressure, a force's a force per length.
            var perLength = magnitude == Unit.UnitType.LOAD ? Unit.UnitType.UNIT_WEIGHT : magnitude == Unit.UnitType.TYPE_BOND_STRENGTH ? Unit.UnitType.PRESSURE : Unit.UnitType.TYPE_BOND_STRENGTH;
            UniformLoad.ConvertToUnit(oldUnit, newUnit, magnitude);
            NonUniformLoad.ConvertToUnit(oldUnit, newUnit, magnitude, perLength);
            ElevationLoad.ConvertToUnit(oldUnit, newUnit, magnitude, perLength);
        }
    }
}
