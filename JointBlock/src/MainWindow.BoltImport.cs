using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Data;
using BlockKinematicEngine;
using devDept.Eyeshot.Entities;
using JointBlock_UI.CommandEvents;
using JointBlock_UI.ViewModel.ImportBoltsFromCSVFile;
using RFC;
using RFC.Bolts;
using RFC.GenericViewModel;
using SolveTor;

namespace JointBlock
{
    /// <summary>Bolts imported from a CSV file (002's ImportedBoltsLauncher), and snapping them onto the external surface.</summary>
    public partial class MainWindow
    {
        private void AddBoltImportItems()
        {
            Item(SupportMenu, "Import Bolts from CSV File...", () => ImportedBoltsLauncher.LaunchCSVImportWizard(Workspace, Project,
                CollectionViewSource.GetDefaultView(Project.BoltProvider.BoltPropertiesLibrary), IsStaged),
                canRun: () => ImportedBoltsLauncher.CanLaunchImportBoltsFromCSVWizard(Project));
            Item(SupportMenu, "Edit Imported Bolts...", () => ImportedBoltsLauncher.LaunchEditImportedBoltsWindow(Project,
                CollectionViewSource.GetDefaultView(Project.BoltProvider.BoltPropertiesLibrary), Picked<ImportedBoltGeometryNode>("imported bolts"), IsStaged),
                canRun: () => ImportedBoltsLauncher.CanLaunchEditImportedBoltsWindow(Project));
            Item(SupportMenu, "Snap Imported Bolts...", SnapImportedBolts,
                canRun: () => Idle() && Project.GeomGraph.External != null && Pieces.SelectedNodes.OfType<ImportedBoltGeometryNode>().Any());
        }

        /// <summary>
        /// Snaps the bolts of the imported bolts nodes picked onto the external surface (the method chosen in 002's SnapBoltsUserControl,
        /// within the analysis settings' bolt snap tolerance), as one undoable action.
        /// </summary>
        private void SnapImportedBolts()
        {
            var nodes = Pieces.SelectedNodes.OfType<ImportedBoltGeometryNode>().ToList();
            var vm = new SnapBoltsVM(Project, nodes);
            RFCApp.CurrentRFCApp.DialogLauncher.ShowDialog(vm);
            if (vm.DialogResult)
                Project.UndoRedoManager.DoAction(nodes.Count == 1 ? new SnapBoltsAction(nodes[0], vm.Snapped[nodes[0]]) : new SnapBoltsMultipleNodesAction(nodes, vm.Snapped));
        }
    }

    /// <summary>
    /// The view model of 002's SnapBoltsUserControl: the bolts of the nodes snapped onto the external surface by the method chosen
    /// (SnapBoltsHelper), previewed in the model (PreviewImportedBolts; the bolts that find no place on the surface in the highlight colour).
    /// </summary>
    public class SnapBoltsVM : DialogViewModelBase
    {
        private readonly SolveTorProject _proj;
        private readonly List<ImportedBoltGeometryNode> _nodes;
        private readonly SnapBoltsHelper.SnapBoltsRTree _surface;
        private SnapBoltsHelper.SnapBoltsType _method = SnapBoltsHelper.SnapBoltsType.BoltDirection;

        public SnapBoltsVM(SolveTorProject proj, List<ImportedBoltGeometryNode> nodes)
        {
            _proj = proj;
            _nodes = nodes;
            _surface = new SnapBoltsHelper.SnapBoltsRTree((Mesh)proj.GeomGraph.External.CleanEntity);
            Snap();
        }

        public override string DefaultTitle => "Snap Imported Bolts";

        public Array Methods => Enum.GetValues(typeof(SnapBoltsHelper.SnapBoltsType));

        public SnapBoltsHelper.SnapBoltsType Method
        {
            get => _method;
            set { _method = value; Snap(); }
        }

        /// <summary>How many bolts snap, and the tolerance.</summary>
        public string Summary { get; private set; }

        /// <summary>Each node's bolts as snapped.</summary>
        public Dictionary<ImportedBoltGeometryNode, ObservableCollection<ImportedBoltGeometryData>> Snapped { get; } =
            new Dictionary<ImportedBoltGeometryNode, ObservableCollection<ImportedBoltGeometryData>>();

        private void Snap()
        {
            double tolerance = _proj.AnalysisSetting.boltSnapTolerancePercentage;
            var preview = new List<Tuple<Entity, string, PropertyData, LabelModel>>();
            int snapped = 0, all = 0;
            foreach (var node in _nodes)
            {
                Snapped[node] = new ObservableCollection<ImportedBoltGeometryData>(
                    SnapBoltsHelper.UpdateImportedBoltData(_surface, node.BoltGeometryDataList, tolerance, _method, out List<bool> found));
                var colour = node.Property.ImportedBoltData?.Colour ?? System.Windows.Media.Colors.Gray;
                var entity = PreviewImportedBolts.CreatePreviewedBoltsCollectionEntity(Snapped[node], System.Drawing.Color.FromArgb(colour.A, colour.R, colour.G, colour.B));
                for (int i = 0; i < found.Count; i++)
                    if (!found[i])
                        entity.VertexColors[2 * i] = entity.VertexColors[2 * i + 1] = PreviewedSnapBoltsCollectionEntity.HighlightColor;
                entity.FinalizeDrawers();
                preview.Add(Tuple.Create((Entity)entity, node.Name, (PropertyData)null, (LabelModel)null));
                snapped += found.Count(f => f);
                all += found.Count;
            }
            _proj.GeomGraph.TemporaryGeom.SetPreview(preview);
            Summary = $"{snapped} of {all} bolts meet the external surface within {tolerance} % of their length (Settings > Advanced); the others stay as they are.";
            NotifyAllPropertiesChanged();
        }

        public override void Cleanup()
        {
            _proj.GeomGraph.TemporaryGeom.EndPreview();
            base.Cleanup();
        }
    }
}
