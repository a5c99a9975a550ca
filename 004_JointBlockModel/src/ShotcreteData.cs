/*
 * A library property that holds the shear strength, unit weight and thickness of a shotcrete
 * layer, each with a display unit type and change notification. Every constructor runs initialize,
 * which fixes the file label and loads defaults converted into the project's units. The copy
 * constructor then overwrites those defaults with the other instance's values. Default colours
 * come from a fixed palette indexed with wrap-around. Values are read and written under their own
 * names after the base data, and ConvertToUnit rescales all three when the unit system changes.
 */
using System.Collections.Generic;
using System.Windows.Media;
using RFC;
using static JointBlock_Model.SupportPressureConditions;

namespace JointBlock_Model
{
    public class ShotcreteData : PropertyData, IRFCProperty, IUnitConvertable
    {
        public const string FILELABEL = "Shotcrete Property";
        public const int NUM_DECIMAL_PLACES_IN_CONVERT = 4;
        public const string SHOTCRETE_PROP_NAME = "Shotcrete Property";

        private double _ShearStrength;
        private double _UnitWeight;
        private double _Thickness;

        // =======================================================
        // Constructors

        // for directly setting all members
        public ShotcreteData(string name, System.Windows.Media.Color colour, IStagedProject project)
            : base(name, colour, FILELABEL, project)
        {
            // Defaults are loaded after the base has set name and colour, using the project's
            // units, so StagedProject must already be set.
            initialize();
        }
        // for when we need to set the colour ourselves
        public ShotcreteData(IStagedProject project)
            : base(FILELABEL, project)
        {
            // Index 0 picks the first palette entry.
            Colour = DefaultColour(0);
            Name = SHOTCRETE_PROP_NAME;
            initialize();
        }
        // for a deep copy.
        public ShotcreteData(ShotcreteData other, IStagedProject project)
            : base(other.Name, other.Colour, FILELABEL, project) 
        {
            initialize();
            // This runs after initialize so that the other instance's values replace the freshly
            // loaded defaults rather than being overwritten by them.
            copyFrom(other);
        }

        public override string getPackURIForTextureImage()
        {
            return null;
        }

        // =======================================================
        // Properties and such

        [DisplayProperty("Shear Strength", Unit.UnitType.STRESS, "ShearStrength")]
        public double ShearStrength
        {
            get { return _ShearStrength; }
            // The change event fires only when the value differs, so assigning the same number
            // again is silent; UnitWeight and Thickness follow the same rule.
            set { if (_ShearStrength != value) { _ShearStrength = value; RaisePropertyChanged("ShearStrength"); } }
        }

        [DisplayProperty("Unit Weight", Unit.UnitType.UNIT_WEIGHT, "UnitWeight")]
        public double UnitWeight
        {
            get { return _UnitWeight; }
            set { if (_UnitWeight != value) { _UnitWeight = value; RaisePropertyChanged("UnitWeight"); } }
        }
        [DisplayProperty("Thickness", Unit.UnitType.LENGTH, "Thickness")]
        public double Thickness
        {
            get { return _Thickness; }
            set { if (_Thickness != value) { _Thickness = value; RaisePropertyChanged("Thickness"); } }
        }

        // =======================================================
        // covers initialize for multiple constructors
        private void initialize()
        {
            // the type will always be the same
            FileLabel = FILELABEL;
            // initialize to the default units
            restoreDefaults(StagedProject.GetUnits());
        }

        // =======================================================
        // Default colours
        private static System.Windows.Media.Color[] _DEFAULT_COLOURS =
        {
            Color.FromArgb(255,255,0,0), // Red
            Color.FromArgb(255,197,245,66), // Green
            Color.FromArgb(255,245,215,66), // Yellow
            Color.FromArgb(255, 79,173,240), // Blue
            Color.FromArgb(255, 108 ,235 ,178 ), //Green-Blue
        };
        // =======================================================
        /// <summary>
        /// returns the default colours.
        /// </summary>
        public static IReadOnlyList<System.Windows.Media.Color> DEFAULT_COLOURS { get { return _DEFAULT_COLOURS; } }

        /// <summary>
        /// The maximum factor to use when blending any two colours to get a 
        /// new colour to attach to new surface. 
        /// </summary>
        public static double BLEND_MAX_FACTOR { get { return 0.7; } }
        /// <summary>
        /// The step size to use when blending. 
        /// </summary>
        public static double BLEND_STEP_SIZE { get { return 0.2; } }

        /// <summary>
        /// The modulo keeps the index inside the five-entry palette: mod 7 gives 7 % 5 = 2, the
        /// third colour, and mod 5 starts again at the first.
        /// </summary>
        public override System.Windows.Media.Color DefaultColour(int mod)
        {
            // wrap around if we have more surfaces than colours
            int idx = mod % _DEFAULT_COLOURS.Length;
            return _DEFAULT_COLOURS[idx];
        }

        // =======================================================
        // Read/Write to file.
        public static PropertyData addShotcreteHandler(PropertyData other)
        {
            // Both branches build a new instance with default values; other supplies only its
            // project, never its values.
            ShotcreteData shotcrete = other as ShotcreteData;
            if (shotcrete != null)
            {
                return new ShotcreteData(shotcrete.StagedProject);
            }
            else
                return new ShotcreteData(other?.StagedProject);
        }

        // ===========================================
        public override void copyProperties(PropertyData other)
        {
            ShotcreteData shotcreteProp = other as ShotcreteData;
            if (shotcreteProp != null)
            {
                // Only the three shotcrete values are copied, and an argument that is not
                // ShotcreteData changes nothing.
                ShearStrength = shotcreteProp.ShearStrength;
                UnitWeight = shotcreteProp.UnitWeight;
                Thickness = shotcreteProp.Thickness;
            }
        }

        // ===========================================
        // clone
        public override object Clone()
        {
            // The clone shares this instance's project and takes its values through the copy
            // constructor.
            return new ShotcreteData(this, StagedProject);
        }

        // =================================================
        public void restoreDefaults(Units units)
        {
            // The defaults 1, 0.026 and 0.1 are converted from base units into the supplied unit
            // system and rounded to NUM_DECIMAL_PLACES_IN_CONVERT, which is 4 decimal places.
            ShearStrength = units.convert_shear_strength(1, NUM_DECIMAL_PLACES_IN_CONVERT);
            UnitWeight = units.convert_unit_weight(0.026, NUM_DECIMAL_PLACES_IN_CONVERT);
            Thickness = units.convert_length(0.1, NUM_DECIMAL_PLACES_IN_CONVERT);
        }

        public override void fromXML(XObjectElement xShotcreteData, XDocumentWithMetadata xDoc)
        {
            // The base reads its shared data first; each value here then falls back to its current
            // setting when its element is missing.
            base.fromXML(xShotcreteData, xDoc);
            ShearStrength = xShotcreteData.Item("ShearStrength", ShearStrength);
            UnitWeight = xShotcreteData.Item("UnitWeight", UnitWeight);
            Thickness = xShotcreteData.Item("Thickness", Thickness);
        }

        public override XObjectElement toXML(XObjectElement xShotcreteData, XDocumentWithMetadata xDoc)
        {
            base.toXML(xShotcreteData, xDoc);
            // These are the same element names fromXML reads, so saved values load back unchanged.
            xShotcreteData.Item("ShearStrength", ShearStrength);
            xShotcreteData.Item("UnitWeight", UnitWeight);
            xShotcreteData.Item("Thickness", Thickness);
            return xShotcreteData;
        }
        public override void ConvertToUnit(Units oldUnit, Units newUnit)
        {
            // Each value is converted by its own unit type and rounded to 3 decimal places, one
            // fewer than restoreDefaults uses.
            ShearStrength = Units.SpecialConversions(ShearStrength, oldUnit, newUnit, Unit.UnitType.STRESS, 3);
            UnitWeight = Units.SpecialConversions(UnitWeight, oldUnit, newUnit, Unit.UnitType.UNIT_WEIGHT, 3);
            Thickness = Units.SpecialConversions(Thickness, oldUnit, newUnit, Unit.UnitType.LENGTH, 3);
        }
    }
}
