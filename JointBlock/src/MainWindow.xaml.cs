using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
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
            AddMaterialItems();
            AddGeometryItems();
            AddWaterItems();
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

        /// <summary>No command is running (e.g. the bolts window, one at a time, marks its own as running until it closes).</summary>
        private bool Idle() => Project.ActiveOperation == "Idle";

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

        /// <summary>Adds a submenu; with fill, fill makes its items anew whenever it opens.</summary>
        private static MenuItem Submenu(MenuItem menu, string header, Action<MenuItem> fill = null)
        {
            var submenu = new MenuItem { Header = header };
            if (fill != null)
            {
                submenu.SubmenuOpened += (s, e) =>
                {
                    if (e.OriginalSource != submenu)
                        return;
                    submenu.Items.Clear();
                    fill(submenu);
                };
                submenu.Items.Add(new MenuItem());
            }
            menu.Items.Add(submenu);
            return submenu;
        }

        /// <summary>Does the action through the project's undo manager, saying so when it fails.</summary>
        private void Do(UndoableAction action)
        {
            if (!Project.UndoRedoManager.DoAction(action))
                MessageBox.Show(this, action.Name + " failed.\n\n" + action.Log, Title);
        }

        /// <summary>Does the action made for the node of the kind (that fits) picked in the view; says to pick one when none is.</summary>
        private void DoOnPicked<T>(string what, Func<T, UndoableAction> action, Func<T, bool> fits = null) where T : GeometryNode
        {
            T node = Picked(what, fits);
            if (node != null)
                Do(action(node));
        }

        /// <summary>
        /// The property window over copies of the properties of a kind: with addNew, the list to add to and delete from
        /// (emptied only when allowEmpty), else the one property. The edited list on OK, else null.
        /// </summary>
        private IList<PropertyData> EditProperties(string title, IEnumerable properties, Type type, Func<PropertyData, PropertyData> addNew = null, bool allowEmpty = false)
        {
            var window = new GenericPropertyWindow(this, Project, CollectionViewSource.GetDefaultView(properties.Cast<PropertyData>().ToList()), type, null,
                Project.UsedProperties, false, allowEmpty, null, null, addNew == null, 600, 400, true) { Title = title };
            if (addNew != null)
                window.addNewHandler += addNew;
            window.ShowDialog();
            return window.ModelessResult ? window.PropertyList : null;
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

        /// <summary>The borehole settings of the project's graph, edited in place; the results no longer hold then.</summary>
        private void ShowBoreholeSettings()
        {
            new Window
            {
                Owner = this,
                Title = "Boreholes",
                SizeToContent = SizeToContent.WidthAndHeight,
                Content = new JointBlock_UI.BoreholeSettingsUC { DataContext = new JointBlock_UI.BoreholeSettingsUCVM(Project.boreholeSettings) }
            }.ShowDialog();
            InvalidateResults(Project);
        }

        /// <summary>After a change of the model's inputs made outside the undo manager: the results are no longer valid, as after an action affecting Results.</summary>
        internal static void InvalidateResults(SolveTorProject project)
        {
            project.RaiseActionAffectsResults();
            project.UndoRedoManager.setIsComputeValid(UndoRedoManager.eComputeValid.No);
            project.RaisePropertyChanged("ResultsRefreshed");
        }

        /// <summary>Shows the project in the window: the document, its view (attached to the project's view events), and the window's title.</summary>
        private void Open(SolveTorProject project)
        {
            if (Project != null)
                Workspace.CloseModelessWindows(Project);
            Project = project;
            var viewport = new RFCViewportLayout();
            ViewportHost.Child = viewport;
            // The view's mouse moves and clicks (over the list's lines: the view's hit) reach the commands picking points in it.
            CADViewInteractionAttachmentSource.GetInteractionEvents(project).Attach(viewport);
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

        /// <summary>
        /// Deletes the nodes picked through the graph's DeleteMultipleNodesAction (undoable); a piece of a load, support pressure,
        /// shotcrete or bolts goes with its operation.
        /// </summary>
        private void Delete_Click(object sender, RoutedEventArgs e)
        {
            var nodes = Pieces.SelectedNodes.Select(n => (CAD3DNode)(n.ViewIndependentNode.ParentOperation as PropertyApplicatorNode) ?? n.ViewIndependentNode).Distinct().ToList();
            if (nodes.Count == 0)
                MessageBox.Show(this, "You need to select what to delete first (Pick > Nodes, then click it in the view's list).", Title);
            else
                Do(Project.GeomGraph.DeleteMultipleNodesAction(nodes));
        }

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
