using JointBlock_Model;
using JointBlock_UI.CommandEvents;
using RFC;

namespace JointBlock
{
    /// <summary>The support commands of 002 (SupportCommands): bolts and bolt patterns.</summary>
    public partial class MainWindow
    {
        private HostSupportCommands _supportCommands;

        private void AddSupportCommands()
        {
            _supportCommands = new HostSupportCommands(Workspace);
            Item(SupportMenu, "Add Bolts...", () => _supportCommands.LaunchAddBoltWindow(Project, Project.MaterialsLibraryProvider, Project.BoltProvider,
                DesignStandardInUse, Document.CADProjectViewContext.ViewportLayout, false, IsStaged), canRun: Idle);
            Item(SupportMenu, "Edit Bolts...", () =>
            {
                var node = Picked<BoltGeometryNode>("bolt", n => FromAddBolts(n.ParentOperation as BoltOperationNode));
                var operation = node?.ParentOperation as BoltOperationNode;
                if (operation != null)
                    _supportCommands.LaunchAddBoltWindow(Project, Project.MaterialsLibraryProvider, Project.BoltProvider, DesignStandardInUse,
                        Document.CADProjectViewContext.ViewportLayout, true, IsStaged, operation, node, operation.AppliedProperty as BlockJointBoltData, operation.SubEntityPieces);
            }, canRun: Idle);
            Item(SupportMenu, "Add Bolt Pattern...", () => SupportCommands.LaunchAddBoltPatternWindow(Project, Project.MaterialsLibraryProvider, Project.BoltProvider,
                DesignStandardInUse, Document.CADProjectViewContext.ViewportLayout, IsStaged, SupportCommands.AddBoltPattern).Show());
            Item(SupportMenu, "Edit Bolt Pattern...", () =>
            {
                var operation = Picked<BoltGeometryNode>("bolt pattern", n => n.ParentOperation is BoltOperationNode o && !FromAddBolts(o))?.ParentOperation as BoltOperationNode;
                if (operation != null)
                    SupportCommands.LaunchAddBoltPatternWindow(Project, Project.MaterialsLibraryProvider, Project.BoltProvider,
                        DesignStandardInUse, Document.CADProjectViewContext.ViewportLayout, IsStaged, SupportCommands.AddBoltPattern, operation).Show();
            });
        }

        /// <summary>
        /// Whether the bolts were laid in the Add Bolts window, which edits them: a single bolt (no wizard parameters) or a pattern on
        /// the selection (mode ONLY_SELECTION); the others were laid by the bolt pattern wizard.
        /// </summary>
        private static bool FromAddBolts(BoltOperationNode operation) =>
            operation != null && (operation.bc_application_parameters == null || operation.bc_application_parameters.mode == BCGeometryApplicationMode.ONLY_SELECTION);
    }

    /// <summary>The host's support commands (SupportCommands is abstract).</summary>
    public class HostSupportCommands : SupportCommands
    {
        public HostSupportCommands(Workspace ws) : base(ws) { }
    }
}
