/*
 * A reusable base for bolts such as SplitSet. It holds tensile, shear, compression and plate
 * capacities, bond strength, a material-dependence flag and an orientation-efficiency object.
 * Subclasses supply only their bolt type, clone and restoreDefaultsNew; restoreDefaults calls
 * restoreDefaultsNew first and then clears the common-type strings and the efficiency settings.
 * copyFrom, ConvertToUnit, fromXML and toXML each handle these values, with the efficiency saved
 * as a nested child element. The tree methods show shear and compression values only when their
 * flags are set, and put plate capacity and bond strength in a separate pullout section.
 */
using RFC;
using System;

namespace JointBlock_Model
{
	//
	// RFC as "helpfully" provided bolts that are specifically designated NAILs or NAILLIKEs.
	// That means that having bolts that are good at tension, good at shear and good at bendiung, but not
	// designed as those specific bolts types is impossible.
	//
	// Until now. This class - and it's base class, which make up 100% of the capability RFC provides for
	// soil nails/nail likes - is a nearly exact copy of the NailBolt classes provided by RFC. The one difference
	// is that our code uses this base class instead of their base class. This means we don't derive from their 
	// NailBolt, and we're not an issue for their code's type matching.
	//
	// At the time this class was made, we're using RFC's default properties, but the plan is to eventually
	// change those so jointblock isn't reliant on them anymore.
	//
	public abstract class SoilNailBaseBolt : Bolt, IPulloutStripping, IShearBolt, ICompressionBolt, IPlateCapacity, ITensileCapacity, IBondStrength, IMaterialDependent, IDesignFactors, IUseBoltOrientationEfficiency
	{
		// This is a function provided to replace the vanilla restoreDefaults method because we need all the bolts being
		// made at this level to each set their own defaults
		public abstract void restoreDefaultsNew(Units units);

		/// <summary>
		/// The setter is private, so the instance lives as long as the bolt; copyFrom,
		/// restoreDefaults and fromXML change its values in place rather than replacing it.
		/// </summary>
		public BoltOrientationEfficiency boltOrientationEfficiency { get; private set; } = new BoltOrientationEfficiency();
		public SoilNailBaseBolt() : base()
		{
		}


		/// <summary>
		/// The property initializer runs before this body, so copyFrom can copy into an existing
		/// efficiency object.
		/// </summary>
		public SoilNailBaseBolt(Bolt other)
		{
			copyFrom(other);
		}

		public override void copyFrom(Bolt temp)
		{
			// Only another SoilNailBaseBolt is copied from; for a null source or another bolt
			// family, every value stays as it was.
			if (temp != null && temp as SoilNailBaseBolt != null)
			{
				SoilNailBaseBolt bolt = temp as SoilNailBaseBolt;
				this.TensileCapacity = bolt.TensileCapacity;
				this.ShearCapacity = bolt.ShearCapacity;
				this.UseShearCapacity = bolt.UseShearCapacity;
				this.CompressionCapacity = bolt.CompressionCapacity;
				this.UseCompressionCapacity = bolt.UseCompressionCapacity;
				this.PlateCapacity = bolt.PlateCapacity;
				this.BondStrength = bolt.BondStrength;
				this.MaterialDependent = bolt.MaterialDependent;
				this.CommonType = bolt.CommonType;
				this.ShortCommonType = bolt.ShortCommonType;
				this.CommonTypeTooltip = bolt.CommonTypeTooltip;
				// Copied into this bolt's own efficiency object, so the two bolts don't share one
				// instance after the copy.
				this.boltOrientationEfficiency.copyFrom(bolt.boltOrientationEfficiency);
			}
			
		}


		public override void restoreDefaults(Units units)
		{
			// restoreDefaultsNew runs first and the shared resets follow, so any subclass default
			// for the common-type strings or the efficiency would be overwritten here.
			restoreDefaultsNew(units);
			CommonType = string.Empty;
			ShortCommonType = string.Empty;
			CommonTypeTooltip = string.Empty;

			boltOrientationEfficiency.restoreDefaults();
		}


		public override void ConvertToUnit(Units oldUnit, Units newUnit)
		{
			base.ConvertToUnit(oldUnit, newUnit);
			// All four capacities convert as forces and bond strength as its own unit type; the
			// flags and MaterialDependent carry no units and are left alone.
			TensileCapacity = Units.SpecialConversions(TensileCapacity, oldUnit, newUnit, Unit.UnitType.TYPE_FORCE, 3);
			ShearCapacity = Units.SpecialConversions(ShearCapacity, oldUnit, newUnit, Unit.UnitType.TYPE_FORCE, 3);
			PlateCapacity = Units.SpecialConversions(PlateCapacity, oldUnit, newUnit, Unit.UnitType.TYPE_FORCE, 3);
			CompressionCapacity = Units.SpecialConversions(CompressionCapacity, oldUnit, newUnit, Unit.UnitType.TYPE_FORCE, 3);
			BondStrength = Units.SpecialConversions(BondStrength, oldUnit, newUnit, Unit.UnitType.TYPE_BOND_STRENGTH, 3);
		}

		public override void fromXML(XObjectElement xBoltType, XDocumentWithMetadata xDoc)
		{
			// Each key is read with the current value as its fallback, using the same names toXML
			// writes.
			TensileCapacity = xBoltType.Item("TensileCapacity", TensileCapacity);
			ShearCapacity = xBoltType.Item("ShearCapacity", ShearCapacity);
			UseShearCapacity = xBoltType.Item("UseShearCapacity", UseShearCapacity);
			CompressionCapacity = xBoltType.Item("CompressionCapacity", CompressionCapacity);
			UseCompressionCapacity = xBoltType.Item("UseCompressionCapacity", UseCompressionCapacity);
			PlateCapacity = xBoltType.Item("PlateCapacity", PlateCapacity);
			BondStrength = xBoltType.Item("BondStrength", BondStrength);
			MaterialDependent = xBoltType.Item("MaterialDependent", MaterialDependent);

			// The efficiency lives in a nested child element; when that element is absent, the
			// efficiency object keeps its current values.
			System.Xml.Linq.XElement xEfficiency = xBoltType.Element("boltOrientationEfficiency");
			if (xEfficiency != null)
			{
				XObjectElement x = new XObjectElement(xEfficiency);
				this.boltOrientationEfficiency.fromXML(x, xDoc);
			}
			// toXML writes the marker string when a value is null; reading the marker back gives
			// an empty string, so a null common type returns as empty rather than null.
			CommonType = xBoltType.Item("CommonType", _commonType) == "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}" ? string.Empty : xBoltType.Item("CommonType", _commonType);
			ShortCommonType = xBoltType.Item("ShortCommonType", _shortCommonType) == "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}" ? string.Empty : xBoltType.Item("ShortCommonType", _shortCommonType);
			CommonTypeTooltip = xBoltType.Item("CommonTypeTooltip", _commonTypeTooltip) == "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}" ? string.Empty : xBoltType.Item("CommonTypeTooltip", _commonTypeTooltip);
		}

		public override XObjectElement toXML(XObjectElement xBoltType, XDocumentWithMetadata xDoc)
		{
			xBoltType.Item("TensileCapacity", TensileCapacity);
			xBoltType.Item("ShearCapacity", ShearCapacity);
			xBoltType.Item("UseShearCapacity", UseShearCapacity);
			xBoltType.Item("CompressionCapacity", CompressionCapacity);
			xBoltType.Item("UseCompressionCapacity", UseCompressionCapacity);
			xBoltType.Item("PlateCapacity", PlateCapacity);
			xBoltType.Item("BondStrength", BondStrength);
			xBoltType.Item("MaterialDependent", MaterialDependent);
			// Written as a child element named boltOrientationEfficiency, the same name fromXML
			// looks up with Element.
			XObjectElement xEfficiency = new XObjectElement("boltOrientationEfficiency", typeof(BoltOrientationEfficiency));
			this.boltOrientationEfficiency.toXML(xEfficiency, xDoc);
			xBoltType.Add(xEfficiency);
			// A null property writes the marker string; otherwise the backing field is written.
			xBoltType.Item("CommonType", CommonType == null ? "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}" : _commonType);
			xBoltType.Item("ShortCommonType", ShortCommonType == null ? "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}" : _shortCommonType);
			xBoltType.Item("CommonTypeTooltip", CommonTypeTooltip == null ? "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}" : _commonTypeTooltip);
			return xBoltType;
		}


		#region IPulloutStripping Implementation


		public virtual RFCPropertyTree GetPulloutStrippingTree()
		{
			RFCPropertyTree tree = new RFCPropertyTree(this);
			// Two root groups: "Plate Capacity" holding PlateCapacity, and "Bond Strength" holding
			// BondStrength and MaterialDependent; the method is virtual, so a subclass can reshape
			// this section.
			int memberFailureNode = tree.AddNodeToRoot("Plate Capacity", eRFCPropertyTreeFilters.FILTER_STANDARD);
			tree.AddNodeAsChild(memberFailureNode, "PlateCapacity", eRFCPropertyTreeFilters.FILTER_STANDARD);
			int bondStrengthNode = tree.AddNodeToRoot("Bond Strength", eRFCPropertyTreeFilters.FILTER_STANDARD);
			tree.AddNodeAsChild(bondStrengthNode, "BondStrength", eRFCPropertyTreeFilters.FILTER_STANDARD);
			tree.AddNodeAsChild(bondStrengthNode, "MaterialDependent", eRFCPropertyTreeFilters.FILTER_STANDARD);
			return tree;
		}
		#endregion

		#region ISupport Implementation


		public override RFCPropertyTree buildGeneralTree(IStagedProject proj, bool active)
		{
			RFCPropertyTree tree = base.buildGeneralTree(proj, active);
			int tensileNode = tree.AddNodeToRoot("Tensile", eRFCPropertyTreeFilters.FILTER_STANDARD);
			tree.AddNodeAsChild(tensileNode, "TensileCapacity", eRFCPropertyTreeFilters.FILTER_STANDARD);
			// The group is read-only filtered only when both flags are off. For example,
			// UseShearCapacity true and UseCompressionCapacity false gives a standard group with
			// UseShearCapacity, ShearCapacity and UseCompressionCapacity, but no
			// CompressionCapacity.
			int shearNode = tree.AddNodeToRoot("Shear and Compression", UseShearCapacity == false && UseCompressionCapacity == false ? eRFCPropertyTreeFilters.FILTER_READ_ONLY : eRFCPropertyTreeFilters.FILTER_STANDARD);
			// The flag nodes use the negation of FILTER_ACTIVE, unlike the capacity nodes.
			tree.AddNodeAsChild(shearNode, "UseShearCapacity", new RFCPropertyNotFilter(eRFCPropertyTreeFilters.FILTER_ACTIVE));
			if (UseShearCapacity)
				tree.AddNodeAsChild(shearNode, "ShearCapacity", eRFCPropertyTreeFilters.FILTER_STANDARD);
			tree.AddNodeAsChild(shearNode, "UseCompressionCapacity", new RFCPropertyNotFilter(eRFCPropertyTreeFilters.FILTER_ACTIVE));
			if (UseCompressionCapacity)
				tree.AddNodeAsChild(shearNode, "CompressionCapacity", eRFCPropertyTreeFilters.FILTER_STANDARD);

			return tree;
		}

		public RFCPropertyTree GetDesignFactorTree()
		{
			// Adds no nodes; BlockJointBoltData.buildDesignFactorTree appends it after its own
			// applied-standard nodes.
			return new RFCPropertyTree(this);
		}

		public override RFCPropertyTree buildTree(IStagedProject proj)
		{
			// Sections in order: bolt type, general capacities, orientation efficiency, then
			// pullout and stripping.
			RFCPropertyTree tree = new RFCPropertyTree(this);
			tree.AddNodeToRoot("BoltType", eRFCPropertyTreeFilters.FILTER_ACTIVE);
			tree.AddSubTreeToRoot(buildGeneralTree(proj, false));
			tree.AddSubTreeToRoot(boltOrientationEfficiency.buildTree(proj));
			tree.AddSubTreeToRoot(GetPulloutStrippingTree());

			return tree;
		}
		#endregion

		/// <summary>
		/// The shear, tensile and plate setters raise PropertyChanged only on an actual change and
		/// pass the name alone; the bond strength, compression and material setters below also pass
		/// the old and new values.
		/// </summary>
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

		/// <summary>
		/// Together with UseCompressionCapacity, this flag decides whether the Shear and
		/// Compression group in buildGeneralTree is read-only filtered and which capacity nodes it
		/// lists.
		/// </summary>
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

		double _tensileCapacity = 0.0;
		[DisplayProperty("Tensile Capacity", "[0,inf)", Unit.UnitType.TYPE_FORCE, "TensileCapacity")]
		[SearchableProperty(isSearchable: true, isDisplayedByDefault: true)]
		public double TensileCapacity
		{
			get { return _tensileCapacity; }
			set
			{
				if (_tensileCapacity != value)
				{
					_tensileCapacity = value;
					RaisePropertyChanged("TensileCapacity");
				}
			}
		}

		double _plateCapacity = 0.0;

		[DisplayProperty("Plate Capacity", "[0,inf)", Unit.UnitType.TYPE_FORCE, "PlateCapacity")]
		[SearchableProperty(isSearchable: true, isDisplayedByDefault: true)]
		public double PlateCapacity
		{
			get { return _plateCapacity; }
			set
			{
				if (_plateCapacity != value)
				{
					_plateCapacity = value;
					RaisePropertyChanged("PlateCapacity");
				}
			}
		}

		double _bondStrength = 0.0;

		/// <summary>
		/// Nail and loan bond strength on the soil medium
		/// This value is multiplied by the circumference of the bolt and its bond length and is used as a pullout
		/// capacity for the bolt.
		/// </summary>
		[DisplayProperty("Bond Strength", "[0,inf)", Unit.UnitType.TYPE_BOND_STRENGTH, "BondStrength")]
		public double BondStrength
		{
			get { return _bondStrength; }
			set
			{
				if (_bondStrength != value)
				{
					// The old value is captured before the overwrite so that both values can go
					// with the change notification.
					double oldv = _bondStrength;
					_bondStrength = value;
					RaisePropertyChanged("BondStrength", oldv, value);
				}
			}
		}

		Double _compressionCapacity = 0.0;
		[DisplayProperty("Compression Capacity", "[0,inf)", Unit.UnitType.TYPE_FORCE, "CompressionCapacity")]
		[SearchableProperty(isSearchable: true, isDisplayedByDefault: true)]
		public double CompressionCapacity
		{
			get { return _compressionCapacity; }
			set
			{
				if (_compressionCapacity != value)
				{
					double oldvalue = _compressionCapacity;
					_compressionCapacity = value;
					RaisePropertyChanged("CompressionCapacity", oldvalue, value);
				}
			}
		}

		Boolean _useCompressionCapacity = false;
		[ResettingProperty]
		[DisplayProperty("Use Compression Capacity", "UseCompressionCapacity")]
		public bool UseCompressionCapacity
		{
			get { return _useCompressionCapacity; }
			set
			{
				if (_useCompressionCapacity != value)
				{
					Boolean oldvalue = _useCompressionCapacity;
					_useCompressionCapacity = value;
					RaisePropertyChanged("UseCompressionCapacity", oldvalue, value);
				}
			}
		}

		bool _materialDependent = false;

		/// <summary>
		/// Marked as a resetting and sub-dialog property, and shown under the Bond Strength group
		/// of the pullout tree.
		/// </summary>
		[DisplayProperty("Material Dependent", "MaterialDependent")]
		[ResettingProperty]
		[SubDialogProperty]
		public bool MaterialDependent
		{
			get { return _materialDependent; }
			set
			{
				if (_materialDependent != value)
				{
					bool oldv = _materialDependent;
					_materialDependent = value;
					RaisePropertyChanged("MaterialDependent", oldv, value);
				}
			}
		}
	}
}
