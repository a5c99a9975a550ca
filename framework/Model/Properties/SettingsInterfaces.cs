using System.Collections.Generic;

namespace RFC
{
    /// <summary>Settings that keep their defaults in a file and can go back to them.</summary>
    public interface IHasDefaultsIO
    {
        string DEFAULTS_FILENAME { get; }
        void restore_defaults();
    }

    /// <summary>One page of a settings dialog: its header, icon, the control shown (type name, assembly) and that control's data (null: the owner).</summary>
    public class PropertyListItemGroup
    {
        public PropertyListItemGroup(string header, string iconName, string controlTypeName, object data)
        {
            Header = header;
            IconName = iconName;
            ControlTypeName = controlTypeName;
            Data = data;
        }

        public string Header { get; }
        public string IconName { get; }
        public string ControlTypeName { get; }
        public object Data { get; }
    }

    /// <summary>Settings shown as a list of pages.</summary>
    public interface IPropertyListItemGroupGenerator
    {
        IList<PropertyListItemGroup> GetPropertyListGroups(IStagedProject proj);
    }

    /// <summary>What a property's validation may ask of the project.</summary>
    public class ValidationInfoProvider { }
}
