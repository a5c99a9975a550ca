// The bolt table import's view models: choosing the file and how its rows give the bolts, assigning bolt
// properties and stages to the rows read, editing an imported-bolts node, and previewing the bolts.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using Microsoft.Win32;
using RFC.Bolts;
using RFC.GenericViewModel;
using RFC.UserInterface;
using RFC.ViewModel.ImportBoltsFromCSVWizardVM;

namespace RFC
{
    public partial class CSVImporterConstructor
    {
        /// <summary>The number of the file's rows the mapping page may show.</summary>
        public int PreviewLimit { get; set; } = 100;

        /// <summary>The file's first rows (PreviewLimit of them).</summary>
        public List<string> PreviewRows => File.ReadLines(_filename).Take(PreviewLimit).ToList();

        /// <summary>Shows the importer again (returning to its page): the view reads every value anew.</summary>
        public void RecreateWindow() => NotifyAllPropertiesChanged();

        /// <summary>The file's data rows, each cell under the title its column is assigned to (unassigned titles: no cell).</summary>
        public List<Dictionary<string, string>> ReadAssignedRows()
        {
            var reader = new ReadCSVDataAsStringArray(_filename, 0, 1000, int.MaxValue) { NumberOfLinesToSkip = RowsToSkip };
            reader.SetDelimiters(Delimiters);
            reader.AssignColumnByOrder(Mappings.Select(m => m.ColumnIndex).ToArray());
            var rows = new List<string[]>();
            reader.GetDataFromFile(rows);
            return rows.Select(r => Mappings.Select((m, i) => (m, i)).Where(x => x.m.ColumnIndex >= 0)
                .ToDictionary(x => x.m.Title, x => r[x.i])).ToList();
        }
    }
}

namespace RFC.ViewModel.ImportBoltsFromCSVFile
{
    /// <summary>How a bolt's orientation is given: trend, plunge and length, or a direction vector and length.</summary>
    public enum Orientation
    {
        TRP,
        DIRECTION_VECTOR
    }

    /// <summary>Shows bolts as lines in the graph's temporary geometry until EndPreview.</summary>
    public class ImportedBoltsPreviewer
    {
        private readonly CAD3DGraph _graph;
        private List<ImportedBoltGeometryData> _bolts = new List<ImportedBoltGeometryData>();

        public ImportedBoltsPreviewer(CAD3DGraph graph)
        {
            _graph = graph;
        }

        public void Preview(IEnumerable<ImportedBoltGeometryData> bolts)
        {
            _bolts = bolts.ToList();
            _graph?.TemporaryGeom.SetPreview(_bolts.Select(b => Tuple.Create(
                (Entity)new Line(new Point3D(b.StartX, b.StartY, b.StartZ), new Point3D(b.EndX, b.EndY, b.EndZ)), "", (PropertyData)null, (LabelModel)null)).ToList());
        }

        /// <summary>The bolts previewed.</summary>
        public List<ImportedBoltGeometryData> GetBoltEntries() => _bolts.ToList();

        public void EndPreview() => _graph?.TemporaryGeom.EndPreview();
    }

    /// <summary>The import's first page: the file, and whether rows give start and end or start and orientation (and bolt property and stage columns).</summary>
    public class CSVFileImportAndOptionSelectionVM : ViewModelBase
    {
        private string _fileName;
        private bool _isDefineByStartEnd = true;

        public CSVFileImportAndOptionSelectionVM(bool isMultiStage)
        {
            IsMultiStage = isMultiStage;
            BrowseCommand = new RelayCommand(o =>
            {
                var dlg = new OpenFileDialog { Filter = "CSV files (*.csv)|*.csv|Text files (*.txt)|*.txt|All files (*.*)|*.*" };
                if (dlg.ShowDialog() == true)
                    FileName = dlg.FileName;
            });
        }

        public bool IsMultiStage { get; }
        public ICommand BrowseCommand { get; }

        public string FileName
        {
            get => _fileName;
            set { _fileName = value; NotifyPropertyChanged(); NotifyPropertyChanged(nameof(FileSelected)); }
        }

        public bool FileSelected => !string.IsNullOrEmpty(FileName) && File.Exists(FileName);

        public bool IsDefineByStartEnd
        {
            get => _isDefineByStartEnd;
            set { _isDefineByStartEnd = value; NotifyPropertyChanged(); NotifyPropertyChanged(nameof(IsDefineByStartOrientation)); }
        }

        public bool IsDefineByStartOrientation
        {
            get => !_isDefineByStartEnd;
            set => IsDefineByStartEnd = !value;
        }

        public Orientation OrientationType { get; set; } = Orientation.TRP;
        public Array OrientationTypes => Enum.GetValues(typeof(Orientation));

        /// <summary>The file has a bolt property column.</summary>
        public bool ImportBoltProperties { get; set; }
        /// <summary>The file has installation and removal stage columns.</summary>
        public bool ImportStagingSettings { get; set; }
    }

    /// <summary>
    /// The import's last page: the rows read with the columns assigned, the bolt property and stages for rows
    /// without their own, the name of the imported node; each row's bolt or its error, and a preview of the bolts.
    /// </summary>
    public class AssignPropertyStagingVM : ViewModelBase
    {
        private readonly CAD3DProject _proj;
        private readonly ICollectionView _boltLibrary;
        private readonly ImportedBoltsGroupsCreator _creator;
        private BoltDataLE _boltData;
        private Stage _installStage, _removalStage;

        public AssignPropertyStagingVM(CAD3DProject proj, ICollectionView boltLibrary, CSVImporterConstructor importer, bool isMultiStage, CSVImportOptionType optionType)
        {
            _proj = proj;
            _boltLibrary = boltLibrary;
            ImportOptionType = optionType;
            IsMultiStage = isMultiStage;
            _creator = new ImportedBoltsGroupsCreator(optionType);
            _boltData = BoltLibrary.FirstOrDefault();
            _installStage = proj.Stages.FirstOrDefault();
            _removalStage = Stage.AFTER_LAST;
            DataRows = new ObservableCollection<ImportedBoltDataRow>(importer.ReadAssignedRows().Select((cells, i) => new ImportedBoltDataRow(i + 1 + importer.RowsToSkip, cells)));
            Previewer = new ImportedBoltsPreviewer(proj.GeomGraph);
            Refresh();
        }

        public CSVImportOptionType ImportOptionType { get; }
        public bool IsMultiStage { get; }
        public ObservableCollection<ImportedBoltDataRow> DataRows { get; }
        public List<string> ErrorMsgList { get; } = new List<string>();
        public ImportedBoltsPreviewer Previewer { get; }

        /// <summary>The name of the imported bolts' node.</summary>
        public string PropertyName { get; set; } = "Imported Bolts";

        public List<BoltDataLE> BoltLibrary => _boltLibrary.Cast<object>().OfType<BoltDataLE>().ToList();
        public IEnumerable<Stage> Stages => _proj.Stages;
        public IEnumerable<Stage> RemovalStages => _proj.Stages.Append(Stage.AFTER_LAST);

        public BoltDataLE SelectedBoltData
        {
            get => _boltData;
            set { _boltData = value; Refresh(); }
        }

        public Stage InstallStage
        {
            get => _installStage;
            set { _installStage = value; Refresh(); }
        }

        public Stage RemovalStage
        {
            get => _removalStage;
            set { _removalStage = value; Refresh(); }
        }

        /// <summary>Reads every row again with the current defaults, and previews the valid bolts.</summary>
        private void Refresh()
        {
            ErrorMsgList.Clear();
            foreach (var row in DataRows)
            {
                _creator.ReadRow(row, _proj.Stages, _boltLibrary, _boltData, _installStage, _removalStage);
                if (!row.IsRowValid)
                    ErrorMsgList.Add(row.ErrorMsg);
            }
            Previewer.Preview(DataRows.Where(r => r.IsRowValid).Select(r => r.Geometry));
            NotifyPropertyChanged(string.Empty);
        }

        /// <summary>Takes the rows as they stand (the launcher then groups and adds the valid ones).</summary>
        public void Import() => Refresh();
    }

    /// <summary>Edits an imported-bolts node: its name, its bolts (start and end), bolt property and stages.</summary>
    public class EditImportedBoltsViewModel : DialogViewModelBase
    {
        private readonly ImportedBoltGeometryNode _node;

        public EditImportedBoltsViewModel(ImportedBoltGeometryNode node, CAD3DProject proj, IReadOnlyObservableCollection<Stage> stages, ICollectionView boltLibrary, bool isMultiStage)
        {
            _node = node;
            IsMultiStage = isMultiStage;
            Stages = stages;
            RemovalStages = stages.Append(Stage.AFTER_LAST).ToList();
            BoltLibrary = boltLibrary.Cast<object>().OfType<BoltDataLE>().ToList();
            ImportedBoltGeometryNodeName = node.Name;
            SelectedBoltData = BoltLibrary.FirstOrDefault(b => b.ID == node.Property.ImportedBoltData?.ID) ?? node.Property.ImportedBoltData;
            InstallStage = node.Property.StagingSettings.InstallStage;
            RemovalStage = node.Property.StagingSettings.RemovalStage;
            Bolts = new ObservableCollection<ImportedBoltGeometryData>(node.BoltGeometryDataList.Select(b => new ImportedBoltGeometryData(b.StartX, b.StartY, b.StartZ, b.EndX, b.EndY, b.EndZ)));
            Previewer = new ImportedBoltsPreviewer(proj.GeomGraph);
            Previewer.Preview(Bolts);
            PreviewCommand = new RelayCommand(o => Previewer.Preview(Bolts));
        }

        public override string DefaultTitle => "Edit Imported Bolts";

        public bool IsMultiStage { get; }
        public string ImportedBoltGeometryNodeName { get; set; }
        public List<BoltDataLE> BoltLibrary { get; }
        public BoltDataLE SelectedBoltData { get; set; }
        public IEnumerable<Stage> Stages { get; }
        public List<Stage> RemovalStages { get; }
        public Stage InstallStage { get; set; }
        public Stage RemovalStage { get; set; }
        public ObservableCollection<ImportedBoltGeometryData> Bolts { get; }
        public ImportedBoltsPreviewer Previewer { get; }
        public ICommand PreviewCommand { get; }

        /// <summary>The bolts as edited are what the previewer hands back on OK.</summary>
        public override void OnOkay(object parameter)
        {
            Previewer.Preview(Bolts);
            base.OnOkay(parameter);
        }
    }

    /// <summary>The view of EditImportedBoltsViewModel.</summary>
    public class EditImportedBoltsView : UserControl
    {
        public EditImportedBoltsView()
        {
            var panel = new StackPanel { Margin = new Thickness(6), Width = 520 };
            panel.Children.Add(Row("Name:", Bound(new TextBox(), TextBox.TextProperty, nameof(EditImportedBoltsViewModel.ImportedBoltGeometryNodeName))));
            panel.Children.Add(Row("Bolt property:", Picker(nameof(EditImportedBoltsViewModel.BoltLibrary), nameof(EditImportedBoltsViewModel.SelectedBoltData))));
            panel.Children.Add(Row("Install stage:", Picker(nameof(EditImportedBoltsViewModel.Stages), nameof(EditImportedBoltsViewModel.InstallStage))));
            panel.Children.Add(Row("Remove stage:", Picker(nameof(EditImportedBoltsViewModel.RemovalStages), nameof(EditImportedBoltsViewModel.RemovalStage))));
            var grid = new DataGrid { AutoGenerateColumns = true, CanUserAddRows = false, Height = 240 };
            grid.SetBinding(ItemsControl.ItemsSourceProperty, new Binding(nameof(EditImportedBoltsViewModel.Bolts)));
            panel.Children.Add(grid);
            var preview = new Button { Content = "Preview", Width = 75, HorizontalAlignment = HorizontalAlignment.Right, Margin = new Thickness(0, 4, 0, 0) };
            preview.SetBinding(Button.CommandProperty, new Binding(nameof(EditImportedBoltsViewModel.PreviewCommand)));
            panel.Children.Add(preview);
            Content = panel;
        }

        private static FrameworkElement Bound(FrameworkElement e, DependencyProperty p, string path)
        {
            e.SetBinding(p, new Binding(path));
            return e;
        }

        private static FrameworkElement Picker(string items, string selected)
        {
            var c = new ComboBox { DisplayMemberPath = "Name" };
            c.SetBinding(ItemsControl.ItemsSourceProperty, new Binding(items));
            c.SetBinding(System.Windows.Controls.Primitives.Selector.SelectedItemProperty, new Binding(selected));
            return c;
        }

        private static FrameworkElement Row(string label, FrameworkElement control)
        {
            var row = new DockPanel { Margin = new Thickness(0, 0, 0, 4) };
            var text = new TextBlock { Text = label, Width = 110, VerticalAlignment = VerticalAlignment.Center };
            DockPanel.SetDock(text, Dock.Left);
            row.Children.Add(text);
            row.Children.Add(control);
            return row;
        }
    }
}
