/*
 * Describes a direction and a staged seismic load as project properties, and writes and reads both
 * as project file elements. LinearDirection keeps trend/plunge angles and a vector side by side,
 * turns one of them into a Vector3D as DirectionType selects, and raises a change on each edit.
 * SeismicLoading owns one LinearDirection as its Orientation plus a dictionary of per-stage
 * coefficients. Its copies build new direction and factor objects rather than sharing the
 * source's. Reading restores the start stage by looking up its UID in the document's
 * ArbitraryData, so a stage not registered there falls back to BEFORE_FIRST.
 */
using System;
using System.Collections.Specialized;
using System.Linq;
using devDept.Geometry;

namespace RFC
{
    /// <summary>
    /// The second attribute argument is the file label that fromXML and toXML store, so renaming
    /// one changes what files hold; within LinearDirection, only TrendPlunge makes Vector use the
    /// angles.
    /// </summary>
    public enum LinearDirectionType
    {
        [DescriptionWithFileLabel("Trend/Plunge", "TrendPlunge")] TrendPlunge,
        [DescriptionWithFileLabel("Custom Vector", "CustomVector")] CUSTOM_VECTOR,
        [DescriptionWithFileLabel("Base Vector", "BaseVector")] BASE_VECTOR,
        [DescriptionWithFileLabel("Outward Normal", "OutwardNormal")] OUTWARD_NORMAL,
        [DescriptionWithFileLabel("Inward Normal", "InwardNormal")] INWARD_NORMAL,
        [DescriptionWithFileLabel("Major Principal", "MajorPrincipal")] MAJOR_PRINCIPAL,
        [DescriptionWithFileLabel("Minor Principal", "MinorPrincipal")] MINOR_PRINCIPAL
    }

    /// <summary>A direction given by trend and plunge (degrees) or by a vector, as DirectionType says.</summary>
    public partial class LinearDirection : PropertyChangedRaiser, IXMLConvertible
    {
        public LinearDirection() { }

        /// <summary>
        /// All six stored values are copied, so a copy keeps both the angles and the vector
        /// whatever its DirectionType.
        /// </summary>
        public LinearDirection(LinearDirection other)
        {
            DirectionType = other.DirectionType;
            DegTrend = other.DegTrend;
            DegPlunge = other.DegPlunge;
            X = other.X;
            Y = other.Y;
            Z = other.Z;
        }

        private LinearDirectionType _directionType = LinearDirectionType.TrendPlunge;
        /// <summary>
        /// With these defaults a new direction is TrendPlunge at trend 0 and plunge 0, so Vector
        /// gives (0, 1, 0); the stored X = 1 is returned only once DirectionType is set to another
        /// value.
        /// </summary>
        private double _degTrend, _degPlunge, _x = 1.0, _y, _z;

        // Each change is raised, so what is bound to the direction (a load's orientation) follows an edit.
        public LinearDirectionType DirectionType { get => _directionType; set { _directionType = value; RaisePropertyChanged(nameof(DirectionType)); } }
        public double DegTrend { get => _degTrend; set { _degTrend = value; RaisePropertyChanged(nameof(DegTrend)); } }
        public double DegPlunge { get => _degPlunge; set { _degPlunge = value; RaisePropertyChanged(nameof(DegPlunge)); } }
        public double X { get => _x; set { _x = value; RaisePropertyChanged(nameof(X)); } }
        public double Y { get => _y; set { _y = value; RaisePropertyChanged(nameof(Y)); } }
        public double Z { get => _z; set { _z = value; RaisePropertyChanged(nameof(Z)); } }

        /// <summary>The direction as a vector: from trend and plunge (plunge positive downward, trend clockwise from +Y) for TrendPlunge, else (X, Y, Z).</summary>
        public Vector3D Vector
        {
            get
            {
                if (DirectionType != LinearDirectionType.TrendPlunge)
                    return new Vector3D(X, Y, Z);
                // Example: trend 90, plunge 30 gives (cos 30·sin 90, cos 30·cos 90, −sin 30) ≈
                // (0.866, 0, −0.5), a unit vector along +X and downward.
                double t = DegTrend.ToRadians(), p = DegPlunge.ToRadians();
                return new Vector3D(Math.Cos(p) * Math.Sin(t), Math.Cos(p) * Math.Cos(t), -Math.Sin(p));
            }
            // Only X, Y and Z are stored; DirectionType, trend and plunge stay as they are, so
            // while the type is TrendPlunge the getter keeps returning the angle-based vector.
            set { X = value.X; Y = value.Y; Z = value.Z; }
        }

        public void fromXML(XObjectElement x, XDocumentWithMetadata xDoc)
        {
            if (x == null)
                return;
            // The type is stored by file label, with the current type's label as default; a
            // missing item here, or below, keeps the current value.
            DirectionType = (LinearDirectionType)EnumViewConverter.GetEnumValueFromFileLabel(typeof(LinearDirectionType), x.Item("DirectionType", EnumViewConverter.GetEnumFileLabel(DirectionType)));
            DegTrend = x.Item("DegTrend", DegTrend);
            DegPlunge = x.Item("DegPlunge", DegPlunge);
            X = x.Item("X", X);
            Y = x.Item("Y", Y);
            Z = x.Item("Z", Z);
        }

        public XObjectElement toXML(XObjectElement x, XDocumentWithMetadata xDoc)
        {
            // All six values are written whatever the type, so both representations survive a save
            // and a load.
            x.Item("DirectionType", EnumViewConverter.GetEnumFileLabel(DirectionType));
            x.Item("DegTrend", DegTrend);
            x.Item("DegPlunge", DegPlunge);
            x.Item("X", X);
            x.Item("Y", Y);
            x.Item("Z", Z);
            return x;
        }
    }

    /// <summary>
    /// A pseudo-static seismic load: a force of SeismicCoefficient times the block weight along Orientation,
    /// from StartStage on; with stage factors the coefficient is taken by stage.
    /// </summary>
    public abstract partial class SeismicLoading : PropertyData
    {
        protected double _seismicCoefficient;

        protected SeismicLoading(IStagedProject project) : base("Seismic Loading", project)
        {
            StageFactors = new StageFactors.StageDictionary<SeismicLoadingStageFactors>(project, new SeismicLoadingStageFactors());
        }

        /// <summary>
        /// StageFactors starts as a new, empty dictionary with a new default; stage values are
        /// filled in by copyFrom.
        /// </summary>
        protected SeismicLoading(SeismicLoading other) : base(other, other.StagedProject)
        {
            StageFactors = new StageFactors.StageDictionary<SeismicLoadingStageFactors>(other.StagedProject, new SeismicLoadingStageFactors());
        }

        public LinearDirection Orientation { get; private set; } = new LinearDirection();
        public StageFactors.StageDictionary<SeismicLoadingStageFactors> StageFactors { get; set; }
        public Stage StartStage { get; set; } = Stage.BEFORE_FIRST;
        public bool UseStageFactors { get; set; }

        /// <summary>Set while the load is kept but not applied.</summary>
        public bool IsDormant { get; set; }

        public double SeismicCoefficient
        {
            get { return _seismicCoefficient; }
            set { if (_seismicCoefficient != value) { double old = _seismicCoefficient; _seismicCoefficient = value; RaisePropertyChanged("SeismicCoefficient", old, value); } }
        }

        public virtual void copyFrom(SeismicLoading other)
        {
            // Written through the field, so no change is raised for the coefficient, unlike its
            // setter.
            _seismicCoefficient = other._seismicCoefficient;
            // New direction and factor objects keep edits to the copy from reaching the source;
            // each copied stage value carries only its stage and coefficient.
            Orientation = new LinearDirection(other.Orientation);
            StartStage = other.StartStage;
            UseStageFactors = other.UseStageFactors;
            StageFactors = new StageFactors.StageDictionary<SeismicLoadingStageFactors>(other.StagedProject, other.StageFactors.DefaultValue);
            StageFactors.AddRange(other.StageFactors.StageValues.Select(kv => (kv.Key, new SeismicLoadingStageFactors { Stage = kv.Key, SeismicCoefficient = kv.Value.SeismicCoefficient })));
        }

        public override void copyProperties(PropertyData other)
        {
            if (other is SeismicLoading s)
                copyFrom(s);
        }

        /// <summary>No seismic load: a zero coefficient, horizontal along x, from before the first stage.</summary>
        public virtual void restoreDefaults(Units units)
        {
            // Reset through the field, so this change to the coefficient is not raised.
            _seismicCoefficient = 0.0;
            Orientation = new LinearDirection();
            StartStage = Stage.BEFORE_FIRST;
            UseStageFactors = false;
            StageFactors.Clear();
        }

        /// <summary>Called before the project's stages change.</summary>
        public virtual void OnPreviewStagesChange(object sender, NotifyCollectionChangedEventArgs args) { }

        public override void fromXML(XObjectElement x, XDocumentWithMetadata xDoc)
        {
            base.fromXML(x, xDoc);
            UseStageFactors = x.Item("UseStageFactors", UseStageFactors);
            // The stored UID is resolved through xDoc.ArbitraryData; a missing entry, or one that
            // is not a Stage, gives BEFORE_FIRST.
            StartStage = xDoc.ArbitraryData.TryGetValue(x.Item("StartStage", StartStage.UID), out object s) && s is Stage stage ? stage : Stage.BEFORE_FIRST;
            StageFactors.Clear();
            // A missing SeismicStageFactors element reads as no factors; every child element is
            // read whatever its name, keyed by the stage its own fromXML reads.
            foreach (XObjectElement xf in x.ObjectElement("SeismicStageFactors")?.ObjectElements() ?? new XObjectElement[0])
            {
                var sf = new SeismicLoadingStageFactors();
                sf.fromXML(xf, xDoc);
                StageFactors.Add(sf.Stage, sf);
            }
        }

        public override XObjectElement toXML(XObjectElement x, XDocumentWithMetadata xDoc)
        {
            base.toXML(x, xDoc);
            x.Item("UseStageFactors", UseStageFactors);
            // Only the UID is saved, which is why fromXML needs the stage present in
            // ArbitraryData.
            x.Item("StartStage", StartStage.UID);
            var xFactors = new XObjectElement("SeismicStageFactors", typeof(SeismicLoadingStageFactors[]));
            foreach (SeismicLoadingStageFactors sf in StageFactors.OrderedValues())
                xFactors.Add(sf.toXML(new XObjectElement("SeismicStageFactor", typeof(SeismicLoadingStageFactors)), xDoc));
            x.Add(xFactors);
            return x;
        }
    }
}
