/*
 * Holds the three inputs of a Hoek-Brown style strength law: intact compressive strength, m and s.
 * These values are copied on clone, compared for equality, written to and read from XML, rescaled
 * when pressure units change, and shown in a property tree. The public setters raise change
 * notifications carrying the old and new values. Defaults, cloning and XML loading write the
 * fields directly, so they raise no notifications.
 */
using System.ComponentModel;
using System.Linq;
using RFC;

namespace JointBlock_Model
{
    public class HoekBrownStrength :strength, IHoekBrownStrength
    {
        /// <summary>
        /// Kept in the current pressure unit. restoreDefaults and ConvertToUnit are what keep it
        /// consistent with the active units.
        /// </summary>
        private double _intactCompressiveStrength;
        private double _mbParameter;
        private double _sParameter;
        /// <summary>
        /// LaTeX text of the criterion for display. No strength is computed from it here.
        /// </summary>
        public override string Formula => @"\sigma_{1} = \sigma_{3} + \sigma_{ci}\sqrt{m_{i}*(\sigma_{3}/\sigma_{ci}) + s}";

        public HoekBrownStrength() : base()
        {
        }
        public override strength internal_clone()
        {
            // The object initializer sets the private fields directly, so the copy gets the same
            // values without firing any property-changed events.
            HoekBrownStrength hbs = new HoekBrownStrength()
            {
                _intactCompressiveStrength = IntactCompressiveStrength, 
                _mbParameter = MbParameter, 
                _sParameter = SParameter
            };
            return hbs;
        }
        public override void restoreDefaults(Units units)
        {
            // The default is passed through the units object, so the stored number matches the
            // project's current pressure unit rather than a fixed unit.
            _intactCompressiveStrength = units.convert_pressure(100);//Default = 100Mpa
            _mbParameter = 1; //Default = 1
            _sParameter = 0.001; //Default = 0.001

        }
        public override bool StrengthEquals(strength otherStrength)
        {
            // A null or any other strength type fails the pattern and yields false. The values are
            // compared by exact double equality, so numbers that differ only by rounding count as
            // different.
            if (otherStrength is HoekBrownStrength s)
            {
                return (this._intactCompressiveStrength == s._intactCompressiveStrength &&
                   this._mbParameter == s._mbParameter && this._sParameter == s._sParameter);
            }
            return false;
        }
        public override XObjectElement toXML(XObjectElement xStrength, XDocumentWithMetadata xDoc)
        {
            // The base class writes its shared data first. The three key names here must match
            // those read back in fromXML.
            base.toXML(xStrength, xDoc);
            xStrength.Item("IntactCompressiveStrength", _intactCompressiveStrength);
            xStrength.Item("MbParameter", _mbParameter);
            xStrength.Item("SParameter", _sParameter);

            return xStrength;
        }
        public override void fromXML(XObjectElement xStrength, XDocumentWithMetadata xDoc)
        {
            base.fromXML(xStrength, xDoc);
            // Reads by the same keys that toXML writes, passing the current field value as the
            // second argument.
            _intactCompressiveStrength = xStrength.Item("IntactCompressiveStrength", _intactCompressiveStrength);
            _mbParameter = xStrength.Item("MbParameter", _mbParameter);
            _sParameter = xStrength.Item("SParameter", _sParameter);
        }
        public override void ConvertToUnit(Units oldUnit, Units newUnit)
        {
            // Only the pressure value is rescaled because m and s are dimensionless. It goes
            // through the property setter, so a change raises a notification.
            IntactCompressiveStrength = Units.SpecialConversions(_intactCompressiveStrength,
                oldUnit, newUnit, Unit.UnitType.PRESSURE, 3);
        }
        [DisplayName("Intact Compressive Strength")]
        [SearchableProperty(true, true)]
        [DisplayProperty("Compressive Strength", "(0,inf)", Unit.UnitType.PRESSURE, "IntactCompressiveStrength")]
        public double IntactCompressiveStrength
        {
            get { return _intactCompressiveStrength; }
            set
            {
                // If the same value is assigned again, nothing happens and no event fires. Setting
                // 100 to 50 raises the event with oldValue 100 and value 50.
                if (_intactCompressiveStrength != value)
                {
                    double oldValue = _intactCompressiveStrength;
                    _intactCompressiveStrength = value;
                    RaisePropertyChanged("IntactCompressiveStrength", oldValue, value);
                }
            }
        }

        [DisplayName("m")]
        [SearchableProperty(true, true)]
        [DisplayProperty("m Parameter", "[0,inf)", Unit.UnitType.DIMENSIONLESS, "MbParameter")]
        public double MbParameter
        {
            get { return _mbParameter; }
            set
            {
                if (_mbParameter != value)
                {
                    double oldValue = _mbParameter;
                    _mbParameter = value;
                    RaisePropertyChanged("MbParameter", oldValue, value);
                }
            }
        }

        [DisplayName("s")]
        [SearchableProperty(true, true)]
        [DisplayProperty("s Parameter", "[0,inf)", Unit.UnitType.DIMENSIONLESS, "SParameter")]
        public double SParameter
        {
            get { return _sParameter; }
            set
            {
                if (_sParameter != value)
                {
                    double oldValue = _sParameter;
                    _sParameter = value;
                    RaisePropertyChanged("SParameter", oldValue, value);
                }
            }
        }

        public override RFCPropertyTree buildTree(IStagedProject proj)
        {
            RFCPropertyTree tree = new RFCPropertyTree(this);
            // Builds one Strength branch with three children. The child names must match the
            // property names exactly.
            int iBranch = tree.AddNodeToRoot("Strength", eRFCPropertyTreeFilters.FILTER_STANDARD);
            tree.AddNodeAsChild(iBranch, "IntactCompressiveStrength", eRFCPropertyTreeFilters.FILTER_STANDARD);
            tree.AddNodeAsChild(iBranch, "MbParameter", eRFCPropertyTreeFilters.FILTER_STANDARD);
            tree.AddNodeAsChild(iBranch, "SParameter", eRFCPropertyTreeFilters.FILTER_STANDARD);
            return tree;
        }
    }
}
