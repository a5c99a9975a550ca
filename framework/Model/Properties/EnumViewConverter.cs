using System;
using System.ComponentModel;
using System.Reflection;

namespace RFC
{
    /// <summary>An enum member's description and file label, read from its DescriptionWithFileLabel (or Description) attribute.</summary>
    public static class EnumViewConverter
    {
        private static FieldInfo Field(Enum value) => value.GetType().GetField(value.ToString());

        /// <summary>The description, or the member name when it has none.</summary>
        public static string GetEnumDescription(Enum value) =>
            Field(value)?.GetCustomAttribute<DescriptionAttribute>()?.Description ?? value.ToString();

        /// <summary>The file label, or the member name when it has none.</summary>
        public static string GetEnumFileLabel(Enum value) =>
            Field(value)?.GetCustomAttribute<DescriptionWithFileLabelAttribute>()?.FileLabel ?? value.ToString();

        /// <summary>The member with that file label (or name); the enum's first member when there is none.</summary>
        public static object GetEnumValueFromFileLabel(Type enumType, string fileLabel)
        {
            foreach (FieldInfo f in enumType.GetFields(BindingFlags.Public | BindingFlags.Static))
            {
                if (f.GetCustomAttribute<DescriptionWithFileLabelAttribute>()?.FileLabel == fileLabel)
                    return f.GetValue(null);
            }
            foreach (object v in Enum.GetValues(enumType))
            {
                if (v.ToString() == fileLabel)
                    return v;
            }
            return Enum.GetValues(enumType).GetValue(0);
        }
    }
}
