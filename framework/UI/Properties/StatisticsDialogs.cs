// The statistics dialog of a property list: for each property, the distributions of its statistical members.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using RFC.GenericViewModel;

namespace RFC
{
    /// <summary>What the statistics dialog works on: the properties to edit (copies are edited), those the model uses, and the title.</summary>
    public class StatisticsPropertyUCVM_Settings
    {
        public StatisticsPropertyUCVM_Settings(IPropertyProject project, IEnumerable<PropertyData> properties, IList<PropertyData> usedProperties, string title)
        {
            Project = project;
            Properties = properties?.ToList() ?? new List<PropertyData>();
            UsedProperties = usedProperties ?? new List<PropertyData>();
            Title = title;
        }

        public IPropertyProject Project { get; }
        public IList<PropertyData> Properties { get; }
        public IList<PropertyData> UsedProperties { get; }
        public string Title { get; }
    }

    /// <summary>One random variable of a property: its distribution, mean and spread, written straight into its StatsDistribution (a number member's mean into the member too).</summary>
    public class StatsVariableRow
    {
        private readonly StatsDistribution _d;

        public StatsVariableRow(string name, StatsDistribution d)
        {
            Name = name;
            _d = d;
        }

        public string Name { get; }
        public StatsDistribution.StatsDistributionType Distribution { get => _d.dist; set => _d.dist = value; }
        public double Mean
        {
            get => _d.mean;
            set
            {
                _d.mean = value;
                System.Reflection.PropertyInfo member = _d.backing_class?.GetType().GetProperty(Name);
                if (member?.PropertyType == typeof(double))
                    member.SetValue(_d.backing_class, value);
            }
        }
        public double StandardDeviation { get => _d.stdv; set => _d.stdv = value; }
        public double RelativeMinimum { get => _d.relative_min; set => _d.relative_min = value; }
        public double RelativeMaximum { get => _d.relative_max; set => _d.relative_max = value; }
    }

    /// <summary>The statistics of a list of properties; PropertyList holds the edited copies (read it when DialogResult is true).</summary>
    public class StatisticsPropertyList3DUCVM : DialogViewModelBase, IResizableDialogViewModel
    {
        private PropertyData _selected;

        public StatisticsPropertyList3DUCVM(Window owner, StatisticsPropertyUCVM_Settings settings)
        {
            Owner = owner;
            Settings = settings;
            Title = settings.Title;
            PropertyList = new ObservableCollection<PropertyData>(settings.Properties.Select(p => (PropertyData)p.Clone()));
            SelectedProperty = PropertyList.FirstOrDefault();
        }

        public Window Owner { get; }
        public StatisticsPropertyUCVM_Settings Settings { get; }
        public ObservableCollection<PropertyData> PropertyList { get; }

        public PropertyData SelectedProperty
        {
            get => _selected;
            set
            {
                _selected = value;
                NotifyPropertyChanged();
                NotifyPropertyChanged(nameof(Variables));
            }
        }

        /// <summary>The statistical members the selected property's editor shows (tabs included), each with its distribution.</summary>
        public List<StatsVariableRow> Variables => _selected == null ? new List<StatsVariableRow>()
            : RFCPropertyTree.BuildFullTree(_selected, Settings.Project as IStagedProject).GetStatisticalVariables().Select(d => new StatsVariableRow(d.prop_name, d)).ToList();

        public bool isResizable => true;
        public double DialogWidth => 760;
        public double DialogHeight => 400;
    }

    /// <summary>The view of StatisticsPropertyList3DUCVM: the properties on the left, the selected one's variables on the right.</summary>
    public class StatisticsPropertyList3DUC : UserControl
    {
        public StatisticsPropertyList3DUC()
        {
            var list = new ListBox { DisplayMemberPath = nameof(PropertyData.Name), Width = 180, Margin = new Thickness(4) };
            list.SetBinding(ItemsControl.ItemsSourceProperty, new Binding(nameof(StatisticsPropertyList3DUCVM.PropertyList)));
            list.SetBinding(System.Windows.Controls.Primitives.Selector.SelectedItemProperty, new Binding(nameof(StatisticsPropertyList3DUCVM.SelectedProperty)) { Mode = BindingMode.TwoWay });
            var grid = new DataGrid { AutoGenerateColumns = true, CanUserAddRows = false, CanUserDeleteRows = false, Margin = new Thickness(4) };
            grid.SetBinding(ItemsControl.ItemsSourceProperty, new Binding(nameof(StatisticsPropertyList3DUCVM.Variables)));
            DockPanel.SetDock(list, Dock.Left);
            Content = new DockPanel { Children = { list, grid } };
        }
    }
}
