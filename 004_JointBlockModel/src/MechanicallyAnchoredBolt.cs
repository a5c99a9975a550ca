/*
 * Defines a bolt with tensile, plate, anchor and optional shear capacities. It derives from Bolt
 * directly rather than SoilNailBaseBolt. It owns a BoltOrientationEfficiency object that goes
 * along with copying, default reset, XML and the property tree as a nested child. Its four
 * capacities are stored as forces and converted together when units change. The common-type
 * strings use the same null marker in XML as the other bolt types.
 */
using static DesignStandards.DesignStandard;
using RFC;
using System.Xml.Linq;

namespace JointBlock_Model
{
    public class MechanicallyAnchoredBolt : Bolt, IDesignFactors, IUseBoltOrientationEfficiency
    {
        private double _shearCapacity;
        private bool _useShearCapacity;
        private double _tensileCapacity;
        private double _plateCapacity;
        private double _anchorCapacity;

        /// <summary>
        /// Created once with the bolt and never replaced. copyFrom and fromXML fill this same
        /// instance instead of swapping it.
        /// </summary>
        public BoltOrientationEfficiency boltOrientationEfficiency { get; private set; } = new BoltOrientationEfficiency();

        public MechanicallyAnchoredBolt() : base()
        {

        }


        public MechanicallyAnchoredBolt(Bolt other) : base()
        {
            copyFrom(other);
        }

        public override BoltType BoltType
        {
            get
            {
                return BoltType.BLOCK_JOINT_BOLT;
            }
        }

        public override Bolt clone()
        {
            return new MechanicallyAnchoredBolt(this);
        }

       
        /// <summary>
        /// Copies nothing when temp is null or another bolt type. Bolt's own copyFrom is not called
        /// here, so only the fields listed below are transferred.
        /// </summary>
        public override void copyFrom(Bolt temp)
        {
            if ((temp != null) && temp is MechanicallyAnchoredBolt)
            {
                MechanicallyAnchoredBolt newBolt = temp as MechanicallyAnchoredBolt;
                TensileCapacity = newBolt.TensileCapacity;
                ShearCapacity = newBolt.ShearCapacity;                
                PlateCapacity = newBolt.PlateCapacity;
                AnchorCapacity = newBolt.AnchorCapacity;
                UseShearCapacity = newBolt.UseShearCapacity;
                CommonType = newBolt.CommonType;
                ShortCommonType = newBolt.ShortCommonType;
                CommonTypeTooltip = newBolt.CommonTypeTooltip;
                boltOrientationEfficiency.copyFrom(newBolt.boltOrientationEfficiency);
            }
        }


        /// <summary>
        /// The four capacities get converted starting values. Shear is switched off, the
        /// common-type strings are set to empty, and the orientation efficiency is reset in place.
        /// </summary>
        public override void restoreDefaults(Units units)
        {
            TensileCapacity = units.convert_force(0.1, 4);
            ShearCapacity = units.convert_force(0.01, 4);
            AnchorCapacity = units.convert_force(0.1, 4);
            PlateCapacity = units.convert_force(0.1, 4);
            UseShearCapacity = false;

            CommonType = string.Empty;
            ShortCommonType = string.Empty;
            CommonTypeTooltip = string.Empty;

            boltOrientationEfficiency.restoreDefaults();
        }

        public override void ConvertToUnit(Units oldUnit, Units newUnit)
        {
            // The base converts its own values first. Then the four capacities are converted as
            // forces, while the orientation efficiency object is left untouched.
            base.ConvertToUnit(oldUnit, newUnit);

            TensileCapacity = Units.SpecialConversions(TensileCapacity, oldUnit, newUnit, Unit.UnitType.TYPE_FORCE);
            ShearCapacity = Units.SpecialConversions(ShearCapacity, oldUnit, newUnit, Unit.UnitType.TYPE_FORCE);
            PlateCapacity = Units.SpecialConversions(PlateCapacity, oldUnit, newUnit, Unit.UnitType.TYPE_FORCE);
            AnchorCapacity = Units.SpecialConversions(AnchorCapacity, oldUnit, newUnit, Unit.UnitType.TYPE_FORCE);
        }

        /// <summary>
        /// Each Item read falls back to the current value when the key is missing. The base class's
        /// fromXML is not called.
        /// </summary>
        public override void fromXML(XObjectElement xBoltType, XDocumentWithMetadata xDoc)
        {
            TensileCapacity = xBoltType.Item("TensileCapacity", TensileCapacity);
            ShearCapacity = xBoltType.Item("ShearCapacity", ShearCapacity);
            UseShearCapacity = xBoltType.Item("UseShearCapacity", UseShearCapacity);
            AnchorCapacity = xBoltType.Item("AnchorCapacity", AnchorCapacity);
            PlateCapacity = xBoltType.Item("PlateCapacity", PlateCapacity);

            // The nested element is optional. Without it, the orientation efficiency keeps its
            // current settings.
            XElement xRes = xBoltType.Element("boltOrientationEfficiency");
            if (xRes != null)
            {
                XObjectElement xBoltTypeRes = new XObjectElement(xRes);
                boltOrientationEfficiency.fromXML(xBoltTypeRes, xDoc);
            }

            // When the marker string is read, the value becomes an empty string, so a saved null
            // comes back empty.
            CommonType = xBoltType.Item("CommonType", _commonType) == "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}" ? string.Empty : xBoltType.Item("CommonType", _commonType);
            ShortCommonType = xBoltType.Item("ShortCommonType", _shortCommonType) == "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}" ? string.Empty : xBoltType.Item("ShortCommonType", _shortCommonType);
            CommonTypeTooltip = xBoltType.Item("CommonTypeTooltip", _commonTypeTooltip) == "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}" ? string.Empty : xBoltType.Item("CommonTypeTooltip", _commonTypeTooltip);
        }

        public override XObjectElement toXML(XObjectElement xBoltType, XDocumentWithMetadata xDoc)
        {
            xBoltType.Item("TensileCapacity", TensileCapacity);
            xBoltType.Item("ShearCapacity", ShearCapacity);
            xBoltType.Item("UseShearCapacity", UseShearCapacity);
            xBoltType.Item("AnchorCapacity", AnchorCapacity);
            xBoltType.Item("PlateCapacity", PlateCapacity);

            // The child element's name must match the one fromXML looks up, or the efficiency will
            // not load.
            XObjectElement xBoltOrientationEfficiency = new XObjectElement("boltOrientationEfficiency", typeof(BoltOrientationEfficiency));
            boltOrientationEfficiency.toXML(xBoltOrientationEfficiency, xDoc);
            xBoltType.Add(xBoltOrientationEfficiency);

            // A null property is written as the marker string; otherwise the backing field is
            // written.
            xBoltType.Item("CommonType", CommonType == null ? "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}" : _commonType);
            xBoltType.Item("ShortCommonType", ShortCommonType == null ? "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}" : _shortCommonType);
            xBoltType.Item("CommonTypeTooltip", CommonTypeTooltip == null ? "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}" : _commonTypeTooltip);

            return xBoltType;
        }
        /// <summary>
        /// Adds the capacities to the base general tree. ShearCapacity is listed only while
        /// UseShearCapacity is true, so the tree depends on that flag at build time.
        /// </summary>
        public override RFCPropertyTree buildGeneralTree(IStagedProject proj, bool active)
        {
            RFCPropertyTree tree = base.buildGeneralTree(proj, active);

            tree.AddNodeToRoot("TensileCapacity");
            tree.AddNodeToRoot("PlateCapacity");        
            tree.AddNodeToRoot("AnchorCapacity");

            tree.AddNodeToRoot("UseShearCapacity", new RFCPropertyNotFilter(eRFCPropertyTreeFilters.SilentTreeFilter));

            if (UseShearCapacity)
            {
                tree.AddNodeToRoot("ShearCapacity");
            }

            return tree;
        }

        /// <summary>
        /// Returns a tree with no nodes added.
        /// </summary>
        public RFCPropertyTree GetDesignFactorTree()
        {
            RFCPropertyTree ret = new RFCPropertyTree(this);
            return ret;
        }

        /// <summary>
        /// The full tree is the BoltType node under the silent filter, then the general subtree
        /// built with active set to false, then the orientation efficiency's own tree.
        /// </summary>
        public override RFCPropertyTree buildTree(IStagedProject proj)
        {
            RFCPropertyTree ret = new RFCPropertyTree(this);
            ret.AddNodeToRoot("BoltType", eRFCPropertyTreeFilters.SilentTreeFilter);
            ret.AddSubTreeToRoot(buildGeneralTree(proj, false));
            ret.AddSubTreeToRoot(boltOrientationEfficiency.buildTree(proj));
           
            return ret;
        }


        /// <summary>
        /// The displayed range is zero or more, in force units. It is shown in the general tree
        /// only when UseShearCapacity is set.
        /// </summary>
        [DisplayProperty("Shear Capacity", "[0,inf)", Unit.UnitType.TYPE_FORCE, "ShearCapacity")]
        [SearchableProperty(isSearchable: true, isDisplayedByDefault: true)]
        public double ShearCapacity
        {
            get
            {
                return _shearCapacity;
            }
            set
            {
                // The setters notify only on a real change. Unlike AnchorCapacity, the other
                // properties pass just the property name, without old and new values.
                if (_shearCapacity != value)
                {
                    _shearCapacity = value;
                    RaisePropertyChanged("ShearCapacity");
                }
            }
        }

        [ResettingProperty]
        [DisplayProperty("Use Shear Capacity", "UseShearCapacity")]
        public bool UseShearCapacity
        {
            get
            {
                return _useShearCapacity;
            }
            set
            {
                if (_useShearCapacity != value)
                {
                    _useShearCapacity = value;
                    RaisePropertyChanged("UseShearCapacity");
                }
            }
        }


        [DisplayProperty("Tensile Capacity", "[0,inf)", Unit.UnitType.TYPE_FORCE, "TensileCapacity")]
        [SearchableProperty(isSearchable: true, isDisplayedByDefault: true)]
        public double TensileCapacity
        {
            get
            {
                return _tensileCapacity;
            }
            set
            {
                if (_tensileCapacity != value)
                {
                    _tensileCapacity = value;
                    RaisePropertyChanged("TensileCapacity");
                }
            }
        }

        [DisplayProperty("Plate Capacity", "[0,inf)", Unit.UnitType.TYPE_FORCE, "PlateCapacity")]
        [SearchableProperty(isSearchable: true, isDisplayedByDefault: true)]
        public double PlateCapacity
        {
            get
            {
                return _plateCapacity;
            }
            set
            {
                if (_plateCapacity != value)
                {
                    _plateCapacity = value;
                    RaisePropertyChanged("PlateCapacity");
                }
            }
        }

   
        [DisplayProperty("Anchor Capacity", "[0,inf)", Unit.UnitType.TYPE_FORCE, "AnchorCapacity")]
        [SearchableProperty(isSearchable: true, isDisplayedByDefault: true)]
        public double AnchorCapacity
        {
            get
            {
                return _anchorCapacity;
            }
            set
            {
                if (_anchorCapacity != value)
                {
                    var oldval = _anchorCapacity;
                    _anchorCapacity = value;
                    // This is the only capacity setter that passes the old and new values with its
                    // notification.
                    RaisePropertyChanged("AnchorCapacity",oldval,value);
                }
            }
        }
    }
}
