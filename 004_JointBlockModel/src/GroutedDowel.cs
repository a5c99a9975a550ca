/*
 * Defines the grouted dowel as a SoilNailBaseBolt variant with an added bond-length choice. The
 * bond either covers a percentage of the bolt's length or a fixed length, and UsePercentOfLength
 * picks which. The three extra fields follow the base class through copying, unit conversion and
 * XML. The pull-out property tree shows only whichever of the two values is active. The
 * common-type strings are saved with a fixed marker string standing in for null.
 */
using static DesignStandards.DesignStandard;
using RFC;

namespace JointBlock_Model
{
    public class GroutedDowel : SoilNailBaseBolt
    {
        /// <summary>
        /// Chooses between the two fields below. When true, PercentOfLength applies; when false,
        /// BondLength does.
        /// </summary>
        private bool _usePercentOfLength;
        private double _percentOfLength;
        private double _bondLength;

        public GroutedDowel() : base() { }

        public GroutedDowel(Bolt other) : base()
        {
            copyFrom(other);
        }

        public override BoltType BoltType
        {
            get
            {
                return BoltType.GROUTED_DOWEL;
            }
        }

        public override Bolt clone()
        {
            return new GroutedDowel(this);
        }

        /// <summary>
        /// The base copies its shared fields first. The three extra fields are copied only from
        /// another GroutedDowel; any other bolt leaves them at their current values.
        /// </summary>
        public override void copyFrom(Bolt other)
        {
            base.copyFrom(other);
            if (other is GroutedDowel bolt)
            {
                this.UsePercentOfLength = bolt.UsePercentOfLength;
                this.PercentOfLength = bolt.PercentOfLength;
                this.BondLength = bolt.BondLength;
            }
        }

        /// <summary>
        /// A new dowel starts in percent mode at 100 percent, with BondLength at 0.
        /// </summary>
        public override void restoreDefaultsNew(Units units)
        {
            this.TensileCapacity = units.convert_force(0.24, 4);
            this.ShearCapacity = units.convert_force(0.02, 4);
            this.CompressionCapacity = units.convert_force(0.00, 4);
            this.PlateCapacity = units.convert_force(0.1, 4);
            this.BondStrength = units.convert_bond_strength(0.34, 4);
            this.MaterialDependent = false;
            this.UseShearCapacity = false;
            this.UseCompressionCapacity = false;
            this.UsePercentOfLength = true;
            this.BondLength = 0;
            this.PercentOfLength = 100;
        }

        public override void ConvertToUnit(Units oldUnit, Units newUnit)
        {
            base.ConvertToUnit(oldUnit, newUnit);
            // Only BondLength is converted, as a length. PercentOfLength is a percentage and stays
            // as it is.
            BondLength = Units.SpecialConversions(BondLength, oldUnit, newUnit, Unit.UnitType.LENGTH);
        }

        public override void fromXML(XObjectElement xBoltType, XDocumentWithMetadata xDoc)
        {
            // The base reads its shared fields first. Each Item read below falls back to the
            // current value when the key is missing.
            base.fromXML(xBoltType, xDoc);

            UsePercentOfLength = xBoltType.Item("UsePercentOfLength", UsePercentOfLength);
            BondLength = xBoltType.Item("BondLength", BondLength);
            PercentOfLength = xBoltType.Item("PercentOfLength", PercentOfLength); 

            // When the marker string is read, the value becomes an empty string. So a null saved
            // by toXML loads back as empty, not null.
            CommonType = xBoltType.Item("CommonType", _commonType) == "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}" ? string.Empty : xBoltType.Item("CommonType", _commonType);
            ShortCommonType = xBoltType.Item("ShortCommonType", _shortCommonType) == "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}" ? string.Empty : xBoltType.Item("ShortCommonType", _shortCommonType);
            CommonTypeTooltip = xBoltType.Item("CommonTypeTooltip", _commonTypeTooltip) == "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}" ? string.Empty : xBoltType.Item("CommonTypeTooltip", _commonTypeTooltip);
        }

        public override XObjectElement toXML(XObjectElement xBoltType, XDocumentWithMetadata xDoc)
        {
            // Writes the base fields first, in the same order fromXML reads them.
            base.toXML(xBoltType, xDoc);

            xBoltType.Item("UsePercentOfLength", UsePercentOfLength);
            xBoltType.Item("BondLength", BondLength);
            xBoltType.Item("PercentOfLength", PercentOfLength); 

            // A null property is written as the marker string; otherwise the backing field is
            // written.
            xBoltType.Item("CommonType", CommonType == null ? "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}" : _commonType);
            xBoltType.Item("ShortCommonType", ShortCommonType == null ? "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}" : _shortCommonType);
            xBoltType.Item("CommonTypeTooltip", CommonTypeTooltip == null ? "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}" : _commonTypeTooltip);

            return xBoltType;
        }

        public override RFCPropertyTree GetPulloutStrippingTree()
        {
            RFCPropertyTree ret = new RFCPropertyTree(this);

            int plateCapacity = ret.AddNodeToRoot("Plate Capacity");
            ret.AddNodeAsChild(plateCapacity, "PlateCapacity");

            int bondStrength = ret.AddNodeToRoot("Bond Strength");
            ret.AddNodeAsChild(bondStrength, "BondStrength");
            ret.AddNodeAsChild(bondStrength, "MaterialDependent");

            // The tree reflects UsePercentOfLength at the time it is built, so only the active
            // value's node is added. For example, when UsePercentOfLength is true, only
            // PercentOfLength appears.
            ret.AddNodeAsChild(bondStrength, "UsePercentOfLength", new RFCPropertyNotFilter(eRFCPropertyTreeFilters.SilentTreeFilter));

            if (UsePercentOfLength)
            {
                ret.AddNodeAsChild(bondStrength, "PercentOfLength");
            }
            else
            {
                ret.AddNodeAsChild(bondStrength, "BondLength");
            }
            return ret;
        }

        [DisplayProperty("Use Percent of Length", "UsePercentOfLength")]
        [ResettingProperty]
        public bool UsePercentOfLength
        {
            get
            {
                return _usePercentOfLength;
            }
            set
            {
                // The notification is raised only on a real change, and it carries both the old
                // and new values.
                if (_usePercentOfLength != value)
                {
                    var oldval = _usePercentOfLength;
                    _usePercentOfLength = value;
                    RaisePropertyChanged("UsePercentOfLength", oldval, value);
                }
            }
        }


        /// <summary>
        /// The displayed range is 0 to 100 in percent units.
        /// </summary>
        [DisplayProperty("Percent of Length", "[0.0,100]", Unit.UnitType.PERCENT, "PercentOfLength")]
        [SearchableProperty(isSearchable: true, isDisplayedByDefault: true)]
        public double PercentOfLength
        {
            get
            {
                return _percentOfLength;
            }
            set
            {
                if (_percentOfLength != value)
                {
                    var oldval = _percentOfLength;
                    _percentOfLength = value;
                    RaisePropertyChanged("PercentOfLength", oldval, value);
                }
            }
        }

        /// <summary>
        /// An absolute length in length units, converted by ConvertToUnit. It is used when
        /// UsePercentOfLength is false.
        /// </summary>
        [DisplayProperty("Length", "[0,inf)", Unit.UnitType.LENGTH, "BondLength")]
        [SearchableProperty(isSearchable: true, isDisplayedByDefault: true)]
        public double BondLength
        {
            get
            {
                return _bondLength;
            }
            set
            {
                if (_bondLength != value)
                {
                    var oldval = _bondLength;
                    _bondLength = value;
                    RaisePropertyChanged("BondLength", oldval, value);
                }
            }
        }
    }
}
