using System;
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
            var vm = new SnapBoltsVM();
            RFCApp.CurrentRFCApp.DialogLauncher.ShowDialog(vm);
            if (!vm.DialogResult)
                return;
            var surface = new SnapBoltsHelper.SnapBoltsRTree((Mesh)Project.GeomGraph.External.CleanEntity);
            var snapped = nodes.ToDictionary(n => n, n => new ObservableCollection<ImportedBoltGeometryData>(SnapBoltsHelper.UpdateImportedBoltData(
                surface, n.BoltGeometryDataList, Project.AnalysisSetting.boltSnapTolerancePercentage, vm.Method, out _)));
            Project.UndoRedoManager.DoAction(nodes.Count == 1 ? new SnapBoltsAction(nodes[0], snapped[nodes[0]]) : new SnapBoltsMultipleNodesAction(nodes, snapped));
        }
    }

    /// <summary>The view model of 002's SnapBoltsUserControl: how the bolts are snapped (SnapBoltsHelper), along their direction or to the closest point.</summary>
    public class SnapBoltsVM : DialogViewModelBase
    {
        public override string DefaultTitle => "Snap Imported Bolts";

        public Array Methods => Enum.GetValues(typeof(SnapBoltsHelper.SnapBoltsType));

        public SnapBoltsHelper.SnapBoltsType Method { get; set; } = SnapBoltsHelper.SnapBoltsType.BoltDirection;
    }
}
