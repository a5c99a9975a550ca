/*
 * Holds the four coefficients of a power-curve joint strength criterion and carries them through
 * cloning, default reset, comparison, XML save and load, property-tree display and unit
 * conversion. Every override calls the base class first and then handles PC_a to PC_d. All four
 * coefficients are declared dimensionless, so unit conversion adds nothing beyond the base class.
 * Setters raise change notifications carrying the old and new values. fromXML assigns the backing
 * fields directly, so no notifications fire while loading.
 */
using System.ComponentModel;
using RFC;

namespace JointBlock_Model
{
    public class PowerCurveStrength : strength, IPowerCurveStrength
    {
        #region Constructor
        public PowerCurveStrength() : base() { }
        #endregion

        #region Methods
        public override strength internal_clone()
        {
            // Copies the four coefficients through their setters. No base-class state is copied by
            // this initializer.
            return new PowerCurveStrength() { PC_a = this.PC_a, PC_b = this.PC_b, PC_c = this.PC_c, PC_d = this.PC_d };
        }

        public override void restoreDefaults(Units units)
        {
            // With these defaults (a 0.7, b 1, c 3, d 0), the curve term is linear: for σn = 10 it
            // gives 3 + 0.7·10 = 10 before the tan(W) term.
            base.restoreDefaults(units);
            PC_a = 0.7;
            PC_b = 1.0;
            PC_c = 3.0;
            PC_d = 0.0;
        }

        public override bool StrengthEquals(strength otherStrength)
        {
            // A null argument or another strength subclass makes the cast yield null, and the
            // method returns false. The coefficients must match exactly as doubles.
            PowerCurveStrength pcs = otherStrength as PowerCurveStrength;
            if (pcs != null)
                return (this.PC_a == pcs.PC_a && this.PC_b == pcs.PC_b && this.PC_c == pcs.PC_c && this.PC_d == pcs.PC_d);
            else
                return false;
        }

        public override XObjectElement toXML(XObjectElement xStrength, XDocumentWithMetadata xDoc)
        {
            base.toXML(xStrength, xDoc);
            // Writes the type label before the coefficients. The item names here and in fromXML
            // must stay identical so a saved file loads back.
            xStrength.Item("strength_type", EnumViewConverter.GetEnumFileLabel(JointStrengthType.POWER_CURVE));
            xStrength.Item("PC_a", _pc_a);
            xStrength.Item("PC_b", _pc_b);
            xStrength.Item("PC_c", _pc_c);
            xStrength.Item("PC_d", _pc_d);
            return xStrength;
        }

        public override void fromXML(XObjectElement xStrength, XDocumentWithMetadata xDoc)
        {
            base.fromXML(xStrength, xDoc);
            // Writes the fields directly rather than through the properties, so loading does not
            // raise change notifications.
            _pc_a = xStrength.Item("PC_a", _pc_a);
            _pc_b = xStrength.Item("PC_b", _pc_b);
            _pc_c = xStrength.Item("PC_c", _pc_c);
            _pc_d = xStrength.Item("PC_d", _pc_d);
        }

        public override RFCPropertyTree buildTree(IStagedProject proj)
        {
            RFCPropertyTree tree = new RFCPropertyTree(this);
            
            // Groups the four coefficients under a single "Strength" node, each child named after
            // its property.
            int strengthID = tree.AddNodeToRoot("Strength", eRFCPropertyTreeFilters.FILTER_STANDARD);
            
            tree.AddNodeAsChild(strengthID, "PC_a", eRFCPropertyTreeFilters.FILTER_STANDARD);
            tree.AddNodeAsChild(strengthID, "PC_b", eRFCPropertyTreeFilters.FILTER_STANDARD);
            tree.AddNodeAsChild(strengthID, "PC_c", eRFCPropertyTreeFilters.FILTER_STANDARD);
            tree.AddNodeAsChild(strengthID, "PC_d", eRFCPropertyTreeFilters.FILTER_STANDARD);
            return tree;
        }
        public override void ConvertToUnit(Units oldUnit, Units newUnit)
        {
            // Only the base conversion runs. The coefficients are treated as dimensionless, so
            // none of them is rescaled here.
            base.ConvertToUnit(oldUnit, newUnit);
        }
        #endregion

        #region Private Variables
        double _pc_a;
        double _pc_b;
        double _pc_c;
        double _pc_d;
        #endregion

        #region Properties
        /// <summary>
        /// The display attribute allows any real value for a. The setter itself does no range
        /// check.
        /// </summary>
        [DisplayName("a")]
        [SearchableProperty(true, true)]
        [StatisticalProperty]
        [DisplayProperty("a", "(-inf,inf)", Unit.UnitType.DIMENSIONLESS, "PC_a")]
        public double PC_a
        {
            get
            {
                return _pc_a;
            }
            set
            {
                // Notifies only when the value differs. Because NaN != NaN, reassigning NaN still
                // raises a notification.
                if (_pc_a != value)
                {
                    double temp = _pc_a;
                    _pc_a = value;
                    RaisePropertyChanged("PC_a", temp, value);
                }
            }
        }

        [DisplayName("b")]
        [SearchableProperty(true, true)]
        [StatisticalProperty]
        [DisplayProperty("b", "(-inf,inf)", Unit.UnitType.DIMENSIONLESS, "PC_b")]
        public double PC_b
        {
            get
            {
                return _pc_b;
            }
            set
            {
                // The same change guard as PC_a, so assigning the current value raises no
                // notification.
                if (_pc_b != value)
                {
                    double temp = _pc_b;
                    _pc_b = value;
                    RaisePropertyChanged("PC_b", temp, value);
                }
            }
        }

        [DisplayName("c")]
        [SearchableProperty(true, true)]
        [StatisticalProperty]
        [DisplayProperty("c", "(-inf,inf)", Unit.UnitType.DIMENSIONLESS, "PC_c")]
        public double PC_c
        {
            get
            {
                return _pc_c;
            }
            set
            {
                if (_pc_c != value)
                {
                    double temp = _pc_c;
                    _pc_c = value;
                    RaisePropertyChanged("PC_c", temp, value);
                }
            }
        }

        [DisplayName("d")]
        [SearchableProperty(true, true)]
        [StatisticalProperty]
        [DisplayProperty("d", "(-inf,inf)", Unit.UnitType.DIMENSIONLESS, "PC_d")]
        public double PC_d
        {
            get
            {
                return _pc_d;
            }
            set
            {
                if (_pc_d != value)
                {
                    double temp = _pc_d;
                    _pc_d = value;
                    RaisePropertyChanged("PC_d", temp, value);
                }
            }
        }

        public override string Formula
        {
            get
            {
                // Sums c, a times (σn + d) raised to b, and σn·tan(W). For example, a 0.7, b 1, c
                // 3, d 0 and σn 10 give 10 plus the W term.
                return @"\tau = c + a\left(\sigma_{n} + d\right)^{b} + \sigma_{n}\tan\left(W\right)";
            }
        }
        #endregion
    }
}
