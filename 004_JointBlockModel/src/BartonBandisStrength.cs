/*
 * Holds the three Barton-Bandis joint strength parameters (JRC, JCS and residual friction angle)
 * and carries them through cloning, default reset, comparison, XML save and load, property-tree
 * display and unit conversion. Each override calls the base-class version first and then handles
 * the three fields. Property setters raise change notifications with the old and new values, while
 * fromXML writes the backing fields directly. Only JCS carries a pressure unit, so it is the only
 * value rescaled when units change.
 */
using System.ComponentModel;
using RFC;

namespace JointBlock_Model
{
    public class BartonBandisStrength : strength, IBartonBandisStrength
    {
        #region Constructor
        public BartonBandisStrength() : base() { }
        #endregion

        #region Methods
        public override strength internal_clone()
        {
            // Copies through the property setters. The clone only gets the three Barton-Bandis
            // values, not any base-class state.
            return new BartonBandisStrength() { Jrc = this.Jrc, Jcs = this.Jcs, Phir = this.Phir };
        }

        public override void restoreDefaults(Units units)
        {
            base.restoreDefaults(units);
            Jrc = 10.0;
            // JCS default is given in pressure units and converted to the project's units, unlike
            // the unitless JRC and the angle Phir.
            Jcs = units.convert_pressure(100.0, 4);
            Phir = 30.0;
        }

        public override bool StrengthEquals(strength otherStrength)
        {
            // The as cast yields null for null input or for another strength type, so those cases
            // compare unequal. The doubles are compared exactly, with no tolerance.
            BartonBandisStrength bbs = otherStrength as BartonBandisStrength;
            if (bbs != null)
                return (this.Jrc == bbs.Jrc && this.Jcs == bbs.Jcs && this.Phir == bbs.Phir);
            else
                return false;
        }

        public override XObjectElement toXML(XObjectElement xStrength, XDocumentWithMetadata xDoc)
        {
            base.toXML(xStrength, xDoc);
            // The type label is written alongside the fields. The item names written here must
            // match the names fromXML reads.
            xStrength.Item("strength_type", EnumViewConverter.GetEnumFileLabel(JointStrengthType.BARTON_BANDIS));
            xStrength.Item("Jrc", _jrc);
            xStrength.Item("Jcs", _jcs);
            xStrength.Item("Phir", _phir);
            return xStrength;
        }

        public override void fromXML(XObjectElement xStrength, XDocumentWithMetadata xDoc)
        {
            base.fromXML(xStrength, xDoc);
            // Assigns fields directly, so loading raises no change notifications. The current
            // value is passed as the second argument.
            _jrc = xStrength.Item("Jrc", _jrc);
            _jcs = xStrength.Item("Jcs", _jcs);
            _phir = xStrength.Item("Phir", _phir);
        }

        public override RFCPropertyTree buildTree(IStagedProject proj)
        {
            RFCPropertyTree tree = new RFCPropertyTree(this);
            
            // One "Strength" node whose children are named after the three properties.
            int strengthID = tree.AddNodeToRoot("Strength", eRFCPropertyTreeFilters.FILTER_STANDARD);
            
            tree.AddNodeAsChild(strengthID, "Jrc", eRFCPropertyTreeFilters.FILTER_STANDARD);
            tree.AddNodeAsChild(strengthID, "Jcs", eRFCPropertyTreeFilters.FILTER_STANDARD);
            tree.AddNodeAsChild(strengthID, "Phir", eRFCPropertyTreeFilters.FILTER_STANDARD);
            return tree;
        }

        public override void ConvertToUnit(Units oldUnit, Units newUnit)
        {
            base.ConvertToUnit(oldUnit, newUnit);
            // Goes through the Jcs setter, so a change notification is raised. Jrc has no unit,
            // and Phir is left unchanged here.
            Jcs = Units.SpecialConversions(_jcs, oldUnit, newUnit, Unit.UnitType.PRESSURE, 3);
        }
        #endregion

        #region Private Variables
        double _jrc;
        double _jcs;
        double _phir;
        #endregion

        #region Properties
        [DisplayName("JRC")]
        [SearchableProperty(true, true)]
        [StatisticalProperty]
        [DisplayProperty("JRC", "[0,inf)", Unit.UnitType.DIMENSIONLESS, "Jrc")]
        public double Jrc
        {
            get
            {
                return _jrc;
            }
            set
            {
                // Assigning an equal value raises nothing. NaN is never equal to itself, so
                // assigning NaN over NaN still raises.
                if (_jrc != value)
                {
                    double temp = _jrc;
                    _jrc = value;
                    RaisePropertyChanged("Jrc", temp, value);
                }
            }
        }

        [DisplayName("JCS")]
        [SearchableProperty(true, true)]
        [StatisticalProperty]
        [DisplayProperty("JCS", "(0,inf)", Unit.UnitType.PRESSURE, "Jcs")]
        public double Jcs
        {
            get
            {
                return _jcs;
            }
            set
            {
                if (_jcs != value)
                {
                    double temp = _jcs;
                    _jcs = value;
                    RaisePropertyChanged("Jcs", temp, value);
                }
            }
        }

        [SearchableProperty(true, true)]
        [StatisticalProperty]
        [DisplayProperty("Phir", "[0,90)", Unit.UnitType.ANGLE, "Phir")]
        public double Phir
        {
            get
            {
                return _phir;
            }
            set
            {
                if (_phir != value)
                {
                    double temp = _phir;
                    _phir = value;
                    RaisePropertyChanged("Phir", temp, value);
                }
            }
        }
        public override string Formula
        {
            get
            {
                // With JRC 10, JCS 100, Phir 30 and σ'n 1, log10(100) = 2, so the angle is 10·2 +
                // 30 = 50° and τ ≈ 1.19.
                return @"\tau = \sigma'_{n}\tan\left[JRC\log_{10}\left(JCS/\sigma'_{n}\right) + \phi_{r}\right]";
            }
        }
        #endregion
    }
}
