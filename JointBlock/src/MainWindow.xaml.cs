using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Eyeshot3DView;
using RFC;
using SolveTor;

namespace JointBlock
{
    /// <summary>
    /// The main window: it holds the workspace of 002's commands (Workspace.This) with the open document (the
    /// project and the Eyeshot viewport stand-in), creates the project and the command lists, and offers them
    /// in its menu. The items of each command list are added by its part of this class (MainWindow.*.cs).
    /// </summary>
    public partial class MainWindow : Window
    {
        private readonly LongActionHandler _longActionHandler;
        private readonly IDefaultsIO _defaultsIO = new DefaultsIO();
        private int _untitled;

        public MainWindow()
        {
            InitializeComponent();
            _longActionHandler = new LongActionHandler(Dispatcher, s => StatusText.Text = s);
            Workspace = new CAD3DWorkspace();
            // Each part of the window (MainWindow.*.cs) creates its command list and adds its menu items.
            AddFileItems();
            AddPickItems();
            AddReconstructionItems();
            AddJointCommands();
            AddPropertyCommands();
            AddSupportCommands();
            AddBoltImportItems();
            AddLoadCommands();
            AddSettingsItems();
            NewProject();
        }

        public CAD3DWorkspace Workspace { get; }

        public SolveTorProject Project { get; private set; }

        /// <summary>The open document: the project and the view showing it.</summary>
        public CADDocumentViewModel Document { get; private set; }

        private bool IsProbabilistic => Project.AnalysisSetting.statsSettings.is_probabilistic;

        private bool IsStaged => Project.AnalysisSetting.IsStaged;

        private bool DesignStandardInUse => Project.AnalysisSetting.designStandardSettings.DesignStandardInUse;

        /// <summary>What is picked in the view (the graph's selection).</summary>
        private ActivePieces Pieces => Project.GeomGraph.GeometryDisplayControl;

        /// <summary>The node of the kind (that fits) picked in the view; null, with a message, when none is picked.</summary>
        private T Picked<T>(string what, Func<T, bool> fits = null) where T : GeometryNode
        {
            T node = Pieces.SelectedNodes.Select(n => n.ViewIndependentNode).OfType<T>().FirstOrDefault(fits ?? (n => true));
            if (node == null)
                MessageBox.Show(this, "You need to select the " + what + " first (Pick > Nodes, then click it in the view's list).", Title);
            return node;
        }

        /// <summary>
        /// The level a click in the view's list picks at (the graph's EntityLevelSelectionFilter): whole nodes, or their faces, edges or
        /// vertices; a change unpicks what was picked and lists the parts of the new level.
        /// </summary>
        private void AddPickItems()
        {
            foreach (var (header, level) in new[] { ("_Nodes", EntityLevel.GeometryNode), ("_Faces", EntityLevel.Face), ("_Edges", EntityLevel.Edge), ("_Vertices", EntityLevel.Vertex) })
            {
                var item = new MenuItem { Header = header };
                item.Click += (s, e) =>
                {
                    Pieces.EntityLevelSelectionFilter = level;
                    Pieces.ClearSelection(this);
                };
                PickMenu.SubmenuOpened += (s, e) => item.IsChecked = Pieces.EntityLevelSelectionFilter == level;
                PickMenu.Items.Add(item);
            }
        }

        /// <summary>Adds a menu item running the action; with canRun, the item is enabled by it whenever the menu opens.</summary>
        private static void Item(MenuItem menu, string header, Action action, int index = -1, Func<bool> canRun = null)
        {
            var item = new MenuItem { Header = header };
            item.Click += (s, e) => action();
            if (canRun != null)
                menu.SubmenuOpened += (s, e) => item.IsEnabled = canRun();
            menu.Items.Insert(index < 0 ? menu.Items.Count : index, item);
        }

        /// <summary>A page of the settings window per group of the project's analysis settings.</summary>
        private void AddSettingsItems()
        {
            SettingsMenu.SubmenuOpened += (s, e) =>
            {
                if (e.OriginalSource != SettingsMenu)
                    return;
                SettingsMenu.Items.Clear();
                foreach (PropertyListItemGroup group in Project.AnalysisSetting.GetPropertyListGroups(Project))
                    Item(SettingsMenu, group.Header + "...", () => ShowSettings(group.Header));
                Item(SettingsMenu, "Boreholes...", ShowBoreholeSettings);
            };
            SettingsMenu.Items.Add(new MenuItem());
        }

        private void ShowSettings(string header) => new SettingsWindow(this, Project, header).ShowDialog();

        /// <summary>The borehole settings of the project's graph, edited in place.</summary>
        private void ShowBoreholeSettings() => new Window
        {
            Owner = this,
            Title = "Boreholes",
            SizeToContent = SizeToContent.WidthAndHeight,
            Content = new JointBlock_UI.BoreholeSettingsUC { DataContext = new JointBlock_UI.BoreholeSettingsUCVM(Project.boreholeSettings) }
        }.ShowDialog();

        /// <summary>Shows the project in the window: the document, its view, and the window's title.</summary>
        private void Open(SolveTorProject project)
        {
            if (Project != null)
                Workspace.CloseModelessWindows(Project);
            Project = project;
            var viewport = new RFCViewportLayout();
            ViewportHost.Child = viewport;
            Document = new CADDocumentViewModel(project, new CADProjectViewContext(viewport) { CurrentStage = project.Stages.FirstOrDefault() });
            Workspace.ActiveDocumentView = Document;
            RegisterMeasuredJointsViews(project);
            Title = project.Title + " - JointBlock";
        }

        /// <summary>A new project, not saved yet, with the default properties and one stage.</summary>
        private void NewProject()
        {
            string title = "Project" + ++_untitled;
            string location = Path.Combine(TemporaryPersistence.getTemporaryDirectory(), title + "." + PersisterConstants.SOLVETOR_ZIP_EXTENSION);
            Open(new SolveTorProject(location, true, true, _longActionHandler, _defaultsIO, title));
        }

        private void New_Click(object sender, RoutedEventArgs e) => NewProject();

        private void Exit_Click(object sender, RoutedEventArgs e) => Close();

        private void Undo_Click(object sender, RoutedEventArgs e) => Project.UndoRedoManager.UndoAction();

        private void Redo_Click(object sender, RoutedEventArgs e) => Project.UndoRedoManager.RedoAction();

        /// <summary>Ends the interactive command running (e.g. a polyline being drawn).</summary>
        private void Done_Click(object sender, RoutedEventArgs e) => CommandList.RaiseDoneMenu(this);

        private void Cancel_Click(object sender, RoutedEventArgs e) => CommandList.RaiseCancelMenu(this);

        /// <summary>Runs the analysis of every stage, then shows the engines' logs.</summary>
        private void Compute_Click(object sender, RoutedEventArgs e)
        {
            Project.Compute();
            MessageBox.Show(this, Project.unitBlocksComputedResults.BlockEngineErrorLog?.LogText + Project.unitBlocksComputedResults.KinematicEngineErrorLog?.LogText, "Compute");
        }

        /// <summary>The charts of the results; before any (or once the model changed) there is nothing to chart.</summary>
        private void Charts_Click(object sender, RoutedEventArgs e)
        {
            if (Project.ResultsAvailable)
                new ChartWindow(Project) { Owner = this }.Show();
            else
                MessageBox.Show(this, "There are no results: compute first.", "Charts");
        }
    }
}
