/*
 * Defines the bolt kinds and how a bolt property stores its bolts. Bolt is the base for one kind
 * of bolt; its setters raise a change only when the value differs, and its virtual copy, defaults,
 * unit, XML and property-tree members do nothing or little until a subclass overrides them.
 * BoltDataLE keeps the chosen BoltType plus one Bolt per type, made lazily by GetBoltByType
 * through the abstract GetBolt, so switching the type keeps each type's values. Saving writes
 * every stored bolt as a "Bolt" element tagged with its type's file label, then the pull-out
 * strengths. Loading sets the type first, routes each "Bolt" element to the matching stored bolt,
 * then rebuilds the pull-out list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;

namespace RFC
{
    /// <summary>
    /// Each member carries a display text and a file label; the file label is what toXML writes for
    /// a type and what fromXML maps back through EnumViewConverter.
    /// </summary>
    public enum BoltType
    {
        [DescriptionWithFileLabel("End Anchored", "BLOCK_JOINT_BOLT")] BLOCK_JOINT_BOLT,
        [DescriptionWithFileLabel("Grouted Dowel", "GROUTED_DOWEL")] GROUTED_DOWEL,
        [DescriptionWithFileLabel("Cable Bolt", "CABLE_BOLT")] CABLE_BOLT,
        [DescriptionWithFileLabel("Split Set", "SPLIT_SET")] SPLIT_SET,
        [DescriptionWithFileLabel("Swellex", "SWELLEX_BOLT")] SWELLEX_BOLT,
        [DescriptionWithFileLabel("Simple Bolt Force", "SIMPLE_BOLT_FORCE")] SIMPLE_BOLT_FORCE,
        [DescriptionWithFileLabel("User Defined", "USER_DEFINED_BOLT")] USER_DEFINED_BOLT,
        [DescriptionWithFileLabel("Friction Bolt", "FRICTION_BOLT")] FRICTION_BOLT,
        [DescriptionWithFileLabel("Grouted Tieback", "GROUTED_TIEBACK")] GROUTED_TIEBACK,
        [DescriptionWithFileLabel("Grouted Tieback Soil Nail", "GROUTED_TIEBACK_SOIL_NAIL")] GROUTED_TIEBACK_SOIL_NAIL,
        [DescriptionWithFileLabel("Pipe Canopy", "PIPE_CANOPY")] PIPE_CANOPY,
        [DescriptionWithFileLabel("RocTube", "ROCTUBE")] ROCTUBE,
        [DescriptionWithFileLabel("Square Turn Bar", "SQUARE_TURN_BAR")] SQUARE_TURN_BAR
    }

    /// <summary>Direction of the force a bolt exerts on the block.</summary>
    public enum BoltForceOrientation
    {
        [DescriptionWithFileLabel("Parallel to Bolt", "PARALLEL_TO_BOLT")] PARALLEL_TO_BOLT,
        [DescriptionWithFileLabel("Normal to Joint", "NORMAL_TO_JOINT")] NORMAL_TO_JOINT
    }

    /// <summary>A bolt whose pull-out and stripping strength is edited on a tab of its own.</summary>
    public interface IPulloutStripping
    {
        RFCPropertyTree GetPulloutStrippingTree();
    }

    /// <summary>
    /// A bolt with a compression capacity, and a flag for whether that capacity is used.
    /// </summary>
    public interface ICompressionBolt
    {
        double CompressionCapacity { get; set; }
        bool UseCompressionCapacity { get; set; }
    }

    /// <summary>
    /// BoltDataLE.GetBondStrength reads this from BoltTypeProps and gives 0 when the bolt does not
    /// implement it.
    /// </summary>
    public interface IBondStrength
    {
        double BondStrength { get; set; }
    }

    /// <summary>A bolt whose bond strength may be taken from the material it is grouted in.</summary>
    public interface IMaterialDependent
    {
        bool MaterialDependent { get; set; }
    }

    /// <summary>A support whose capacities the design standard's partial factors apply to.</summary>
    public interface IDesignFactors
    {
        RFCPropertyTree GetDesignFactorTree();
    }

    /// <summary>One kind of bolt with its capacities; a BoltDataLE holds one of each kind it offers.</summary>
    public abstract partial class Bolt : PropertyChangedRaiser, IXMLConvertible, IRFCProperty, IUnitConvertable
    {
        protected string _commonType = string.Empty;
        protected string _shortCommonType = string.Empty;
        protected string _commonTypeTooltip = string.Empty;

        public abstract BoltType BoltType { get; }

        /// <summary>
        /// Used by BoltDataLE.copyProperties so that the copy holds its own bolts rather than
        /// sharing them with the source.
        /// </summary>
        public abstract Bolt clone();

        /// <summary>A manufacturer's product name for the bolt, when taken from a library.</summary>
        public string CommonType
        {
            get { return _commonType; }
            set { if (_commonType != value) { _commonType = value; RaisePropertyChanged("CommonType"); } }
        }

        public string ShortCommonType
        {
            get { return _shortCommonType; }
            set { if (_shortCommonType != value) { _shortCommonType = value; RaisePropertyChanged("ShortCommonType"); } }
        }

        public string CommonTypeTooltip
        {
            get { return _commonTypeTooltip; }
            set { if (_commonTypeTooltip != value) { _commonTypeTooltip = value; RaisePropertyChanged("CommonTypeTooltip"); } }
        }

        /// <summary>
        /// The base does nothing, so a subclass that adds values must override this and the other
        /// virtual members or those values are not copied, reset, converted or saved.
        /// </summary>
        public virtual void copyFrom(Bolt other) { }

        public virtual void restoreDefaults(Units units) { }

        public virtual void ConvertToUnit(Units oldUnit, Units newUnit) { }

        public virtual void fromXML(XObjectElement xBolt, XDocumentWithMetadata xDoc) { }

        public virtual XObjectElement toXML(XObjectElement xBolt, XDocumentWithMetadata xDoc) => xBolt;

        /// <summary>The bolt's own members; active tells whether the force is applied actively (pre-tensioned).</summary>
        public virtual RFCPropertyTree buildGeneralTree(IStagedProject proj, bool active) => new RFCPropertyTree(this);

        /// <summary>
        /// The plain tree is the general tree with the active flag off.
        /// </summary>
        public virtual RFCPropertyTree buildTree(IStagedProject proj) => buildGeneralTree(proj, false);
    }

    /// <summary>A bolt whose force is given by a user-defined support function.</summary>
    public abstract class UserDefinedBolt : Bolt
    {
        private string _userDefSupportID = string.Empty;
        private BoltForceOrientation _forceOrientation;

        /// <summary>The UUID of the RFC.UserDefSupport.UserDefinedSupport function the bolt follows.</summary>
        public string UserDefSupportID
        {
            get { return _userDefSupportID; }
            set { if (_userDefSupportID != value) { _userDefSupportID = value; RaisePropertyChanged("UserDefSupportID"); } }
        }

        public BoltForceOrientation ForceOrientation
        {
            get { return _forceOrientation; }
            set { if (_forceOrientation != value) { _forceOrientation = value; RaisePropertyChanged("ForceOrientation"); } }
        }

        /// <summary>
        /// Copies only from another UserDefinedBolt; any other bolt leaves this one unchanged.
        /// </summary>
        public override void copyFrom(Bolt other)
        {
            if (other is UserDefinedBolt u)
            {
                UserDefSupportID = u.UserDefSupportID;
                ForceOrientation = u.ForceOrientation;
            }
        }

        public override void fromXML(XObjectElement xBolt, XDocumentWithMetadata xDoc)
        {
            UserDefSupportID = xBolt.Item("UserDefSupportID", UserDefSupportID);
            ForceOrientation = xBolt.Item("ForceOrientation", ForceOrientation);
        }

        public override XObjectElement toXML(XObjectElement xBolt, XDocumentWithMetadata xDoc)
        {
            xBolt.Item("UserDefSupportID", UserDefSupportID);
            xBolt.Item("ForceOrientation", ForceOrientation);
            return xBolt;
        }
    }

    /// <summary>
    /// A bolt property: the bolt type chosen and one bolt of every type it offers (made by GetBolt), so that
    /// switching the type keeps each type's values. ActiveApplication tells whether the bolt force acts actively.
    /// </summary>
    public abstract partial class BoltDataLE : PropertyData
    {
        /// <summary>
        /// At most one bolt per type; filled on demand by GetBoltByType, replaced by
        /// restoreDefaults, and given clones by copyProperties.
        /// </summary>
        private readonly Dictionary<BoltType, Bolt> _bolts = new Dictionary<BoltType, Bolt>();
        private BoltType _boltType;
        private bool _activeApplication;

        /// <summary>
        /// Each read builds a new array, so changing the returned list affects no other caller.
        /// </summary>
        public static IReadOnlyList<Color> DEFAULT_COLOURS => new[] { Colors.DarkOrange, Colors.DarkCyan, Colors.DarkMagenta, Colors.Olive, Colors.SteelBlue };
        public static double BLEND_MAX_FACTOR => 0.7;
        public static double BLEND_STEP_SIZE => 0.2;

        protected BoltDataLE(IStagedProject project) : base("Bolt Property", project) { }

        protected BoltDataLE(IStagedProject project, string name, Color colour) : base(name, colour, "Bolt Property", project) { }

        protected BoltDataLE(BoltDataLE other, IStagedProject project) : base(other, project) { }

        public abstract List<BoltType> DefaultBoltTypes();

        /// <summary>A new bolt of that type (null for a type this property does not offer).</summary>
        public abstract Bolt GetBolt(BoltType type);

        public abstract RFCPropertyTree buildGeneralTree(IStagedProject proj);

        [ResettingProperty]
        public BoltType BoltType
        {
            get { return _boltType; }
            set { if (_boltType != value) { BoltType old = _boltType; _boltType = value; RaisePropertyChanged("BoltType", old, value); } }
        }

        public bool ActiveApplication
        {
            get { return _activeApplication; }
            // For a bool, the old value is the negation of the new one, so !value is passed as the
            // old value.
            set { if (_activeApplication != value) { _activeApplication = value; RaisePropertyChanged("ActiveApplication", !value, value); } }
        }

        /// <summary>This property's bolt of that type, made on first use.</summary>
        public Bolt GetBoltByType(BoltType type)
        {
            // The first call for a type asks GetBolt for a new bolt; a null is not stored, so
            // every later call for that type asks again and returns null again.
            if (!_bolts.TryGetValue(type, out Bolt bolt))
            {
                bolt = GetBolt(type);
                if (bolt != null)
                {
                    // Defaults are applied only when the project has units; without them the bolt
                    // keeps whatever its constructor set.
                    Units units = StagedProject?.GetUnits();
                    if (units != null)
                        bolt.restoreDefaults(units);
                    _bolts[type] = bolt;
                }
            }
            return bolt;
        }

        /// <summary>Every offered bolt back to its defaults in these units; the active application is switched off.</summary>
        public virtual void restoreDefaults(Units units)
        {
            // Each default type gets a fresh bolt, discarding its edits; bolts of types outside
            // DefaultBoltTypes stay as they are.
            ActiveApplication = false;
            foreach (BoltType t in DefaultBoltTypes())
            {
                Bolt bolt = GetBolt(t);
                bolt.restoreDefaults(units);
                _bolts[t] = bolt;
            }
        }

        public override void copyProperties(PropertyData other)
        {
            if (other is BoltDataLE b)
            {
                BoltType = b.BoltType;
                ActiveApplication = b.ActiveApplication;
                // Clones of the other's bolts replace those of the same type here; types the other
                // never made keep their current bolts.
                foreach (var kv in b._bolts)
                    _bolts[kv.Key] = kv.Value.clone();
                anchor_pullout_strengths.Clear();
                // Each strength is rebuilt as a new object so that editing the copy leaves the
                // source alone; MaterialID is set separately because no constructor takes it.
                anchor_pullout_strengths.AddRange(b.anchor_pullout_strengths.Select(a => new AnchorPulloutStrength(a.BondStrength, a.Adhesion, a.FrictionAngle, a.soil_index, a.FrictionFactor, a.CoefficientOfInteraction) { MaterialID = a.MaterialID }));
            }
        }

        public override void ConvertToUnit(Units oldUnit, Units newUnit)
        {
            // Every stored bolt converts itself; of the pull-out values only bond strength and
            // adhesion are converted, while friction angle, friction factor and coefficient of
            // interaction stay as they are.
            foreach (Bolt bolt in _bolts.Values)
                bolt.ConvertToUnit(oldUnit, newUnit);
            foreach (AnchorPulloutStrength a in anchor_pullout_strengths)
            {
                a.BondStrength = Units.SpecialConversions(a.BondStrength, oldUnit, newUnit, Unit.UnitType.TYPE_BOND_STRENGTH, 3);
                a.Adhesion = Units.SpecialConversions(a.Adhesion, oldUnit, newUnit, Unit.UnitType.STRESS, 3);
            }
        }

        public override void fromXML(XObjectElement xData, XDocumentWithMetadata xDoc)
        {
            base.fromXML(xData, xDoc);
            // The type is set before any bolt is read.
            BoltType = (BoltType)EnumViewConverter.GetEnumValueFromFileLabel(typeof(BoltType), xData.Item("BoltType", EnumViewConverter.GetEnumFileLabel(BoltType)));
            ActiveApplication = xData.Item("ActiveApplication", ActiveApplication);
            foreach (XObjectElement xBolt in xData.ObjectElements("Bolt"))
            {
                // The element's Type label picks the stored bolt that reads it; GetBoltByType
                // makes that bolt, with unit defaults, when it is missing, and an element whose
                // type GetBolt gives no bolt for is skipped.
                var type = (BoltType)EnumViewConverter.GetEnumValueFromFileLabel(typeof(BoltType), xBolt.Item("Type", ""));
                GetBoltByType(type)?.fromXML(xBolt, xDoc);
            }
            anchor_pullout_strengths.Clear();
            // The five-argument constructor sets the shown index to 0, because only MaterialID is
            // saved; SyncIDWithSoilIndex later finds the index from that ID.
            foreach (XObjectElement x in xData.ObjectElements("PulloutStrength"))
                anchor_pullout_strengths.Add(new AnchorPulloutStrength(x.Item("BondStrength", 0.0), x.Item("Adhesion", 0.0), x.Item("FrictionAngle", 0.0),
                    x.Item("FrictionFactor", 0.0), x.Item("CoefficientOfInteraction", 0.0)) { MaterialID = x.Item("MaterialID", "") });
        }

        public override XObjectElement toXML(XObjectElement xData, XDocumentWithMetadata xDoc)
        {
            base.toXML(xData, xDoc);
            xData.Item("BoltType", EnumViewConverter.GetEnumFileLabel(BoltType));
            xData.Item("ActiveApplication", ActiveApplication);
            // Ordered by BoltType, so the elements follow the enum's declaration order rather than
            // the order the bolts were made; only bolts made so far are written.
            foreach (var kv in _bolts.OrderBy(kv => kv.Key))
            {
                var xBolt = new XObjectElement("Bolt", kv.Value.GetType());
                xBolt.Item("Type", EnumViewConverter.GetEnumFileLabel(kv.Key));
                xData.Add(kv.Value.toXML(xBolt, xDoc));
            }
            foreach (AnchorPulloutStrength a in anchor_pullout_strengths)
            {
                var x = new XObjectElement("PulloutStrength", a.GetType());
                // A null MaterialID is written as an empty string and comes back as that empty
                // string, not as null.
                x.Item("MaterialID", a.MaterialID ?? "");
                x.Item("BondStrength", a.BondStrength);
                x.Item("Adhesion", a.Adhesion);
                x.Item("FrictionAngle", a.FrictionAngle);
                x.Item("FrictionFactor", a.FrictionFactor);
                x.Item("CoefficientOfInteraction", a.CoefficientOfInteraction);
                xData.Add(x);
            }
            return xData;
        }
    }
}
