/*
 * Edits cloned copies of a property library in a modeless dialog whose layout is built in code.
 * The constructor clones the library into PropertyList, records the IDs in use, creates any hosted
 * user controls and shows the selection. Each selection change runs ShowSelected, which
 * re-initialises every hosted view model with the selected property and then calls ShowGrid.
 * ShowGrid regenerates the rows from the property's full tree and turns each row into a label and
 * a typed editor bound to the row's Value. The generator gets ShowSelected as its regenerate
 * callback, and IRegeneratingPropertyGridHandler view models get ShowGrid.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using RFC.GenericViewModel;
using RFC.UserInterface;

namespace RFC
{
    /// <summary>
    /// The editor of a project's library of one kind of property: the list of properties (copies of the
    /// library's, so Cancel changes nothing), Add (through addNewHandler) / Copy / Delete (not for properties in
    /// use; with none left, Add hands on the one first shown), and for the selected property a grid generated
    /// from its property tree (and its tabs' trees), with the application's sub-dialog launcher, plus the user
    /// control of the kind with its view model, both shown again when a resetting member changes. Okay checks the
    /// ranges of every property and the control's own checks;
    /// the caller then reads PropertyList and selectedProp.
    /// </summary>
    public class GenericPropertyWindow : ModelessWindow
    {
        private readonly IStagedProject _project;
        private readonly bool _isReadOnly;
        private readonly bool _allowEmptyList;
        /// <summary>
        /// IDs of the properties the model uses, taken once at construction; DeleteSelected refuses
        /// these.
        /// </summary>
        private readonly HashSet<string> _usedIDs;
        /// <summary>
        /// Node names mapped to the user-control type that stands in for their rows; ShowGrid hands
        /// these names to the generator as excluded.
        /// </summary>
        private readonly Dictionary<string, Type> _boundUserControls;
        /// <summary>
        /// Each hosted view with its view model (null when the map has none for its type), in
        /// creation order, which is also the order of validation.
        /// </summary>
        private readonly List<(FrameworkElement view, ViewModelBase vm)> _userControls = new List<(FrameworkElement, ViewModelBase)>();
        private readonly ListBox _list = new ListBox { MinWidth = 160 };
        private readonly StackPanel _grid = new StackPanel { Margin = new Thickness(6) };
        private readonly StackPanel _userControlPanel = new StackPanel();
        private readonly TextBlock _note = new TextBlock { TextWrapping = TextWrapping.Wrap, Margin = new Thickness(6), Visibility = Visibility.Collapsed };
        private readonly Button _statisticsButton = new Button { Content = "Statistics...", Margin = new Thickness(2), Visibility = Visibility.Collapsed };
        private readonly Button _customButton = new Button { Margin = new Thickness(2), Visibility = Visibility.Collapsed };
        private Action _customAction;
        /// <summary>
        /// Captured once from the first selection; it keeps referring to that clone as last edited,
        /// even after it is removed from the list.
        /// </summary>
        private readonly PropertyData _addTemplate;

        public GenericPropertyWindow(Window parent, IStagedProject proj, ICollectionView library, Type propertyType, PropertyData specificProperty,
            IEnumerable usedProperties, bool isReadOnly, bool allowEmptyList, Dictionary<Type, ViewModelBase> userControlVMs, Type userControlType,
            bool isSingleProperty, double width, double height, bool isResizable)
            : this(parent, proj, library, propertyType, null, specificProperty, usedProperties, isReadOnly, allowEmptyList, userControlVMs, isSingleProperty, width, height, isResizable)
        {
            // The chained constructor showed the selected property; it is shown again with the control added.
            if (userControlType != null)
            {
                // The chained call passes a null bound-control map, so this is the window's only
                // hosted control; its view model comes from userControlVMs.
                AddUserControl(userControlType, userControlVMs);
                ShowSelected();
            }
        }

        /// <param name="propertyNamesToBoundUserControls">tree nodes shown by a user control (of the map userControlVMs) instead of their grid rows</param>
        public GenericPropertyWindow(Window parent, IStagedProject proj, ICollectionView library, Type propertyType,
            Dictionary<string, Type> propertyNamesToBoundUserControls, PropertyData specificProperty, IEnumerable usedProperties,
            bool isReadOnly, bool allowEmptyList, Dictionary<Type, ViewModelBase> userControlVMs, bool isSingleProperty,
            double width, double height, bool isResizable)
            : base(parent, true)
        {
            _project = proj;
            PropertyType = propertyType;
            _isReadOnly = isReadOnly;
            _allowEmptyList = allowEmptyList;
            // Only PropertyData items count, a null argument gives an empty set, and duplicate IDs
            // collapse.
            _usedIDs = new HashSet<string>((usedProperties ?? new object[0]).OfType<PropertyData>().Select(p => p.ID));
            _boundUserControls = propertyNamesToBoundUserControls ?? new Dictionary<string, Type>();
            // Several node names may share one control type, which is then created only once.
            foreach (Type t in _boundUserControls.Values.Distinct())
                AddUserControl(t, userControlVMs);

            Width = width;
            Height = height;
            ResizeMode = isResizable ? ResizeMode.CanResize : ResizeMode.NoResize;

            // Each library item is cloned, so grid edits touch only the copies; non-PropertyData
            // items are dropped and a null library gives an empty list.
            SetNewPropertyList((library ?? (IEnumerable)new object[0]).OfType<PropertyData>().Select(p => (PropertyData)p.Clone()));
            _list.DisplayMemberPath = nameof(PropertyData.Name);
            _list.ItemsSource = PropertyList;
            // Attached only after the list is filled, so the selection made inside
            // SetNewPropertyList does not rebuild the grid; every later change does.
            _list.SelectionChanged += (s, e) => ShowSelected();
            // Picks the clone whose ID matches specificProperty, otherwise the first; with an
            // empty library this is null and the grid stays empty.
            selectedProp = PropertyList.FirstOrDefault(p => specificProperty != null && p.ID == specificProperty.ID) ?? PropertyList.FirstOrDefault();
            _addTemplate = selectedProp;

            Content = BuildLayout(isSingleProperty);
            // The selection may not change above (the list selects its first item on its own), so the property is shown here.
            ShowSelected();
        }

        /// <summary>Makes a new property from the selected one (the kind's add handler).</summary>
        public event Func<PropertyData, PropertyData> addNewHandler;

        /// <summary>Raised by the Statistics button.</summary>
        public event Action statisticsButtonEvent;

        public Type PropertyType { get; }

        /// <summary>The edited list of properties.</summary>
        public ObservableCollection<PropertyData> PropertyList { get; private set; }

        public PropertyData selectedProp
        {
            // The ListBox selection is the only record of the selected property; setting it to a
            // different item raises SelectionChanged and so rebuilds the grid.
            get => _list.SelectedItem as PropertyData;
            set => _list.SelectedItem = value;
        }

        public bool userControlContentVisible
        {
            get => _userControlPanel.Visibility == Visibility.Visible;
            set => _userControlPanel.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
        }

        public string noteContent
        {
            get => _note.Text;
            set => _note.Text = value;
        }

        public bool noteVisible
        {
            get => _note.Visibility == Visibility.Visible;
            set => _note.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
        }

        public bool ShowStatisticsButton
        {
            get => _statisticsButton.Visibility == Visibility.Visible;
            set => _statisticsButton.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>Replaces the edited list, keeping the selection by ID where it can.</summary>
        public void SetNewPropertyList(IEnumerable<PropertyData> properties)
        {
            // The ID is read before ItemsSource is replaced because the new items are different
            // objects. Example: a selected property with ID "a" leads to the new object with ID
            // "a" being selected; otherwise the first item is selected, or nothing for an empty
            // list.
            string selectedID = selectedProp?.ID;
            PropertyList = new ObservableCollection<PropertyData>(properties);
            _list.ItemsSource = PropertyList;
            selectedProp = PropertyList.FirstOrDefault(p => p.ID == selectedID) ?? PropertyList.FirstOrDefault();
        }

        /// <summary>Shows an extra button running the action.</summary>
        public void SetUseCustomButton(Action action, string text, string iconName, string toolTip)
        {
            // There is one custom button, so a later call replaces its action, text and tooltip;
            // the action runs on every click.
            _customAction = action;
            _customButton.Content = text;
            _customButton.ToolTip = toolTip;
            _customButton.Visibility = Visibility.Visible;
        }

        public override bool ValidateParameters()
        {
            // Checks run in order: the empty list, each property's full tree, then the hosted view
            // models; the first failure shows a message and returns false.
            if (!_allowEmptyList && PropertyList.Count == 0)
            {
                MessageBox.Show(this, "Define at least one property.", Title);
                return false;
            }
            foreach (PropertyData p in PropertyList)
            {
                // The tree is rebuilt here for each property rather than taken from the grid, so
                // properties that were never selected are checked too.
                if (!RFCPropertyValidator.CheckIsTreeValid(p, RFCPropertyTree.BuildFullTree(p, _project), out string error))
                {
                    // Selecting the failing property puts its grid on screen behind the message.
                    selectedProp = p;
                    MessageBox.Show(this, p.Name + ":\n" + error, Title);
                    return false;
                }
            }
            foreach (var uc in _userControls)
            {
                // Only view models implementing ICanValidateWithError are asked; a null view model
                // fails the type test and is skipped.
                if (uc.vm is ICanValidateWithError v && !v.ValidateParameters(out string error))
                {
                    MessageBox.Show(this, error, Title);
                    return false;
                }
            }
            return true;
        }

        private void AddUserControl(Type userControlType, Dictionary<Type, ViewModelBase> userControlVMs)
        {
            // The type needs a public parameterless constructor and must derive from
            // FrameworkElement; otherwise creation or the cast throws.
            var view = (FrameworkElement)Activator.CreateInstance(userControlType);
            ViewModelBase vm = null;
            // With no map or no entry, vm stays null and the view gets a null DataContext.
            userControlVMs?.TryGetValue(userControlType, out vm);
            view.DataContext = vm;
            // The view model gets ShowGrid rather than ShowSelected, so it can rebuild the rows
            // without being re-initialised itself.
            if (vm is IRegeneratingPropertyGridHandler r)
                r.RegenerateAction = ShowGrid;
            _userControls.Add((view, vm));
            _userControlPanel.Children.Add(view);
        }

        private UIElement BuildLayout(bool isSingleProperty)
        {
            var add = new Button { Content = "Add", Margin = new Thickness(2), IsEnabled = !_isReadOnly };
            var copy = new Button { Content = "Copy", Margin = new Thickness(2), IsEnabled = !_isReadOnly };
            var delete = new Button { Content = "Delete", Margin = new Thickness(2), IsEnabled = !_isReadOnly };
            // The source falls back from the selection to the first item and then to the
            // first-shown property. With no handler subscribed, Invoke yields null and AddProperty
            // does nothing.
            add.Click += (s, e) => AddProperty(addNewHandler?.Invoke(selectedProp ?? PropertyList.FirstOrDefault() ?? _addTemplate));
            // The clone gets a fresh ID and a unique name in AddProperty, so it never collides
            // with its source.
            copy.Click += (s, e) => { if (selectedProp != null) AddProperty((PropertyData)selectedProp.Clone()); };
            delete.Click += (s, e) => DeleteSelected();
            _statisticsButton.Click += (s, e) => statisticsButtonEvent?.Invoke();
            _customButton.Click += (s, e) => _customAction?.Invoke();

            var buttons = new WrapPanel();
            foreach (var b in new[] { add, copy, delete, _statisticsButton, _customButton })
                buttons.Children.Add(b);
            // In single-property mode the whole list column is collapsed, including Add, Copy and
            // Delete.
            var left = new DockPanel { Margin = new Thickness(6), Visibility = isSingleProperty ? Visibility.Collapsed : Visibility.Visible };
            // Docked children are added before _list, which as the last child fills the remaining
            // space.
            DockPanel.SetDock(buttons, Dock.Bottom);
            left.Children.Add(buttons);
            left.Children.Add(_list);

            var right = new DockPanel();
            DockPanel.SetDock(_note, Dock.Top);
            right.Children.Add(_note);
            // The generated rows and the hosted controls scroll together as one stack.
            var scroll = new ScrollViewer { VerticalScrollBarVisibility = ScrollBarVisibility.Auto, Content = new StackPanel { Children = { _grid, _userControlPanel } } };
            right.Children.Add(scroll);

            var bottom = DialogParts.OkCancel(this);

            var root = new DockPanel();
            DockPanel.SetDock(bottom, Dock.Bottom);
            DockPanel.SetDock(left, Dock.Left);
            // bottom is added first so it spans the full width; left then takes the left edge
            // above it and right fills the rest.
            root.Children.Add(bottom);
            root.Children.Add(left);
            root.Children.Add(right);
            return root;
        }

        private void AddProperty(PropertyData p)
        {
            if (p == null)
                return;
            // A fresh GUID means an added property is never in _usedIDs, so it can always be
            // deleted.
            p.ID = Guid.NewGuid().ToString();
            // An unnamed property is named after the property type, for example "Material", then
            // "Material 2" for the next one.
            p.Name = UniqueName(string.IsNullOrEmpty(p.Name) ? PropertyType.Name : p.Name);
            PropertyList.Add(p);
            selectedProp = p;
        }

        private string UniqueName(string name)
        {
            // Trailing digits and spaces are stripped to find the stem. If "Clay 3" is taken, the
            // candidates run "Clay 2", "Clay 3", "Clay 4" until one is free, so a free "Clay 2" is
            // used first. A name of only digits gives the empty stem and candidates " 2", " 3".
            string stem = name.TrimEnd('0', '1', '2', '3', '4', '5', '6', '7', '8', '9', ' ');
            string candidate = name;
            for (int i = 2; PropertyList.Any(p => p.Name == candidate); i++)
                candidate = stem + " " + i;
            return candidate;
        }

        private void DeleteSelected()
        {
            PropertyData p = selectedProp;
            if (p == null)
                return;
            if (_usedIDs.Contains(p.ID))
            {
                MessageBox.Show(this, p.Name + " is in use by the model and can't be deleted.", Title);
                return;
            }
            int index = PropertyList.IndexOf(p);
            PropertyList.Remove(p);
            // The selection stays at the same position. Deleting index 2 of 5 selects the new item
            // at index 2, deleting the last item selects the new last one, and an emptied list
            // selects nothing, which clears the grid.
            selectedProp = PropertyList.Count > 0 ? PropertyList[Math.Min(index, PropertyList.Count - 1)] : null;
        }

        private void ShowSelected()
        {
            // View models are initialised before the grid is built; a null selection is passed as
            // a one-element array holding null.
            foreach (var uc in _userControls)
                (uc.vm as IGeneratedUserControlViewModel)?.Initialize(new object[] { selectedProp });
            ShowGrid();
        }

        /// <summary>Builds the grid rows of the selected property.</summary>
        private void ShowGrid()
        {
            // Rows are rebuilt from scratch on every call, and the old row objects and their
            // bindings are dropped.
            _grid.Children.Clear();
            PropertyData p = selectedProp;
            if (p == null)
                return;
            // The running application's launcher is preferred; without an application, or when it
            // returns null, the base launcher is used. Passing ShowSelected as regenerate means a
            // resetting member or a closed sub dialog re-initialises the controls and rebuilds
            // every row.
            var generator = new RFCPropertyGenerator(p, _project?.GetUnits(), ShowSelected, RFCApp.CurrentRFCApp?.CreateSubDialogLauncher(_project?.GetUnits(), this, _project)
                ?? new RFCPropertySubDialogLauncher(_project?.GetUnits(), this, _project));
            // Excluded names lose only their own row; the generator still lists their subnodes, at
            // the parent's level.
            foreach (string name in _boundUserControls.Keys)
                generator.ExcludedProperties.Add(name);
            foreach (DataGridDisplayProperty row in generator.GenerateDataGrid(RFCPropertyTree.BuildFullTree(p, _project)))
                _grid.Children.Add(RowView(row));
        }

        private UIElement RowView(DataGridDisplayProperty row)
        {
            // Each level indents by 12 and shortens the label by the same amount, so editors line
            // up. At level 2 the margin is 24 and the label 196 wide, both ending at 220 as at
            // level 0.
            var panel = new DockPanel { Margin = new Thickness(12 * row.Level, 2, 0, 2) };
            var label = new TextBlock { Text = row.Header, Width = 220 - 12 * row.Level, VerticalAlignment = VerticalAlignment.Center, FontWeight = row.IsHeading ? FontWeights.Bold : FontWeights.Normal };
            DockPanel.SetDock(label, Dock.Left);
            panel.Children.Add(label);
            // Headings get a bold label and no editor.
            if (row.IsHeading)
                return panel;

            // ValidatesOnExceptions turns a parse or set exception from the row's Value setter
            // into a validation error on the editor.
            var binding = new Binding(nameof(DataGridDisplayProperty.Value)) { Source = row, Mode = row.IsReadOnly ? BindingMode.OneWay : BindingMode.TwoWay, ValidatesOnExceptions = true };
            FrameworkElement editor;
            if (row.IsBoolean)
            {
                // The checkbox is editable only when both the row and the window allow it.
                editor = new CheckBox { IsEnabled = !row.IsReadOnly && !_isReadOnly, VerticalAlignment = VerticalAlignment.Center };
                editor.SetBinding(System.Windows.Controls.Primitives.ToggleButton.IsCheckedProperty, binding);
            }
            else if (row.ListCombo != null)
            {
                // The items are the row's own value, and the selected value binds straight to the
                // owner member named by the attribute, bypassing Value; only the window's
                // read-only flag disables it.
                var combo = new ComboBox { ItemsSource = (IEnumerable)row.Value, DisplayMemberPath = row.ListCombo.displayMember, SelectedValuePath = row.ListCombo.valueMember, IsEnabled = !_isReadOnly };
                combo.SetBinding(System.Windows.Controls.Primitives.Selector.SelectedValueProperty, new Binding(row.ListCombo.propertyName) { Source = row.Owner, Mode = BindingMode.TwoWay });
                editor = combo;
            }
            else if (row.IsCombo)
            {
                var combo = new ComboBox { ItemsSource = row.ComboItems, IsEnabled = !row.IsReadOnly && !_isReadOnly };
                // The combo lists enum values and shows them through the shared description
                // template, while SelectedItem binds the value itself.
                combo.ItemTemplate = EnumTemplate;
                combo.SetBinding(System.Windows.Controls.Primitives.Selector.SelectedItemProperty, binding);
                editor = combo;
            }
            else
            {
                var box = new ValidatedTextBox { IsReadOnly = row.IsReadOnly || _isReadOnly };
                // Text reaches Value only when the box loses focus, so a half-typed number is not
                // parsed on each keystroke.
                binding.UpdateSourceTrigger = UpdateSourceTrigger.LostFocus;
                box.SetBinding(TextBox.TextProperty, binding);
                editor = box;
            }
            if (row.HasSubDialog)
            {
                // The button is docked right before the editor is added, so the editor fills the
                // space between the label and the button.
                var more = new Button { Content = "...", Width = 24, Margin = new Thickness(2, 0, 0, 0), Command = row.SubDialogCommand };
                DockPanel.SetDock(more, Dock.Right);
                panel.Children.Add(more);
            }
            panel.Children.Add(editor);
            return panel;
        }

        private static DataTemplate _enumTemplate;

        /// <summary>Shows an enum value by its description.</summary>
        private static DataTemplate EnumTemplate
        {
            get
            {
                // Created on first access and then reused by every enum combo of every window.
                if (_enumTemplate == null)
                {
                    var text = new FrameworkElementFactory(typeof(TextBlock));
                    // A binding with no path binds to the item itself, the enum value, which the
                    // converter turns into its description.
                    text.SetBinding(TextBlock.TextProperty, new Binding { Converter = new EnumDescriptionConverter() });
                    _enumTemplate = new DataTemplate { VisualTree = text };
                }
                return _enumTemplate;
            }
        }

        private class EnumDescriptionConverter : IValueConverter
        {
            /// <summary>
            /// Non-enum items fall back to ToString, and a null item gives null text.
            /// </summary>
            public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
                value is Enum e ? EnumViewConverter.GetEnumDescription(e) : value?.ToString();

            /// <summary>
            /// The template is display only, so nothing flows back.
            /// </summary>
            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => Binding.DoNothing;
        }
    }
}
