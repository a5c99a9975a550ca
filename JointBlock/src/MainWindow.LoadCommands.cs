using System;
using System.Linq;
using JointBlock_Model;
using JointBlock_Model.Model;
using JointBlock_UI.CommandEvents;
using RFC;
using SolveTor;

namespace JointBlock
{
    /// <summary>The load commands of 002 (LoadCommands): loads, support pressure, shotcrete and the seismic load.</summary>
    public partial class MainWindow
    {
        private HostLoadCommands _loadCommands;

        private void AddLoadCommands()
        {
            _loadCommands = new HostLoadCommands(Workspace);
            Item(LoadsMenu, "Add Load...", () => _loadCommands.LaunchAddLoadsWizard(Project, Document, Project.LoadProvider, IsStaged), canRun: HasVolume);
            Item(LoadsMenu, "Edit Load...", () => EditPicked<LoadGeometryNode>("load", (operation, node) => _loadCommands.LaunchEditLoadToSelectionWindow(Project,
                    Document.CADProjectViewContext, Project.AnalysisSetting, Project.LoadProvider, IsStaged, operation.AppliedProperty, node, node),
                (operation, node) => _loadCommands.LaunchAddLoadsWizard(Project, Document, Project.LoadProvider, IsStaged, (LoadOperationNode)operation, operation.AppliedProperty as JointBlockLoadConditionsBase)));
            Item(LoadsMenu, "Add Support Pressure...", () => _loadCommands.LaunchAddSupportPressureWindow(Project, Document, Project.LoadProvider, IsStaged), canRun: HasVolume);
            Item(LoadsMenu, "Edit Support Pressure...", () => EditPicked<SupportPressureGeometryNode>("support pressure", (operation, node) => _loadCommands.LaunchEditSupportPressureToSelectionWindow(Project,
                    Document.CADProjectViewContext, Project.AnalysisSetting, Project.LoadProvider, IsStaged, operation.AppliedProperty, node, node),
                (operation, node) => _loadCommands.LaunchAddSupportPressureWindow(Project, Document, Project.LoadProvider, IsStaged, (SupportPressureOperationNode)operation, operation.AppliedProperty as SupportPressureConditions)));
            Item(LoadsMenu, "Add Shotcrete...", () => _loadCommands.LaunchAddEditShotcreteWindow(Document, Project.ShotcreteProvider, IsStaged), canRun: HasVolume);
            Item(LoadsMenu, "Edit Shotcrete...", () => EditPicked<ShotcreteGeometryNode>("shotcrete", (operation, node) => _loadCommands.LaunchEditShotcreteToSelectionWindow(Project,
                    Document.CADProjectViewContext, Project.AnalysisSetting, Project.ShotcreteProvider, IsStaged, operation.AppliedProperty, node, node),
                (operation, node) => _loadCommands.LaunchAddEditShotcreteWindow(Document, Project.ShotcreteProvider, IsStaged, node)));
            Item(LoadsMenu, "Add Load to Selection...", () => _loadCommands.LaunchAddLoadToSelectionWindow(Project, Document, Project.AnalysisSetting, Project.LoadProvider, IsStaged),
                canRun: () => Pieces.SelectedGeometry.OfType<EntityPiece>().Any());
            Item(LoadsMenu, "Add Support Pressure to Selection...", () => _loadCommands.LaunchAddSupportPressureToSelectionWindow(Project, Document, Project.AnalysisSetting, Project.LoadProvider, IsStaged),
                canRun: () => Pieces.SelectedFaces.Any());
            Item(LoadsMenu, "Add Shotcrete to Selection...", () => _loadCommands.LaunchAddShotcreteToSelectionWindow(Project, Document, Project.AnalysisSetting, Project.ShotcreteProvider, IsStaged),
                canRun: () => Pieces.SelectedFaces.Any());
            Item(LoadsMenu, "Seismic Load...", () => _loadCommands.DefineSeismicLoad(Project, IsStaged));
        }

        /// <summary>The model holds a volume (the wizards of loads, support pressure and shotcrete start on its first).</summary>
        private bool HasVolume() => Project.GeomGraph.getExternalVolumeLeaves().Any();

        /// <summary>
        /// The load, support pressure or shotcrete picked, edited in its to-selection window when it was applied to the selection, else in its wizard.
        /// </summary>
        private void EditPicked<TNode>(string what, Action<PropertyApplicatorNode, TNode> toSelection, Action<PropertyApplicatorNode, TNode> wizard) where TNode : GeometryNode
        {
            var node = Picked<TNode>(what);
            if (node != null)
                (ToSelection(node) ? toSelection : wizard)((PropertyApplicatorNode)node.ParentOperation, node);
        }

        /// <summary>
        /// Whether the node's load, support pressure or shotcrete was applied to the selection (its wizard parameters' mode, which the
        /// to-selection windows set), so it is edited in the to-selection window; else it was made by the wizard, which edits it.
        /// </summary>
        private static bool ToSelection(GeometryNode node) =>
            (node.ParentOperation as IBCApplicationProvider)?.bc_application_parameters?.mode == BCGeometryApplicationMode.ONLY_SELECTION;
    }

    /// <summary>The host's load commands: the seismic load window LoadCommands keeps for its host.</summary>
    public class HostLoadCommands : LoadCommands
    {
        public HostLoadCommands(Workspace ws) : base(ws) { }

        public void DefineSeismicLoad(SolveTorProject proj, bool isStaged) => LaunchSeismicLoadingWindow(proj, proj.SeismicLoadProvider, isStaged);
    }
}
