using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using RFC.UserInterface;

namespace RFC
{
    /// <summary>
    /// One row of a generated property grid: a member of an object named by a property tree node, its label
    /// (with units), its value (edited through reflection), the choices of an enum member and the sub dialog
    /// of a member that has one.
    /// </summary>
    public class DataGridDisplayProperty : INotifyPropertyChanged
    {
        private readonly Action _regenerate;
        private readonly RFCPropertySubDialogLauncher _launcher;
        private ICommand _subDialogCommand;

        public DataGridDisplayProperty(object owner, PropertyInfo property, string header, int level, bool isReadOnly, Action regenerate, RFCPropertySubDialogLauncher launcher)
        {
            Owner = owner;
            Property = property;
            Header = header;
            Level = level;
            IsReadOnly = isReadOnly || property == null || !property.CanWrite;
            _regenerate = regenerate;
            _launcher = launcher;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public object Owner { get; }
        public PropertyInfo Property { get; }
        public string Header { get; }

        /// <summary>The depth in the tree (0 for the top rows), for indenting.</summary>
        public int Level { get; }

        public bool IsReadOnly { get; }

        /// <summary>A heading row (a tree node naming no member of its owner).</summary>
        public bool IsHeading => Property == null;

        public bool IsBoolean => Property?.PropertyType == typeof(bool);

        public bool IsCombo => Property != null && Property.PropertyType.IsEnum;

        /// <summary>The choices of an enum member (the values; shown by their descriptions); a bolt property's type offers the bolt types it builds.</summary>
        public IList<object> ComboItems => !IsCombo ? null : Owner is BoltDataLE bolt && Property.Name == nameof(BoltDataLE.BoltType)
            ? bolt.DefaultBoltTypes().Cast<object>().ToList() : Enum.GetValues(Property.PropertyType).Cast<object>().ToList();

        public bool HasSubDialog => _launcher != null && Property?.GetCustomAttribute<SubDialogPropertyAttribute>() != null;

        /// <summary>Opens the member's sub dialog, then rebuilds the grid to show what it changed.</summary>
        public ICommand SubDialogCommand => _subDialogCommand ?? (_subDialogCommand = new RelayCommand(p => { _launcher.LaunchSubDialog(Property, Owner); _regenerate?.Invoke(); }, p => HasSubDialog));

        /// <summary>A member choosing one of a list of items (its value) by storing an item's value member in another member of the owner.</summary>
        public ListComboPropertyDataPropertyAttribute ListCombo => Property?.GetCustomAttribute<ListComboPropertyDataPropertyAttribute>();

        /// <summary>The member's value; text written to a number member is parsed in the current culture.</summary>
        public object Value
        {
            get => Property?.GetValue(Owner);
            set
            {
                if (IsReadOnly)
                    return;
                object v = value;
                if (v is string s && Property.PropertyType != typeof(string))
                    v = TypeDescriptor.GetConverter(Property.PropertyType).ConvertFromString(null, CultureInfo.CurrentCulture, s);
                Property.SetValue(Owner, v);
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Value)));
                if (Property.GetCustomAttribute<ResettingPropertyAttribute>() != null)
                    _regenerate?.Invoke();
            }
        }
    }

    /// <summary>
    /// Builds the rows of a property grid from a property tree: each node naming a member of its owner gives a
    /// row labelled by the member's DisplayProperty (with its unit); nodes of the silent tree only are shown
    /// when the generator's filter asks for them, HIDE_ALWAYS nodes never, READ_ONLY ones read only; an editor shows
    /// the subproperties of every node. A change of a resetting member calls regenerate.
    /// </summary>
    public class RFCPropertyGenerator
    {
        private readonly Action _regenerate;
        private readonly RFCPropertySubDialogLauncher _launcher;
        private readonly bool _showUnits;
        private readonly eRFCPropertyTreeFilters _filter;

        public RFCPropertyGenerator(IRFCProperty property, Units units, Action regenerate, RFCPropertySubDialogLauncher launcher,
            bool showUnits = true, eRFCPropertyTreeFilters filter = eRFCPropertyTreeFilters.FILTER_STANDARD)
        {
            Property = property;
            Units = units;
            _regenerate = regenerate;
            _launcher = launcher;
            _showUnits = showUnits;
            _filter = filter;
        }

        public IRFCProperty Property { get; }
        public Units Units { get; }

        /// <summary>The names of nodes whose row a hosted user control stands for; their subproperties keep their rows.</summary>
        public ICollection<string> ExcludedProperties { get; } = new HashSet<string>();

        public List<DataGridDisplayProperty> GenerateDataGrid(RFCPropertyTree tree)
        {
            var rows = new List<DataGridDisplayProperty>();
            Add(tree.GetRootNode(), 0, false, rows);
            return rows;
        }

        private void Add(RFCTreeNode node, int level, bool readOnly, List<DataGridDisplayProperty> rows)
        {
            foreach (RFCTreeNode child in node.Children)
            {
                eRFCPropertyTreeFilters flags = child.Filter?.Filters ?? 0;
                if ((flags & eRFCPropertyTreeFilters.HIDE_ALWAYS) != 0 || (child.Filter != null && !child.Filter.Passes(View)))
                    continue;
                bool childReadOnly = readOnly || (flags & (eRFCPropertyTreeFilters.READ_ONLY | eRFCPropertyTreeFilters.FILTER_READ_ONLY)) != 0;
                object owner = (child as RFCPropertyNode)?.Owner;
                PropertyInfo pi = child.Name != null ? owner?.GetType().GetProperty(child.Name) : null;
                string header = child.Name != null && ExcludedProperties.Contains(child.Name) ? null
                    : pi != null ? (_showUnits ? GetHeaderStringForNode(pi, Units) : DisplayName(pi)) : child.Name;
                if (header != null)
                    rows.Add(new DataGridDisplayProperty(owner, pi, header, level, childReadOnly, _regenerate, _launcher));
                Add(child, header != null ? level + 1 : level, childReadOnly, rows);
            }
        }

        /// <summary>The filters an editor shows: all but the silent tree's (unless asked for) and HIDE_ALWAYS.</summary>
        private eRFCPropertyTreeFilters View
        {
            get
            {
                eRFCPropertyTreeFilters all = Enum.GetValues(typeof(eRFCPropertyTreeFilters)).Cast<eRFCPropertyTreeFilters>().Aggregate((a, f) => a | f);
                return (all & ~(eRFCPropertyTreeFilters.SilentTreeFilter | eRFCPropertyTreeFilters.HIDE_ALWAYS)) | _filter;
            }
        }

        private static string DisplayName(PropertyInfo p) => p.GetCustomAttribute<DisplayPropertyAttribute>()?.displayString ?? p.Name;

        /// <summary>The member's label from its DisplayProperty, with its unit in brackets when it has one ("Cohesion (kPa)").</summary>
        public static string GetHeaderStringForNode(PropertyInfo p, Units units)
        {
            DisplayPropertyAttribute attr = p.GetCustomAttribute<DisplayPropertyAttribute>();
            if (attr == null)
                return p.Name;
            string unit = units != null && attr.unitType != Unit.UnitType.DIMENSIONLESS ? Units.GetUnitString(attr.unitType, units) : null;
            return string.IsNullOrEmpty(unit) ? attr.displayString : string.Format("{0} ({1})", attr.displayString, unit);
        }
    }

    /// <summary>The generator of a staged (3D) project's properties.</summary>
    public class RFC3DPropertyGenerator : RFCPropertyGenerator
    {
        public RFC3DPropertyGenerator(IRFCProperty property, Units units, Action regenerate, RFCPropertySubDialogLauncher launcher,
            IStagedProject project, bool showUnits, eRFCPropertyTreeFilters filter)
            : base(property, units, regenerate, launcher, showUnits, filter)
        {
            Project = project;
        }

        public IStagedProject Project { get; }
    }

    /// <summary>Opens the sub dialog of a member marked SubDialogProperty: the pick list of a Hoek-Brown input; a property kind derives its own for the others.</summary>
    public class RFCPropertySubDialogLauncher
    {
        protected Units _units;
        protected Window _parentWindow;
        protected IStagedProject _project;

        public RFCPropertySubDialogLauncher(Units units, Window parent, IStagedProject project)
        {
            _units = units;
            _parentWindow = parent;
            _project = project;
        }

        public virtual void LaunchSubDialog(PropertyInfo targetProperty, object subTreeRoot, Point? targetPoint = null)
        {
            if (targetProperty.GetCustomAttribute<SubDialogPropertyAttribute>()?.dialogName == "PickList")
                targetProperty.SetValue(subTreeRoot, BaseMaterialStrengthPropertySubDialogLauncher.PickListLaunch(targetProperty.Name, (double)targetProperty.GetValue(subTreeRoot), _parentWindow));
        }
    }

    /// <summary>A hosted view model that asks its window to rebuild the property grid.</summary>
    public interface IRegeneratingPropertyGridHandler
    {
        Action RegenerateAction { get; set; }
    }
}

namespace RFC.UserInterface
{
    /// <summary>Accepts whole numbers in the owner member's range ("[a,b]", "(a,inf)" …).</summary>
    public class IntRangedValidationRule : System.Windows.Controls.ValidationRule
    {
        private readonly string _range;

        public IntRangedValidationRule(string range, object owner)
        {
            _range = range;
        }

        public override System.Windows.Controls.ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            if (!int.TryParse(value?.ToString(), NumberStyles.Integer, cultureInfo ?? CultureInfo.CurrentCulture, out int v))
                return new System.Windows.Controls.ValidationResult(false, "Value must be a whole number.");
            return _range == null || RFCPropertyValidator.IsInRange(v, _range)
                ? System.Windows.Controls.ValidationResult.ValidResult
                : new System.Windows.Controls.ValidationResult(false, "Value must be in " + _range + ".");
        }
    }

    /// <summary>Accepts numbers in the owner member's range ("[a,b]", "(a,inf)" …).</summary>
    public class DoubleRangedValidationRule : System.Windows.Controls.ValidationRule
    {
        private readonly string _range;

        public DoubleRangedValidationRule(string range, object owner)
        {
            _range = range;
        }

        public override System.Windows.Controls.ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            if (!double.TryParse(value?.ToString(), NumberStyles.Float, cultureInfo ?? CultureInfo.CurrentCulture, out double v))
                return new System.Windows.Controls.ValidationResult(false, "Value must be a number.");
            return _range == null || RFCPropertyValidator.IsInRange(v, _range)
                ? System.Windows.Controls.ValidationResult.ValidResult
                : new System.Windows.Controls.ValidationResult(false, "Value must be in " + _range + ".");
        }
    }
}
