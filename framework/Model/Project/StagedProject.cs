using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows.Data;

namespace RFC
{
    /// <summary>The placeholder applied where no property is applied.</summary>
    public class DummyProperty : PropertyData
    {
        public DummyProperty() : base("Dummy Property", null)
        {
            Name = "None";
        }

        public override object Clone() => new DummyProperty { Name = Name, ARGB = ARGB };
    }

    /// <summary>
    /// A project whose model changes over an ordered list of stages, holding the library of the properties
    /// applied to the model, with filtered views of it for the editors.
    /// </summary>
    public abstract partial class StagedProject : Project, IStagedProject, IPropertyProject
    {
        private readonly ObservableCollection<Stage> _stages = new ObservableCollection<Stage>();
        private readonly Dictionary<Type, PropertyData> _defaultProperties = new Dictionary<Type, PropertyData>();
        private readonly Dictionary<Type, PropertyData> _lastSelectedProperties = new Dictionary<Type, PropertyData>();

        protected readonly KeyedPropertyLibrary _propertyLibrary = new KeyedPropertyLibrary();
        protected ICollectionView _usedProperties;
        protected PropertyData excavation_material;
        protected PropertyData dummy_prop;

        protected StagedProject(string location, bool tempLoc, ILongActionHandler longActionHandler, string title)
            : base(location, tempLoc, longActionHandler, title)
        {
            PropertyLibrary = new ReadOnlyCollection<PropertyData>(_propertyLibrary);
            Stages = new ReadOnlyObservableList<Stage>(_stages);
        }

        /// <summary>Raised before a stage is added, with the change about to be made.</summary>
        public event NotifyCollectionChangedEventHandler PreviewStageCollectionChange;

        public IReadOnlyObservableCollection<Stage> Stages { get; }

        public ReadOnlyCollection<PropertyData> PropertyLibrary { get; }
        IReadOnlyList<PropertyData> IPropertyProject.PropertyLibrary => PropertyLibrary;
        public KeyedPropertyLibrary KeyedPropertyLibrary => _propertyLibrary;

        /// <summary>Raised when a property is added to or removed from the library.</summary>
        public event NotifyCollectionChangedEventHandler PropertyLibraryCollectionChanged;

        /// <summary>The properties applied somewhere in the model (the filter is set by the project).</summary>
        public ICollectionView UsedProperties => _usedProperties;

        public void addStage(Stage stage)
        {
            PreviewStageCollectionChange?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, stage, _stages.Count));
            _stages.Add(stage);
        }

        public PropertyData ExcavatedMaterialOb() => excavation_material;

        public PropertyData DummyPropOb() => dummy_prop;

        public List<PropertyData> GetPropertyList() => _propertyLibrary.ToList();

        /// <summary>Creates the default properties (when asked) and the library's views.</summary>
        protected void InitializeProperties(bool createDefaultProperties)
        {
            CreateDefaultProperties(createDefaultProperties);
            InitializeAllPropertyLibraries();
            InitializeUsedPropertyLibrary();
        }

        protected virtual void CreateDefaultProperties(bool createDefaultProperties) { }

        protected virtual void InitializeAllPropertyLibraries() { }

        protected virtual void InitializeUsedPropertyLibrary()
        {
            _usedProperties = CollectionViewSource.GetDefaultView(PropertyLibrary);
        }

        protected virtual void RefreshAllPropertyLibraries() { }

        /// <summary>A view of the library holding the properties that pass the filter.</summary>
        protected void InitPropDataLib(IEnumerable<PropertyData> library, ref CollectionViewSource viewSource, ref ICollectionView view, Predicate<object> filter)
        {
            viewSource = new CollectionViewSource { Source = library };
            view = viewSource.View;
            view.Filter = filter;
        }

        /// <summary>A view of the library holding the properties of the type.</summary>
        /// <param name="includeDerived">False: only properties of exactly that type.</param>
        protected void InitPropDataLib(IEnumerable<PropertyData> library, ref CollectionViewSource viewSource, ref ICollectionView view, Type type, bool includeDerived = true)
        {
            InitPropDataLib(library, ref viewSource, ref view, p => p != null && (includeDerived ? type.IsInstanceOfType(p) : p.GetType() == type));
        }

        public virtual bool AddPropertyData(PropertyData data)
        {
            if (_propertyLibrary.Contains(data.ID))
                return false;
            _propertyLibrary.Add(data);
            PropertyLibraryCollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, data));
            RefreshPropertyData();
            return true;
        }

        public virtual bool RemovePropertyData(PropertyData data)
        {
            if (!_propertyLibrary.ReadOnlyTryGetValue(data.ID, out PropertyData held))
                return false;
            _propertyLibrary.Remove(held);
            PropertyLibraryCollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, held));
            RefreshPropertyData();
            return true;
        }

        /// <summary>Empties the library.</summary>
        public virtual bool FlushPropertyData()
        {
            _propertyLibrary.Clear();
            PropertyLibraryCollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            RefreshPropertyData();
            return true;
        }

        /// <summary>Copies the values of data into the library's property of the same ID; adds data when there is none.</summary>
        public virtual bool UpdatePropertyData(PropertyData data)
        {
            if (!_propertyLibrary.ReadOnlyTryGetValue(data.ID, out PropertyData held))
                return AddPropertyData(data);
            if (!ReferenceEquals(held, data))
                held.copyFrom(data);
            RefreshPropertyData();
            return true;
        }

        public void ChangePropertyData(PropertyData data) => UpdatePropertyData(data);

        /// <summary>The values of the library's properties, held in oldUnit, into newUnit.</summary>
        public virtual void ConvertToUnit(Units oldUnit, Units newUnit)
        {
            foreach (PropertyData p in _propertyLibrary)
                p.ConvertToUnit(oldUnit, newUnit);
        }

        public void RefreshPropertyData()
        {
            RaisePropertyChanged("PropertyLibrary", _propertyLibrary, _propertyLibrary, null);
            RefreshAllPropertyLibraries();
        }

        /// <summary>Puts the library's properties of the list in the list's order, in the places they hold.</summary>
        public void UpdatePropertyDataViewOrder(IEnumerable<PropertyData> ordered)
        {
            var held = ordered.Where(p => _propertyLibrary.Contains(p.ID)).Select(p => _propertyLibrary.First(q => q.ID == p.ID)).ToList();
            var places = held.Select(p => _propertyLibrary.IndexOf(p)).OrderBy(i => i).ToList();
            foreach (PropertyData p in held)
                _propertyLibrary.Remove(p);
            for (int k = 0; k < held.Count; k++)
                _propertyLibrary.Insert(places[k], held[k]);
            RefreshAllPropertyLibraries();
        }

        public virtual bool IsMaterialUsed(PropertyData prop, Stage s) => false;

        public virtual List<string> GetApplicableRoles() => new List<string>();

        public virtual List<string> GetApplicableCuttingPlaneSpecialLayers() => new List<string>();

        public void SetDefaultProperty(PropertyData newDefault) => _defaultProperties[newDefault.GetType()] = newDefault;

        /// <summary>The default set for the type, else the library's first property of the type.</summary>
        public PropertyData GetDefaultProperty(Type propType) =>
            _defaultProperties.TryGetValue(propType, out PropertyData p) && _propertyLibrary.Contains(p)
                ? p : _propertyLibrary.FirstOrDefault(propType.IsInstanceOfType);

        public void SetLastSelectedProperty(PropertyData newDefault) => _lastSelectedProperties[newDefault.GetType()] = newDefault;

        /// <summary>The property last selected of the type, else the default one.</summary>
        public PropertyData GetLastSelectedProperty(Type propType) =>
            _lastSelectedProperties.TryGetValue(propType, out PropertyData p) && _propertyLibrary.Contains(p)
                ? p : GetDefaultProperty(propType);
    }
}
