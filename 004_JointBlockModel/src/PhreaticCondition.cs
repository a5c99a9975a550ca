/*
 * Describes one water condition for the model (its kind, display name and colour, plus a parameter
 * kind and value for user-defined conditions) and saves it to and loads it from XML. Identity
 * rests on UID alone: Equals, GetHashCode and both operators compare UID and nothing else. Two
 * conditions with different names or colours but the same UID therefore count as equal and hash
 * alike. The parameterless constructor gives the fixed dry condition, while the other constructors
 * and copyFrom fill every member from arguments or from another instance. fromXML and toXML use
 * the same element keys, so a saved condition reads back to the same values.
 */
using RFC;
using System.Windows.Media;

namespace JointBlock_Model
{
    public class PhreaticCondition : IXMLConvertible
    {
        //==========================
        //equals operator
        public override bool Equals(object a)
        {
            if (a == null) { return false; }
            // The as-cast gives null for any object that is not a PhreaticCondition, so comparing
            // with another type returns false instead of throwing.
            PhreaticCondition b = a as PhreaticCondition;
            if (b == null) { return false; }
            return UID == b.UID;
        }
        // ==========================
        // hash code
        public override int GetHashCode()
        {
            // it is required that for two objects o1==o2 that o1.GetHashCode()==o2.GetHashCode()
            return UID.GetHashCode();
        }
        // ==========================
        // equals operator
        public static bool operator ==(PhreaticCondition a, PhreaticCondition b)
        {
            // Both null counts as equal and exactly one null counts as unequal, so UID is read
            // only once both sides exist.
            if(a is null && b is null) { return true; }
            if(a is null || b is null) { return false; }
            return a.UID == b.UID; 
        }
        public static bool operator !=(PhreaticCondition a, PhreaticCondition b) { return !(a == b); }
        // ==========================
        public enum ParameterType
        {
            [DescriptionWithFileLabel("Pore Water Pressure", "PoreWaterPressure")] PWP,
            [DescriptionWithFileLabel("Ru", "Ru")] RU,
            [DescriptionWithFileLabel("Not Applicable", "NotApplicable")] NONE
        };
        public enum WaterType
        {
            [DescriptionWithFileLabel("None", "None")] DRY,
            [DescriptionWithFileLabel("Water Table", "WaterTable")] WATER_SURFACE,
            [DescriptionWithFileLabel("User-Defined Hydraulic Parameter", "UserDefHydraulicParameter")] USER_DEFINED_VALUE,
            [DescriptionWithFileLabel("PWP Point Set", "PWPPointSet")] PWP_POINT_SET,
            [DescriptionWithFileLabel("Piezometric Surface", "PiezometricSurface")] PIEZOMETRIC_LINE
        };
        // ==========================
        // a constructor for default dry conditions
        public PhreaticCondition()
        {
            Type = WaterType.DRY;
            Name = "None";
            // The dry default always gets this same UID, so every instance built by this
            // constructor equals every other one.
            UID = "<RS-WaterCondition-Dry>";
            Colour = System.Windows.Media.Colors.White;
            // default the user selectable options to None.
            UserDefinedType = ParameterType.NONE;
            // -1 together with ParameterType.NONE marks that no user-defined value applies.
            UserDefinedValue = -1;
        }
        // ==========================
        // a constructor for creating new phreatic conditions
        public PhreaticCondition(WaterType type, string name, string uid, Color c, ParameterType ptype = ParameterType.NONE,
            double value = -1)
        {
            Type = type;
            Name = name;
            UID = uid;
            Colour = c;
            // The parameter kind and value are kept only for USER_DEFINED_VALUE; for example,
            // WATER_SURFACE with ptype PWP and value 5 stores NONE and -1.
            UserDefinedType = type == WaterType.USER_DEFINED_VALUE ? ptype : ParameterType.NONE;
            UserDefinedValue = type == WaterType.USER_DEFINED_VALUE ? value : -1;
        }
        // ==========================
        // a deep copy constructor
        public PhreaticCondition(PhreaticCondition other)
        {
            Type = other.Type;
            Name = other.Name;
            UID = other.UID;
            Colour = other.Colour;
            UserDefinedType = other.UserDefinedType;
            UserDefinedValue = other.UserDefinedValue;
        }
        // ==========================
        // copy the values of another phreatic condition into this phreatic condition
        public virtual void copyFrom(PhreaticCondition other)
        {
            Type = other.Type;
            Name = other.Name;
            // UID is copied too, so afterwards this instance compares equal to other.
            UID = other.UID;
            Colour = other.Colour;
            UserDefinedType = other.UserDefinedType;
            UserDefinedValue = other.UserDefinedValue;
        }
        // ==========================
        // members
        public WaterType Type { get; set; }
        public string Name { get; set; }
        public string UID { get; set; }
        public System.Windows.Media.Color Colour { get; set; }
        public ParameterType UserDefinedType { get; set; }
        public double UserDefinedValue { get; set; }
        // ==========================
        // loading/saving
        public void fromXML(XObjectElement xPC, XDocumentWithMetadata xDoc)
        {
            // undefined if xPC is null
            if (xPC == null) { return; }
            // get the values
            string fileLabel = xPC.Item("PhreaticConditionType", EnumViewConverter.GetEnumFileLabel(Type));
            // The fallback passed to Item is the file label of the current Type, so a missing
            // element maps back to the current value before the label is turned into an enum
            // value.
            Type = (WaterType)EnumViewConverter.GetEnumValueFromFileLabel(typeof(WaterType), fileLabel);
            // Each Item call takes the current value as its fallback, so an element missing from
            // the file leaves that member as it was.
            Name = xPC.Item("Name", Name);
            UID = xPC.Item("UID", UID);
            Colour = xPC.Item("Color", Colour);
            fileLabel = xPC.Item("UserDefinedType", EnumViewConverter.GetEnumFileLabel(UserDefinedType));
            // Values are taken as stored; unlike the constructor, nothing here ties
            // UserDefinedType or UserDefinedValue to Type.
            UserDefinedType = (ParameterType)EnumViewConverter.GetEnumValueFromFileLabel(typeof(ParameterType), fileLabel);
            UserDefinedValue = xPC.Item("UserDefinedValue", UserDefinedValue);
        }

        public XObjectElement toXML(XObjectElement xPC, XDocumentWithMetadata xDoc)
        {
            // elements to add:
            xPC.Item("PhreaticConditionType", EnumViewConverter.GetEnumFileLabel(Type));
            xPC.Item("Name", Name);
            xPC.Item("UID", UID);
            xPC.Item("Color", Colour);
            // Enums are written by file label, the form fromXML turns back into enum values.
            xPC.Item("UserDefinedType", EnumViewConverter.GetEnumFileLabel(UserDefinedType));
            xPC.Item("UserDefinedValue", UserDefinedValue);

            return xPC;
        }
    }
}
