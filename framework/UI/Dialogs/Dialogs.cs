// The small dialogs of the maker's framework that 002 opens: plain WPF windows built in code.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using devDept.Geometry;
using RFC.GenericViewModel;
using RFC.UserInterface;

namespace RFC
{
    /// <summary>Helpers building the plain dialogs: a labelled row, OK/Cancel, a text box bound to a member.</summary>
    public static class DialogParts
    {
        /// <summary>
        /// Builds the right-aligned button strip that every dialog here puts at its bottom. OK is
        /// the default button, so Enter presses it, and Cancel is the cancel button, so Esc presses
        /// it. With showCancel false only OK is shown, which is how NotificationWindow gets a lone
        /// OK.
        /// </summary>
        public static StackPanel OkCancel(ModelessWindow window, bool showCancel = true)
        {
            var ok = new Button { Content = "OK", Width = 75, Margin = new Thickness(4), IsDefault = true };
            // The buttons only forward their clicks; what OK and Cancel then do is left to the
            // window's own handlers.
            ok.Click += window.okayButtonHandler;
            var panel = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right, Children = { ok } };
            if (showCancel)
            {
                var cancel = new Button { Content = "Cancel", Width = 75, Margin = new Thickness(4), IsCancel = true };
                cancel.Click += window.cancelButtonHandler;
                panel.Children.Add(cancel);
            }
            return panel;
        }

        /// <summary>
        /// A fixed 160-wide label docked left keeps every editor in a dialog starting at the same
        /// x. The editor is added last, so it fills the rest of the row, as a DockPanel's last
        /// child does by default.
        /// </summary>
        public static DockPanel Row(string label, UIElement editor)
        {
            var text = new TextBlock { Text = label, Width = 160, VerticalAlignment = VerticalAlignment.Center };
            DockPanel.SetDock(text, Dock.Left);
            return new DockPanel { Margin = new Thickness(4), Children = { text, editor } };
        }

        /// <summary>
        /// Binds the box two-way to the member named by path on source. With
        /// UpdateSourceTrigger.LostFocus, the member is written only when the box loses focus, not
        /// on each keystroke. ValidatesOnExceptions marks the box invalid when conversion or the
        /// setter throws, for example typing "abc" for RowsToAppendWindow's int Number. In that
        /// case the member keeps its last good value.
        /// </summary>
        public static TextBox Bound(object source, string path)
        {
            var box = new ValidatedTextBox();
            box.SetBinding(TextBox.TextProperty, new Binding(path) { Source = source, Mode = BindingMode.TwoWay, ValidatesOnExceptions = true, UpdateSourceTrigger = UpdateSourceTrigger.LostFocus });
            return box;
        }

        /// <summary>
        /// The buttons are added before the content and docked to the bottom. The content, as the
        /// last child, then fills the space left above them; reversing the order would let the
        /// content take the whole panel.
        /// </summary>
        public static DockPanel Body(UIElement content, StackPanel buttons)
        {
            DockPanel.SetDock(buttons, Dock.Bottom);
            return new DockPanel { Margin = new Thickness(6), Children = { buttons, content } };
        }
    }

    /// <summary>Edits a list of points in a table (X, Y, Z in the project's length unit).</summary>
    public class EditCoordinatesWindow : ModelessWindow
    {
        /// <summary>A row of the table.</summary>
        public class PointRow
        {
            public double X { get; set; }
            public double Y { get; set; }
            public double Z { get; set; }
        }

        /// <summary>
        /// Holds copies of the points, so editing the table leaves the caller's list untouched
        /// until it reads GetFinalPoints.
        /// </summary>
        private readonly ObservableCollection<PointRow> _rows;

        public EditCoordinatesWindow(List<Point3D> points, Units units)
        {
            Title = "Edit Coordinates";
            Width = 420;
            Height = 360;
            _rows = new ObservableCollection<PointRow>(points.Select(p => new PointRow { X = p.X, Y = p.Y, Z = p.Z }));
            // Without units, the headers read "X ()", "Y ()" and "Z ()".
            string unit = units?.length() ?? "";
            // Rows added by the user start at 0, 0, 0, because PointRow's doubles default to zero.
            var grid = new RFCDataGrid { ItemsSource = _rows, AutoGenerateColumns = false, CanUserAddRows = true, CanUserDeleteRows = true };
            foreach (string c in new[] { "X", "Y", "Z" })
                grid.Columns.Add(new DataGridTextColumn { Header = string.Format("{0} ({1})", c, unit), Binding = new Binding(c), Width = new DataGridLength(1, DataGridLengthUnitType.Star) });
            Content = DialogParts.Body(grid, DialogParts.OkCancel(this));
        }

        /// <summary>
        /// Returns new points in table order, including rows the user added and leaving out rows
        /// they deleted.
        /// </summary>
        public List<Point3D> GetFinalPoints() => _rows.Select(r => new Point3D(r.X, r.Y, r.Z)).ToList();
    }

    /// <summary>Asks how many rows to append.</summary>
    public class RowsToAppendWindow : ModelessWindow
    {
        public RowsToAppendWindow(Window parent) : base(parent, true)
        {
            Title = "Append Rows";
            SizeToContent = SizeToContent.WidthAndHeight;
            ResizeMode = ResizeMode.NoResize;
            // The text box edits this window's own Number through DialogParts.Bound.
            Content = DialogParts.Body(DialogParts.Row("Number of rows to append:", DialogParts.Bound(this, nameof(Number))), DialogParts.OkCancel(this));
        }

        public int Number { get; set; } = 1;

        /// <summary>
        /// Zero is accepted and negatives are refused. Text that doesn't convert never reaches
        /// Number, so the last valid value is what gets checked.
        /// </summary>
        public override bool ValidateParameters() => Number >= 0;
    }

    /// <summary>A message shown at a point of the screen.</summary>
    public class NotificationWindow : ModelessWindow
    {
        /// <summary>
        /// The window's top-left corner is placed at screenPoint. With showOk false the button
        /// strip is an empty panel, so showCancel only matters when showOk is true.
        /// </summary>
        public NotificationWindow(Point screenPoint, string message, Window parent, string title, bool showCancel, bool topmost, bool showOk) : base(parent, false)
        {
            Title = title;
            Topmost = topmost;
            WindowStartupLocation = WindowStartupLocation.Manual;
            Left = screenPoint.X;
            Top = screenPoint.Y;
            SizeToContent = SizeToContent.WidthAndHeight;
            ResizeMode = ResizeMode.NoResize;
            var buttons = showOk ? DialogParts.OkCancel(this, showCancel) : new StackPanel();
            Content = DialogParts.Body(new TextBlock { Text = message, TextWrapping = TextWrapping.Wrap, MaxWidth = 360, Margin = new Thickness(6) }, buttons);
        }
    }

    /// <summary>Picks the stages from which a boundary condition applies and at which it is removed.</summary>
    public class StagingWindow : ModelessWindow
    {
        /// <summary>
        /// Both lists show stages by Name. The removal list has the same stages in the same order
        /// plus neverRemoved at the end, and ValidateParameters depends on that alignment.
        /// </summary>
        private readonly ComboBox _start = new ComboBox { DisplayMemberPath = nameof(Stage.Name) };
        private readonly ComboBox _end = new ComboBox { DisplayMemberPath = nameof(Stage.Name) };

        /// <param name="neverRemoved">the stage standing for "not removed" in the removal list</param>
        public StagingWindow(Window parent, IStagedProject proj, BoundaryApplicationDuration duration, Stage neverRemoved) : base(parent, true)
        {
            Title = "Staging";
            SizeToContent = SizeToContent.WidthAndHeight;
            ResizeMode = ResizeMode.NoResize;
            duration_ = duration;
            // Stages are copied once into a list, so both combo boxes share one order.
            List<Stage> stages = proj.Stages.ToList();
            _start.ItemsSource = stages;
            _end.ItemsSource = stages.Concat(new[] { neverRemoved }).ToList();
            // The duration's own stages are preselected when they are in the project. Otherwise
            // the first stage is chosen for install and neverRemoved for removal.
            _start.SelectedItem = stages.Contains(duration.InstallationStage) ? duration.InstallationStage : stages.FirstOrDefault();
            _end.SelectedItem = stages.Contains(duration.RemovalStage) ? duration.RemovalStage : neverRemoved;
            var rows = new StackPanel { Children = { DialogParts.Row("Install stage:", _start), DialogParts.Row("Remove stage:", _end) } };
            Content = DialogParts.Body(rows, DialogParts.OkCancel(this));
        }

        /// <summary>The chosen duration (after Okay).</summary>
        public BoundaryApplicationDuration duration_ { get; private set; }

        /// <summary>
        /// Compares positions rather than stages. With stages A, B, C, the removal list is A, B, C,
        /// neverRemoved. Install B (index 1) with removal B (index 1) is refused, since 1 &lt; 3
        /// and 1 &lt;= 1. Removal neverRemoved (index 3) is never below the count minus one, so it
        /// passes with any install stage.
        /// </summary>
        public override bool ValidateParameters()
        {
            var start = _start.SelectedItem as Stage;
            var end = _end.SelectedItem as Stage;
            if (start == null || end == null || (_end.SelectedIndex < _end.Items.Count - 1 && _end.SelectedIndex <= _start.SelectedIndex))
            {
                MessageBox.Show(this, "The removal stage must come after the install stage.", Title);
                return false;
            }
            // duration_ is replaced only when validation passes. A refused attempt leaves the
            // duration given to the constructor.
            duration_ = new BoundaryApplicationDuration(start, end);
            return true;
        }
    }

    /// <summary>The view model of the orientation dialog: a direction by trend and plunge or by vector.</summary>
    public class OrientationWindowViewModel : ViewModelBase
    {
        public OrientationWindowViewModel(LinearDirection direction)
        {
            Direction = direction;
        }

        public LinearDirection Direction { get; }
    }

    /// <summary>Edits a direction: by trend and plunge (degrees) or as a vector.</summary>
    public class OrientationWindow : ModelessWindow
    {
        public OrientationWindow(Window parent, OrientationWindowViewModel vm) : base(parent, true)
        {
            Title = "Orientation";
            SizeToContent = SizeToContent.WidthAndHeight;
            ResizeMode = ResizeMode.NoResize;
            DataContext = vm;
            LinearDirection d = vm.Direction;
            // A load's kinds of direction: by trend and plunge it is its base vector.
            var type = new ComboBox { ItemsSource = Enum.GetValues(typeof(LinearDirectionType)).Cast<LinearDirectionType>().Where(t => t != LinearDirectionType.TrendPlunge) };
            // The selected kind is written straight into the LinearDirection held by the view
            // model, not into a copy.
            type.SetBinding(System.Windows.Controls.Primitives.Selector.SelectedItemProperty, new Binding(nameof(LinearDirection.DirectionType)) { Source = d, Mode = BindingMode.TwoWay });
            // All five value boxes are shown whatever kind is chosen. Each writes into
            // vm.Direction as soon as it loses focus.
            var rows = new StackPanel
            {
                Children =
                {
                    DialogParts.Row("Defined by:", type),
                    DialogParts.Row("Trend (deg):", DialogParts.Bound(d, nameof(LinearDirection.DegTrend))),
                    DialogParts.Row("Plunge (deg):", DialogParts.Bound(d, nameof(LinearDirection.DegPlunge))),
                    DialogParts.Row("X:", DialogParts.Bound(d, nameof(LinearDirection.X))),
                    DialogParts.Row("Y:", DialogParts.Bound(d, nameof(LinearDirection.Y))),
                    DialogParts.Row("Z:", DialogParts.Bound(d, nameof(LinearDirection.Z)))
                }
            };
            Content = DialogParts.Body(rows, DialogParts.OkCancel(this));
        }
    }

    /// <summary>The range a DisplayProperty allows a member ("[a,b]", "(a,inf)" …); no range: any number.</summary>
    public class RFCDoubleValidation
    {
        private readonly double _min = double.NegativeInfinity;
        private readonly double _max = double.PositiveInfinity;

        /// <summary>
        /// Blank or null text leaves the range unbounded both ways. Otherwise the first and last
        /// characters, the brackets, are dropped and the rest is split on the comma. For example,
        /// "[0,90]" gives "0" and "90", so the range is min 0 and max 90. Whether a bracket is open
        /// or closed is not kept here.
        /// </summary>
        public RFCDoubleValidation(string rangeString, PropertyInfo property)
        {
            if (string.IsNullOrWhiteSpace(rangeString))
                return;
            string r = rangeString.Trim();
            string[] ends = r.Substring(1, r.Length - 2).Split(',');
            _min = RFCPropertyValidator.ParseRangeEnd(ends[0]);
            _max = RFCPropertyValidator.ParseRangeEnd(ends[1]);
        }

        /// <summary>
        /// Negative infinity when the range has no lower end.
        /// </summary>
        public double getMinValue() => _min;

        /// <summary>
        /// Positive infinity when the range has no upper end.
        /// </summary>
        public double getMaxValue() => _max;
    }

    /// <summary>Edits a copy (backupStats) of a statistical variable: its distribution, mean, standard deviation and relative limits.</summary>
    public class StatsVariableDefinitionViewModel : ViewModelBase
    {
        /// <summary>
        /// Works on a copy of stats, so every edit made through this view model lands in
        /// backupStats. The caller reads backupStats to take the edits.
        /// </summary>
        public StatsVariableDefinitionViewModel(StatsDistribution stats, bool relative)
        {
            backupStats = new StatsDistribution(stats);
            IsRelative = relative;
        }

        public StatsDistribution backupStats { get; }

        /// <summary>Whether the limits are given relative to the mean.</summary>
        public bool IsRelative { get; }

        /// <summary>
        /// Each setter writes into the copy and raises its own change notice, so bound controls
        /// stay in step.
        /// </summary>
        public StatsDistribution.StatsDistributionType Distribution
        {
            get => backupStats.dist;
            set { backupStats.dist = value; NotifyPropertyChanged(); }
        }

        public double Mean
        {
            get => backupStats.mean;
            set { backupStats.mean = value; NotifyPropertyChanged(); }
        }

        public double StandardDeviation
        {
            get => backupStats.stdv;
            set { backupStats.stdv = value; NotifyPropertyChanged(); }
        }

        public double RelativeMinimum
        {
            get => backupStats.relative_min;
            set { backupStats.relative_min = value; NotifyPropertyChanged(); }
        }

        public double RelativeMaximum
        {
            get => backupStats.relative_max;
            set { backupStats.relative_max = value; NotifyPropertyChanged(); }
        }
    }

    /// <summary>The statistical variable dialog, opened at a point of the screen (or centred).</summary>
    public class StatsVariableDefinitionWindow : ModelessWindow
    {
        /// <summary>
        /// When targetPoint is given, the window's top-left is set to that point; otherwise
        /// placement is left to the base window.
        /// </summary>
        public StatsVariableDefinitionWindow(Window parent, StatsVariableDefinitionViewModel vm, Point? targetPoint) : base(parent, targetPoint == null)
        {
            Title = "Statistics";
            SizeToContent = SizeToContent.WidthAndHeight;
            ResizeMode = ResizeMode.NoResize;
            if (targetPoint != null)
            {
                WindowStartupLocation = WindowStartupLocation.Manual;
                Left = targetPoint.Value.X;
                Top = targetPoint.Value.Y;
            }
            DataContext = vm;
            // Enum.GetValues gives one entry per named member, so two names sharing a value would
            // both appear. Distinct drops such repeats, because boxed enums compare by value.
            var dist = new ComboBox { ItemsSource = Enum.GetValues(typeof(StatsDistribution.StatsDistributionType)).Cast<object>().Distinct().ToList() };
            dist.SetBinding(System.Windows.Controls.Primitives.Selector.SelectedItemProperty, new Binding(nameof(vm.Distribution)) { Source = vm, Mode = BindingMode.TwoWay });
            // With IsRelative the limit labels read "Relative minimum" and "Relative maximum";
            // either way they edit the same two members.
            string limits = vm.IsRelative ? "Relative " : "";
            var rows = new StackPanel
            {
                Children =
                {
                    DialogParts.Row("Distribution:", dist),
                    DialogParts.Row("Mean:", DialogParts.Bound(vm, nameof(vm.Mean))),
                    DialogParts.Row("Standard deviation:", DialogParts.Bound(vm, nameof(vm.StandardDeviation))),
                    DialogParts.Row(limits + "minimum:", DialogParts.Bound(vm, nameof(vm.RelativeMinimum))),
                    DialogParts.Row(limits + "maximum:", DialogParts.Bound(vm, nameof(vm.RelativeMaximum)))
                }
            };
            Content = DialogParts.Body(rows, DialogParts.OkCancel(this));
        }
    }

    /// <summary>Lists the user-defined support functions: add, rename, delete, and pick one.</summary>
    public class UserDefinedSupportWindow : ModelessWindow
    {
        /// <summary>
        /// This is the caller's own collection, so Add and Delete change it at once, not only on
        /// OK.
        /// </summary>
        private readonly ObservableCollection<UserDefSupport.UserDefinedSupport> _functions;
        private readonly ListBox _list = new ListBox { DisplayMemberPath = nameof(UserDefSupport.UserDefinedSupport.Name), MinHeight = 160 };

        public UserDefinedSupportWindow(Window parent, ObservableCollection<UserDefSupport.UserDefinedSupport> functions, string selectedID, Units units, bool edit) : base(parent, true)
        {
            Title = edit ? "Edit User Defined Support" : "User Defined Support";
            Width = 360;
            SizeToContent = SizeToContent.Height;
            _functions = functions;
            _list.ItemsSource = functions;
            // Preselects the function whose UUID matches selectedID, else the first one; an empty
            // collection leaves nothing selected.
            _list.SelectedItem = functions.FirstOrDefault(f => f.UUID == selectedID) ?? functions.FirstOrDefault();
            var name = new TextBox();
            // The name box edits the selected function's Name on every keystroke, and follows the
            // selection as it changes.
            name.SetBinding(TextBox.TextProperty, new Binding("SelectedItem." + nameof(UserDefSupport.UserDefinedSupport.Name)) { Source = _list, Mode = BindingMode.TwoWay, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });
            var add = new Button { Content = "Add", Margin = new Thickness(2) };
            var delete = new Button { Content = "Delete", Margin = new Thickness(2) };
            add.Click += (s, e) =>
            {
                // A new function is named from the current count, so with two functions it becomes
                // "Support 3". It gets a fresh GUID as its UUID and is selected at once.
                var f = new UserDefSupport.UserDefinedSupport { Name = "Support " + (functions.Count + 1), UUID = Guid.NewGuid().ToString() };
                functions.Add(f);
                _list.SelectedItem = f;
            };
            delete.Click += (s, e) => { if (_list.SelectedItem is UserDefSupport.UserDefinedSupport f) functions.Remove(f); };
            var rows = new StackPanel { Children = { _list, DialogParts.Row("Name:", name), new StackPanel { Orientation = Orientation.Horizontal, Children = { add, delete } } } };
            Content = DialogParts.Body(rows, DialogParts.OkCancel(this));
        }

        /// <summary>The ID of the picked function ("" for none).</summary>
        public string SelectedFunctionID => (_list.SelectedItem as UserDefSupport.UserDefinedSupport)?.UUID ?? "";

        /// <summary>
        /// OK is refused until a function is selected; with an empty list the user must add one
        /// first.
        /// </summary>
        public override bool ValidateParameters()
        {
            if (_list.SelectedItem == null)
            {
                MessageBox.Show(this, "Select a support function.", Title);
                return false;
            }
            return true;
        }
    }
}
