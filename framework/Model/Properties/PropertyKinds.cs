using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows.Media;

namespace RFC
{
    /// <summary>A shear strength criterion of a joint or interface.</summary>
    public interface Istrength { }

    /// <summary>A property listed under a group of its own in the library.</summary>
    public interface IGroupableProperty
    {
        string GroupName { get; }
    }

    /// <summary>A property that can be imported from another project; named by the kind it is.</summary>
    public interface IImportableProperty
    {
        string DisplayNameOfType { get; }
    }

    /// <summary>A property edited on several tabs, each with its own tree.</summary>
    public interface ITabbedProperty
    {
        List<string> GetTabHeaders(IStagedProject proj);
        RFCPropertyTree GetTabPropertyTree(string tabHeader, IStagedProject proj);
    }

    /// <summary>The project's properties by ID.</summary>
    public class KeyedPropertyLibrary : KeyedCollection<string, PropertyData>
    {
        protected override string GetKeyForItem(PropertyData item) => item.ID;

        public bool ReadOnlyTryGetValue(string id, out PropertyData property)
        {
            property = id != null && Contains(id) ? this[id] : null;
            return property != null;
        }
    }

    /// <summary>A project holding a library of properties, with a default and a last selected property of each type.</summary>
    public interface IPropertyProject
    {
        IReadOnlyList<PropertyData> PropertyLibrary { get; }
        KeyedPropertyLibrary KeyedPropertyLibrary { get; }
        event NotifyCollectionChangedEventHandler PropertyLibraryCollectionChanged;
        void SetDefaultProperty(PropertyData property);
        PropertyData GetDefaultProperty(Type type);
        void SetLastSelectedProperty(PropertyData property);
        PropertyData GetLastSelectedProperty(Type type);
    }

    /// <summary>A property of the contact between blocks (joints).</summary>
    public abstract partial class InterfaceData : PropertyData
    {
        protected InterfaceData(IStagedProject project, string propertyType) : base(propertyType, project) { }

        protected InterfaceData(IStagedProject project, string name, Color colour, string propertyType) : base(name, colour, propertyType, project) { }

        public static double BLEND_MAX_FACTOR => 0.7;
        public static double BLEND_STEP_SIZE => 0.2;

        public virtual void restoreDefaults(Units units) { }
    }

    /// <summary>A property of a volume (rock, excavated material).</summary>
    public abstract partial class MaterialProperty : PropertyData
    {
        public enum MaterialType
        {
            MATERIAL_MATERIAL,
            MATERIAL_DERIVED
        }

        public MaterialType material_type { get; set; } = MaterialType.MATERIAL_MATERIAL;

        public bool isDerivedMaterial
        {
            get { return material_type == MaterialType.MATERIAL_DERIVED; }
            set { material_type = value ? MaterialType.MATERIAL_DERIVED : MaterialType.MATERIAL_MATERIAL; }
        }

        protected MaterialProperty(string name, Color colour, string propertyType, IStagedProject project) : base(name, colour, propertyType, project) { }
    }

    /// <summary>The material of excavated (removed) volumes; kept by the project beside its library, under one ID, so a volume read from a file finds it.</summary>
    public partial class ExcavationMaterial : MaterialProperty
    {
        public const string FILELABEL = "Excavation Material";

        public ExcavationMaterial(IStagedProject project) : base("Excavation", Colors.White, FILELABEL, project) { ID = FILELABEL; }
    }
}
