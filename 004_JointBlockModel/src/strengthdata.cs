/*
 * Defines the shear strength models a joint can use: an abstract base and the Mohr-Coulomb model.
 * The base holds the enum-to-class map, a per-model statistics map and default no-op hooks. Its
 * clone copies subclass fields through internal_clone and then gives the copy its own stats map.
 * Its toXML and fromXML handle only that map, so subclasses call base first and then write or read
 * their own fields. A joint uses StrengthTypeToType to build one instance of each model through
 * the parameterless constructor.
 */
using RFC;
using System;
using System.Collections.Generic;

namespace JointBlock_Model
{
    public abstract class strength : PropertyChangedRaiser, IXMLConvertible, IRFCProperty, Istrength, IRFCStatsProperty
    {
        /// <summary>
        /// The SortedDictionary keeps its keys in enum order. A joint builds its strength array in
        /// that order and indexes it by the enum's integer value, so a new model needs an entry
        /// here and a public parameterless constructor.
        /// </summary>
        public static SortedDictionary<JointStrengthType, Type> StrengthTypeToType { get; } = new SortedDictionary<JointStrengthType, Type>() {
            { JointStrengthType.MOHR_COULOMB, typeof(MohrCoulombStrength) },
            { JointStrengthType.HOEK_BROWN, typeof(HoekBrownStrength) },
            { JointStrengthType.GENERALIZED_HOEK_BROWN, typeof(GeneralizedHoekBrownStrength) },
            { JointStrengthType.BARTON_BANDIS, typeof(BartonBandisStrength)},
            { JointStrengthType.POWER_CURVE, typeof(PowerCurveStrength) }
        };

        public abstract bool StrengthEquals(strength other);
        /// <summary>
        /// Copies only subclass fields; clone wraps it and adds the stats map.
        /// </summary>
        public abstract strength internal_clone();

        /// <summary>
        /// Returns a new dictionary on each call. The generalized Hoek-Brown list changes with the
        /// strength passed in: GSI/mi/D names when it uses DEFINE_USING_GSI, parameter names otherwise,
        /// including for null.
        /// </summary>
        public static Dictionary<JointStrengthType, List<string>> GetMatStrengthPropertiesDict(strength existingStrength = null)
        {
            var matStrengthPropertiesDict = new Dictionary<JointStrengthType, List<string>>();
            matStrengthPropertiesDict[JointStrengthType.MOHR_COULOMB] = new List<string>() { "Cohesion", "Phi" };
            matStrengthPropertiesDict[JointStrengthType.HOEK_BROWN] = new List<string>() { "IntactCompressiveStrength", "MbParameter", "SParameter" };
            if (existingStrength != null && existingStrength is GeneralizedHoekBrownStrength &&
                (existingStrength as GeneralizedHoekBrownStrength).defineType == GeneralizedHoekBrownStrength.eGHBDefineType.DEFINE_USING_GSI)
            {
                matStrengthPropertiesDict[JointStrengthType.GENERALIZED_HOEK_BROWN] =
                    new List<string>() { "IntactCompressiveStrength", nameof(GeneralizedHoekBrownStrength.GSI), nameof(GeneralizedHoekBrownStrength.IntactRockConstantMI), nameof(GeneralizedHoekBrownStrength.DisturbanceFactorD) };
            }
            else
            {
                matStrengthPropertiesDict[JointStrengthType.GENERALIZED_HOEK_BROWN] = new List<string>() { "IntactCompressiveStrength", "MbParameter", "SParameter", "AParameter" };
            }
            matStrengthPropertiesDict[JointStrengthType.BARTON_BANDIS] = new List<string>() { "Jrc", "Jcs", "Phir" };
            matStrengthPropertiesDict[JointStrengthType.POWER_CURVE] = new List<string>() { "PC_a", "PC_b", "PC_c", "PC_d" };

            return matStrengthPropertiesDict;
        }

        private StatsDictionary propStatsMap = new StatsDictionary();

        public strength() { }

        public virtual void copyFrom(strength temp) { }

        public virtual strength clone()
        {
            strength ans = internal_clone();
            // Done after internal_clone, so no subclass has to copy the stats map itself.
            ans.propStatsMap = new StatsDictionary(propStatsMap);
            return ans;
        }

        public virtual void restoreDefaults(Units units) { }

        #region ISerializable
        public virtual XObjectElement toXML(XObjectElement xStrength, XDocumentWithMetadata xDoc)
        {
            // The stats map goes under "strengthStatsMap" with the "strengthData" label, and
            // fromXML reads both back.
            xStrength.Add(propStatsMap.toXML(new XObjectElement("strengthStatsMap", propStatsMap.GetType()), xDoc, "strengthData"));
            return xStrength;
        }

        public virtual void fromXML(XObjectElement xStrength, XDocumentWithMetadata xDoc)
        {
            XObjectElement xstatsMap = xStrength.ObjectElement("strengthStatsMap");
            // If the element is missing, the current map is left unchanged.
            if (xstatsMap != null)
            {
                propStatsMap.fromXML(xstatsMap, xDoc, "strengthData");
            }
        }
        #endregion

        #region IUnitConvertable
        public virtual void ConvertToUnit(Units oldUnit, Units newUnit)
        {
        }

        #endregion

        public abstract RFCPropertyTree buildTree(IStagedProject proj);

        /// <summary>
        /// Models without their own formula return an empty string; MohrCoulombStrength overrides
        /// it with a LaTeX string.
        /// </summary>
        public virtual string Formula { get { return ""; } }

        #region IRFCStatsProperty Members
        public StatsDictionary GetStatsMap()
        {
            return propStatsMap;
        }
        #endregion
    }

    public class MohrCoulombStrength : strength, IMohrCoulombStrength
    {
        private double _cohesion;
        private double _phi;

        public MohrCoulombStrength() : base() { }

        public override strength internal_clone()
        {
            // The copy is built through the setters; clone adds its stats map afterwards.
            return new MohrCoulombStrength() { Phi = Phi, Cohesion = Cohesion };
        }

        public override void restoreDefaults(Units units)
        {
            base.restoreDefaults(units);
            Cohesion = 0;
            // The defaults are zero cohesion and a friction angle of 35 in the angle unit.
            Phi = 35;
        }


        #region ISerializable
        public override XObjectElement toXML(XObjectElement xStrength, XDocumentWithMetadata xDoc)
        {
            base.toXML(xStrength, xDoc);
            // Writes the model's type as its enum file label next to the values.
            xStrength.Item("strength_type", EnumViewConverter.GetEnumFileLabel(JointStrengthType.MOHR_COULOMB));
            xStrength.Item("Phi", _phi);
            xStrength.Item("Cohesion", _cohesion);
            return xStrength;
        }

        public override void fromXML(XObjectElement xStrength, XDocumentWithMetadata xDoc)
        {
            base.fromXML(xStrength, xDoc);
            _phi = xStrength.Item("Phi", _phi);
            // "FrictionAngle" was renamed to "Phi" - backwards compatibility

            string prev = "FrictionAngle";
            // Phi is read first, so when a file has both elements the legacy FrictionAngle value
            // is the one kept.
            if (xStrength.ObjectElement(prev) != null)
            {
                _phi = xStrength.Item(prev, _phi);
            }
            _cohesion = xStrength.Item("Cohesion", _cohesion);
        }

        #endregion

        #region IUnitConvertable
        public override void ConvertToUnit(Units oldUnit, Units newUnit)
        {
            base.ConvertToUnit(oldUnit, newUnit);
            // Only cohesion is a stress; Phi is an angle and stays unchanged.
            Cohesion = Units.SpecialConversions(_cohesion, oldUnit, newUnit, Unit.UnitType.STRESS, 3);
        }
        #endregion

        public override RFCPropertyTree buildTree(IStagedProject proj)
        {
            RFCPropertyTree theTree = new RFCPropertyTree(this);
            // Cohesion and Phi sit under a "Strength" group node that the standard filter shows.
            int strengthindex = theTree.AddNodeToRoot("Strength", eRFCPropertyTreeFilters.FILTER_STANDARD);
            theTree.AddNodeAsChild(strengthindex, nameof(Cohesion));
            theTree.AddNodeAsChild(strengthindex, nameof(Phi));
            return theTree;
        }

        public override bool StrengthEquals(strength otherStrength)
        {
            MohrCoulombStrength otherMCS = otherStrength as MohrCoulombStrength;
            // Uses exact double comparison; null or a different model type gives false.
            return otherMCS != null && Phi == otherMCS.Phi && Cohesion == otherMCS.Cohesion;
        }

        [SearchableProperty(true, true)]
        [StatisticalProperty()]
        [DisplayProperty("Cohesion", "[0,inf)", Unit.UnitType.STRESS, nameof(Cohesion))]
        public double Cohesion
        {
            get { return _cohesion; }
            set
            {
                if (_cohesion != value)
                {
                    double old = _cohesion;
                    _cohesion = value;
                    RaisePropertyChanged(nameof(Cohesion), old, value);
                }
            }
        }

        [SearchableProperty(true, true)]
        [StatisticalProperty()]
        [DisplayProperty("Phi", "[0,90)", Unit.UnitType.ANGLE, nameof(Phi))]
        public double Phi
        {
            get { return _phi; }
            set
            {
                if (_phi != value)
                {
                    double old = _phi;
                    _phi = value;
                    RaisePropertyChanged(nameof(Phi), old, value);
                }
            }
        }

        /// <summary>
        /// LaTeX for the Mohr-Coulomb criterion: shear strength equals effective cohesion plus
        /// effective normal stress times the tangent of the friction angle.
        /// </summary>
        public override string Formula { get { return "\\tau = c' + \\sigma'_{n} \\tan{\\phi'}"; } }
    }
}
