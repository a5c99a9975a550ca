using RFC;

namespace JointBlock_Model
{
	//
	// Another User-Defined Bolt. However, this one can actually have a shear capacity. Why do we need this?
	// Well, this is based on the ExpandingShellBolt, and in practice, I've discovered that it's possible to inject
	// a bolt like that into a jointblock even though it doesn't always make sense to do so.
	// In cases like that, jointblock thinks it has shear capacity, and it causes crashes (often, but not always)
	// Really, we have bolt own shear capacity. It's really the bolt's designated outside ness that gives the
	// jointblock code the information it needs. this class reflects that - we give the capcity, and the capacity flag,
	// and JB will know it has shear capacity.
	//
	public class BlockJointUserDefinedBolt : UserDefinedBolt, IShearBolt, IUseBoltOrientationEfficiency
	{
		/// <summary>
		/// The private setter keeps the same instance for the whole life of the bolt, so outside
		/// code can only change its values.
		/// </summary>
		public BoltOrientationEfficiency boltOrientationEfficiency { get; private set; } = new BoltOrientationEfficiency();

		public BlockJointUserDefinedBolt() : base()
		{
			initialize();
		}

		public BlockJointUserDefinedBolt(RFC.Bolt other)
		{
			initialize();
			copyFrom(other);
		}

		/// <summary>
		/// Shear fields are copied only when other is also this type. For any other bolt they keep
		/// their current values.
		/// </summary>
		public override void copyFrom(RFC.Bolt other)
		{
			base.copyFrom(other);

			BlockJointUserDefinedBolt otherShell = other as BlockJointUserDefinedBolt;
			if (otherShell != null)
			{
				UseShearCapacity = otherShell.UseShearCapacity;
				ShearCapacity = otherShell.ShearCapacity;
			}
		}

		/// <summary>
		/// This runs in both constructors and on reset, so a user-defined bolt here always starts
		/// with forces parallel to the bolt, shear off, and empty common-type texts.
		/// </summary>
		protected void initialize()
		{
			UserDefSupportID = string.Empty;
			ForceOrientation = BoltForceOrientation.PARALLEL_TO_BOLT;
            UseShearCapacity = false;
			CommonType = string.Empty;
			ShortCommonType = string.Empty;
			CommonTypeTooltip = string.Empty;
		}

		public override void restoreDefaults(Units units)
		{
			base.restoreDefaults(units);
			initialize();

			// The shear default is 0.01 in base force units, converted to the project units and
			// rounded to 4 decimals. UseShearCapacity stays false, so the value is kept but
			// hidden.
			ShearCapacity = units.convert_force(0.01, 4);
		}

		/// <summary>
		/// Missing items keep their current values. The orientation efficiency is neither read nor
		/// written here.
		/// </summary>
		public override void fromXML(XObjectElement xBoltType, XDocumentWithMetadata xDoc)
		{
			base.fromXML(xBoltType, xDoc);
			UseShearCapacity = xBoltType.Item("UseShearCapacity", UseShearCapacity);
			ShearCapacity = xBoltType.Item("ShearCapacity", ShearCapacity);
		}

		public override XObjectElement toXML(XObjectElement xBoltType, XDocumentWithMetadata xDoc)
		{
			base.toXML(xBoltType, xDoc);
			xBoltType.Item("UseShearCapacity", UseShearCapacity);
			xBoltType.Item("ShearCapacity", ShearCapacity);

			return xBoltType;
		}

		public override BoltType BoltType => BoltType.USER_DEFINED_BOLT;

		public override Bolt clone()
		{
			return new BlockJointUserDefinedBolt(this);
		}

		double _shearCapacity = 0.0;
		[DisplayProperty("Shear Capacity", "[0,inf)", Unit.UnitType.TYPE_FORCE, "ShearCapacity")]
		[SearchableProperty(isSearchable: true, isDisplayedByDefault: true)]
		public double ShearCapacity
		{
			get { return _shearCapacity; }
			set
			{
				if (_shearCapacity != value)
				{
					_shearCapacity = value;
					RaisePropertyChanged("ShearCapacity");
				}
			}
		}

		bool _useShearCapacity = false;
		[ResettingProperty]
		[DisplayProperty("Use Shear Capacity", "UseShearCapacity")]
		public bool UseShearCapacity
		{
			get { return _useShearCapacity; }
			set
			{
				if (_useShearCapacity != value)
				{
					_useShearCapacity = value;
					RaisePropertyChanged("UseShearCapacity");
				}
			}
		}

		public override RFCPropertyTree buildGeneralTree(IStagedProject proj, bool active)
		{
			RFCPropertyTree tree = new RFCPropertyTree(this);
			tree.AddNodeToRoot("UseShearCapacity", eRFCPropertyTreeFilters.FILTER_STANDARD);

			// ShearCapacity is shown only while UseShearCapacity is on. UseShearCapacity is a
			// ResettingProperty, so toggling it rebuilds the tree.
			if (UseShearCapacity == true)
				tree.AddNodeToRoot("ShearCapacity", eRFCPropertyTreeFilters.FILTER_STANDARD);

			return tree;
		}

		public override RFCPropertyTree buildTree(IStagedProject proj)
		{
			RFCPropertyTree tree = new RFCPropertyTree(this);

			tree.AddNodeToRoot("BoltType", eRFCPropertyTreeFilters.FILTER_ACTIVE);
			tree.AddSubTreeToRoot(buildGeneralTree(proj, false));
			tree.AddSubTreeToRoot(boltOrientationEfficiency.buildTree(proj));

			return tree;
		}
	}
}
