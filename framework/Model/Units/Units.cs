/*
 * Converts values between the base units (MN, m, MPa) and six unit systems, and builds their
 * labels. One table gives each system's force units per MN and length units per metre; Factor
 * derives every other kind of quantity from those two, the convert_* methods multiply by it and
 * round, and SpecialConversions divides by one system's factor and multiplies by another's. Labels
 * come from the same table, with area, volume and compound units built from the length and force
 * symbols. Unit_System is the only state, and copyFrom and the XML methods carry only it.
 */
using System;
using System.Collections.Generic;

namespace RFC
{
    /// <summary>An object whose values are held in the project's units and convert when those change.</summary>
    public interface IUnitConvertable
    {
        void ConvertToUnit(Units oldUnit, Units newUnit);
    }

    /// <summary>
    /// The project's unit system. Base units are MN, m and MPa (unit weight MN/m³, bond strength MN/m);
    /// convert_* turn a value given in base units into this system's units, rounded to the given decimals.
    /// </summary>
    public partial class Units : IXMLConvertible
    {
        /// <summary>
        /// The first three systems measure length in metres and the last three in feet; each member
        /// needs a row in _systems, or Factor and the label methods throw KeyNotFoundException.
        /// </summary>
        public enum UnitSystem
        {
            MN,
            kN,
            Tonnes,
            Kips,
            Lbs,
            Tons
        }

        /// <summary>L: the unit's symbol ("kPa"); FULL and LONG: its name ("kilopascals").</summary>
        public enum LabelLength
        {
            L,
            FULL,
            LONG
        }

        /// <summary>
        /// A foot is 0.3048 m, so one metre is about 3.2808 ft.
        /// </summary>
        private const double FEET_PER_METRE = 1.0 / 0.3048;

        // force per MN, length per m; stress labels name the system's force over length squared
        private static readonly Dictionary<UnitSystem, (double force, double length, string[] forceLabel, string[] lengthLabel, string[] stressLabel)> _systems =
            new Dictionary<UnitSystem, (double, double, string[], string[], string[])>
            {
                { UnitSystem.MN, (1.0, 1.0, new[] { "MN", "meganewtons" }, new[] { "m", "metres" }, new[] { "MPa", "megapascals" }) },
                { UnitSystem.kN, (1000.0, 1.0, new[] { "kN", "kilonewtons" }, new[] { "m", "metres" }, new[] { "kPa", "kilopascals" }) },
                { UnitSystem.Tonnes, (1e6 / 9806.65, 1.0, new[] { "t", "tonnes" }, new[] { "m", "metres" }, new[] { "t/m2", "tonnes/square metre" }) },
                { UnitSystem.Kips, (1e6 / 4448.2216152605, FEET_PER_METRE, new[] { "kips", "kips" }, new[] { "ft", "feet" }, new[] { "ksf", "kips/square foot" }) },
                { UnitSystem.Lbs, (1e6 / 4.4482216152605, FEET_PER_METRE, new[] { "lbs", "pounds" }, new[] { "ft", "feet" }, new[] { "psf", "pounds/square foot" }) },
                { UnitSystem.Tons, (1e6 / 8896.443230521, FEET_PER_METRE, new[] { "tons", "tons" }, new[] { "ft", "feet" }, new[] { "tsf", "tons/square foot" }) },
            };

        public UnitSystem Unit_System { get; set; } = UnitSystem.MN;

        public void copyFrom(Units other)
        {
            Unit_System = other.Unit_System;
        }

        /// <summary>How many of this system's units make one base unit of the given kind.</summary>
        public double Factor(Unit.UnitType type)
        {
            // Derived factors follow the dimension: for Kips, stress is 224.81 kips per MN over
            // (3.2808 ft)² = 10.764 ft², so 1 MPa gives about 20.885 ksf.
            var s = _systems[Unit_System];
            switch (type)
            {
                case Unit.UnitType.LENGTH:
                case Unit.UnitType.POSITION:
                    return s.length;
                case Unit.UnitType.AREA:
                    return s.length * s.length;
                case Unit.UnitType.VOLUME:
                    return s.length * s.length * s.length;
                case Unit.UnitType.TYPE_FORCE:
                    return s.force;
                case Unit.UnitType.STRESS:
                case Unit.UnitType.PRESSURE:
                case Unit.UnitType.LOAD:
                    return s.force / (s.length * s.length);
                case Unit.UnitType.UNIT_WEIGHT:
                case Unit.UnitType.UNIT_DENSITY_ACTUAL:
                    return s.force / (s.length * s.length * s.length);
                case Unit.UnitType.TYPE_BOND_STRENGTH:
                    return s.force / s.length;
                // Angles, percentages and any other kind fall here with 1.0, so they pass through
                // conversions unchanged.
                default:
                    return 1.0;
            }
        }

        private double convert(double baseValue, Unit.UnitType type, int decimals) =>
            Round(baseValue * Factor(type), decimals);

        /// <summary>
        /// A negative decimals count skips rounding; otherwise Math.Round's default rounds a
        /// midpoint to the even digit, so 2.5 at zero decimals gives 2.
        /// </summary>
        private static double Round(double value, int decimals) => decimals < 0 ? value : Math.Round(value, decimals);

        public double convert_length(double value, int decimals) => convert(value, Unit.UnitType.LENGTH, decimals);
        public double convert_force(double value, int decimals) => convert(value, Unit.UnitType.TYPE_FORCE, decimals);
        /// <summary>
        /// Only pressure has a default of four decimals; 0.25 MPa in the kN system gives 250 kPa.
        /// </summary>
        public double convert_pressure(double value, int decimals = 4) => convert(value, Unit.UnitType.PRESSURE, decimals);
        public double convert_shear_strength(double value, int decimals) => convert(value, Unit.UnitType.STRESS, decimals);
        public double convert_unit_weight(double value, int decimals) => convert(value, Unit.UnitType.UNIT_WEIGHT, decimals);
        public double convert_bond_strength(double value, int decimals) => convert(value, Unit.UnitType.TYPE_BOND_STRENGTH, decimals);

        /// <summary>A value held in oldUnits' system, in newUnits' system; decimals &lt; 0 leaves it unrounded.</summary>
        public static double SpecialConversions(double value, Units oldUnits, Units newUnits, Unit.UnitType type, int decimals = -1)
        {
            // Dividing by the old factor returns the value to base units, then multiplying by the
            // new one gives the target: 100 kPa from kN to MN is 100 / 1000 × 1 = 0.1 MPa.
            return Round(value / oldUnits.Factor(type) * newUnits.Factor(type), decimals);
        }

        /// <summary>
        /// Each label array holds the symbol first and the name second, so FULL and LONG give the
        /// same text.
        /// </summary>
        private static string Label(string[] labels, LabelLength length) => labels[length == LabelLength.L ? 0 : 1];

        public string force(LabelLength length = LabelLength.L) => Label(_systems[Unit_System].forceLabel, length);
        public string length(LabelLength length = LabelLength.L) => Label(_systems[Unit_System].lengthLabel, length);
        public string pressure(LabelLength length = LabelLength.L) => Label(_systems[Unit_System].stressLabel, length);
        /// <summary>
        /// Angles are labelled in degrees in every system.
        /// </summary>
        public string angle(LabelLength length = LabelLength.L) => length == LabelLength.L ? "deg" : "degrees";

        /// <summary>The label of a kind of quantity in the given units ("" for a dimensionless one).</summary>
        public static string GetUnitString(Unit.UnitType type, Units units, LabelLength length = LabelLength.L)
        {
            // Compound labels are built from the system's symbols or names: unit weight in kN is
            // "kN/m3", area in Kips is "ft2".
            string l = units.length(length);
            switch (type)
            {
                case Unit.UnitType.LENGTH:
                case Unit.UnitType.POSITION:
                    return l;
                case Unit.UnitType.AREA:
                    return l + "2";
                case Unit.UnitType.VOLUME:
                    return l + "3";
                case Unit.UnitType.ANGLE:
                    return units.angle(length);
                case Unit.UnitType.TYPE_FORCE:
                    return units.force(length);
                case Unit.UnitType.STRESS:
                case Unit.UnitType.PRESSURE:
                case Unit.UnitType.LOAD:
                    return units.pressure(length);
                case Unit.UnitType.UNIT_WEIGHT:
                case Unit.UnitType.UNIT_DENSITY_ACTUAL:
                    return units.force(length) + "/" + l + "3";
                case Unit.UnitType.TYPE_BOND_STRENGTH:
                    return units.force(length) + "/" + l;
                case Unit.UnitType.PERCENT:
                    return "%";
                default:
                    // Types with no case here, among them dimensionless ones, get an empty label.
                    return "";
            }
        }

        public void fromXML(XObjectElement xUnits, XDocumentWithMetadata xDoc)
        {
            // The current system is the default, so a document without the item keeps it.
            Unit_System = xUnits.Item("UnitSystem", Unit_System);
        }

        public XObjectElement toXML(XObjectElement xUnits, XDocumentWithMetadata xDoc)
        {
            xUnits.Item("UnitSystem", Unit_System);
            return xUnits;
        }
    }
}
