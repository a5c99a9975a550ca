// The manufacturers' catalogues of grouted tiebacks and soil nails that the bolt editor picks from.
// The catalogue is what the host puts in Library (none is shipped here).
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using RFC.GenericViewModel;
using RFC.UserInterface;

namespace RFC.Manufacturer.SupportLibraries
{
    /// <summary>
    /// Helpers the anchor picker uses to tell whether a common type names a catalogue entry.
    /// </summary>
    public static class CommonTypesDefinitions
    {
        /// <summary>Stands for "no catalogue entry chosen".</summary>
        public const string NONE_SELECTED = "None Selected";

        /// <summary>
        /// True for null, empty or whitespace-only text and for the NONE_SELECTED marker. For
        /// example, "   " and "None Selected" both give true, so either counts as no choice.
        /// </summary>
        public static bool isEmptyValueOrEmptyStringOrNull(string value) => string.IsNullOrWhiteSpace(value) || value == NONE_SELECTED;
    }

    /// <summary>One anchor of a manufacturer's catalogue.</summary>
    public class GroutedTiebackSoilNailPropertiesLibraryTemplate
    {
        /// <summary>
        /// The key GetTemplate matches on, compared with == (ordinal and case-sensitive).
        /// </summary>
        public string GUID { get; set; }
        /// <summary>The bolt type it is for, as the bolt type's description reads ("Grouted Tieback" ...).</summary>
        public string BoltType { get; set; }
        /// <summary>
        /// The distinct values of this field become the manufacturer list, and anchors are filtered
        /// on it by exact equality.
        /// </summary>
        public string Manufacturer { get; set; }
        public string Type { get; set; }
        public string Designation { get; set; }
        /// <summary>Tensile capacity, as the catalogue gives it.</summary>
        public string Capacity { get; set; }
        /// <summary>
        /// The numeric capacity, unlike Capacity; resultingPlateCapacity returns it for the chosen
        /// anchor.
        /// </summary>
        public double PlateCapacity { get; set; }
    }

    /// <summary>The catalogue entries, found by GUID.</summary>
    public class GroutedTiebackSoilNailPropertiesCollection : List<GroutedTiebackSoilNailPropertiesLibraryTemplate>
    {
        /// <summary>The catalogue the program has.</summary>
        public static GroutedTiebackSoilNailPropertiesCollection Library { get; } = new GroutedTiebackSoilNailPropertiesCollection();

        /// <summary>
        /// A linear search that returns the first entry with an equal GUID, or null. With duplicate
        /// GUIDs, only the first can ever be found.
        /// </summary>
        public GroutedTiebackSoilNailPropertiesLibraryTemplate GetTemplate(string guid) => this.FirstOrDefault(t => t.GUID == guid);
    }

    /// <summary>A catalogue entry shown as a property (read only).</summary>
    public class GroutedTiebackSoilNailPropertyViewModel : PropertyChangedRaiser, IRFCProperty
    {
        private readonly GroutedTiebackSoilNailPropertiesLibraryTemplate _template;

        public GroutedTiebackSoilNailPropertyViewModel(GroutedTiebackSoilNailPropertiesLibraryTemplate template, GroutedTiebackSoilNailPropertiesCollection properties)
        {
            // A null template is replaced by an empty one, so the getters below give null strings
            // and 0 instead of throwing.
            _template = template ?? new GroutedTiebackSoilNailPropertiesLibraryTemplate();
        }

        public string GUID => _template.GUID;
        public string Type => _template.Type;
        public string Designation => _template.Designation;
        public string Capacity => _template.Capacity;
        public double PlateCapacity => _template.PlateCapacity;

        /// <summary>
        /// Adds four rows in this order and leaves GUID out. The members are getter-only, so the
        /// generated rows are read only because CanWrite is false.
        /// </summary>
        public virtual RFCPropertyTree buildTree(IStagedProject proj)
        {
            var tree = new RFCPropertyTree(this);
            tree.AddNodeToRoot(nameof(Type));
            tree.AddNodeToRoot(nameof(Designation));
            tree.AddNodeToRoot(nameof(Capacity));
            tree.AddNodeToRoot(nameof(PlateCapacity));
            return tree;
        }

        /// <summary>
        /// The text the anchor list box shows, such as "A - B" for Type "A" and Designation "B".
        /// </summary>
        public override string ToString() => $"{Type} - {Designation}";
    }

    /// <summary>
    /// Wraps a manufacturer name so the combo box shows ItemText through ToString.
    /// </summary>
    public class ManufacturerItem
    {
        public string ItemText { get; set; }
        public override string ToString() => ItemText;
    }

    /// <summary>Picks an anchor: a manufacturer, then one of its anchors (the one of the bolt's common type to start with).</summary>
    public class GroutedTiebackSoilNailManufacturerLibraryViewModel : ViewModelBase
    {
        /// <summary>
        /// Null when no usable type was given. SetCurrentAnchorFromCommonType looks this value up
        /// as a GUID.
        /// </summary>
        protected readonly string common_type;
        /// <summary>
        /// The shared static catalogue, so every instance reads the same list.
        /// </summary>
        protected readonly GroutedTiebackSoilNailPropertiesCollection propertyCol = GroutedTiebackSoilNailPropertiesCollection.Library;
        private ManufacturerItem _selectedManufacturer;
        private GroutedTiebackSoilNailPropertyViewModel _currentAnchor;

        /// <param name="editable">whether the catalogue may be edited through this view (it is shown read only)</param>
        public GroutedTiebackSoilNailManufacturerLibraryViewModel(IStagedProject proj, bool editable, string commonType, string manufacturer, string type)
        {
            common_type = CommonTypesDefinitions.isEmptyValueOrEmptyStringOrNull(commonType) ? null : commonType;
            Manufacturers = propertyCol.Select(t => t.Manufacturer).Distinct().Select(m => new ManufacturerItem { ItemText = m }).ToList();
            // Runs before the manufacturer is chosen, so the setter can keep this anchor if its
            // manufacturer's list holds its GUID.
            SetCurrentAnchorFromCommonType();
            // The anchor's own manufacturer takes precedence over the manufacturer argument. For
            // example, if common type "G1" is an entry of manufacturer "M2", then "M2" is chosen
            // whatever was passed in.
            string start = _currentAnchor != null ? propertyCol.GetTemplate(_currentAnchor.GUID)?.Manufacturer : manufacturer;
            // Falls back to the first manufacturer; with an empty catalogue this is null and
            // Anchors stays empty.
            SelectedManufacturer = Manufacturers.FirstOrDefault(m => m.ItemText == start) ?? Manufacturers.FirstOrDefault();
        }

        public List<ManufacturerItem> Manufacturers { get; }

        public ManufacturerItem SelectedManufacturer
        {
            get => _selectedManufacturer;
            set
            {
                _selectedManufacturer = value;
                // Rebuilt as new view models on every change. A null selection matches only
                // entries whose Manufacturer is null.
                Anchors = propertyCol.Where(t => t.Manufacturer == value?.ItemText).Select(t => new GroutedTiebackSoilNailPropertyViewModel(t, propertyCol)).ToList();
                // Keeps the current anchor when its GUID is among the new anchors; otherwise takes
                // the first one, which is null when there are none.
                if (CurrentAnchor == null || Anchors.All(a => a.GUID != CurrentAnchor.GUID))
                    CurrentAnchor = Anchors.FirstOrDefault();
                NotifyPropertyChanged();
                // Raised by hand because Anchors has a private setter that raises nothing.
                NotifyPropertyChanged(nameof(Anchors));
            }
        }

        public List<GroutedTiebackSoilNailPropertyViewModel> Anchors { get; private set; } = new List<GroutedTiebackSoilNailPropertyViewModel>();

        public GroutedTiebackSoilNailPropertyViewModel CurrentAnchor
        {
            get => _currentAnchor;
            set
            {
                _currentAnchor = value;
                NotifyPropertyChanged();
            }
        }

        /// <summary>The chosen anchor's catalogue values.</summary>
        public GroutedTiebackSoilNailPropertyViewModel CurrentGroutedTieback => CurrentAnchor;

        /// <summary>
        /// 0 while no anchor is chosen.
        /// </summary>
        public double resultingPlateCapacity => CurrentAnchor?.PlateCapacity ?? 0;

        /// <summary>
        /// Leaves CurrentAnchor untouched when no entry has the common type as its GUID.
        /// </summary>
        protected virtual void SetCurrentAnchorFromCommonType()
        {
            var template = common_type == null ? null : propertyCol.GetTemplate(common_type);
            if (template != null)
                CurrentAnchor = new GroutedTiebackSoilNailPropertyViewModel(template, propertyCol);
        }
    }

    /// <summary>The bolt types that have catalogue entries.</summary>
    public class EnabledManufacturersCollection
    {
        /// <summary>Makes sure the catalogue is there before it is read (it is held in memory).</summary>
        public static void InitializeLibrary() { }

        /// <summary>
        /// The distinct BoltType values in first-seen order, collected into a list now rather than
        /// read lazily.
        /// </summary>
        public IEnumerable<string> GetCommonTypesEnabled() => GroutedTiebackSoilNailPropertiesCollection.Library.Select(t => t.BoltType).Distinct().ToList();
    }

    /// <summary>The catalogue window: manufacturer, then anchor; OK needs an anchor.</summary>
    public class ManufacturerLibraryWindow : ModelessWindow
    {
        private readonly GroutedTiebackSoilNailManufacturerLibraryViewModel _vm;

        public ManufacturerLibraryWindow(Window parent, string title, GroutedTiebackSoilNailManufacturerLibraryViewModel vm, int width) : base(parent, true)
        {
            _vm = vm;
            Title = title;
            Width = width;
            // The width is fixed by the caller and the height follows the content.
            SizeToContent = SizeToContent.Height;
            // Lets the bindings below, which set no Source, resolve against the view model.
            DataContext = vm;
            var manufacturers = new ComboBox { Margin = new Thickness(4) };
            manufacturers.SetBinding(ItemsControl.ItemsSourceProperty, new Binding(nameof(vm.Manufacturers)));
            // Two-way binding, so picking a manufacturer runs the SelectedManufacturer setter,
            // which rebuilds Anchors.
            manufacturers.SetBinding(System.Windows.Controls.Primitives.Selector.SelectedItemProperty, new Binding(nameof(vm.SelectedManufacturer)) { Mode = BindingMode.TwoWay });
            var anchors = new ListBox { Height = 200, Margin = new Thickness(4) };
            anchors.SetBinding(ItemsControl.ItemsSourceProperty, new Binding(nameof(vm.Anchors)));
            anchors.SetBinding(System.Windows.Controls.Primitives.Selector.SelectedItemProperty, new Binding(nameof(vm.CurrentAnchor)) { Mode = BindingMode.TwoWay });
            var rows = new StackPanel { Children = { DialogParts.Row("Manufacturer:", manufacturers), anchors } };
            Content = DialogParts.Body(rows, DialogParts.OkCancel(this));
        }

        /// <summary>
        /// Blocks acceptance while no anchor is chosen: it shows a message and returns false.
        /// </summary>
        public override bool ValidateParameters()
        {
            if (_vm.CurrentAnchor != null)
                return true;
            MessageBox.Show(this, "Choose an anchor from the catalogue.", Title);
            return false;
        }
    }
}
