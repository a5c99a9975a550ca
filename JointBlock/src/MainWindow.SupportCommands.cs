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
                DesignStandardInUse, Document.CADProjectViewContext.ViewportLayout, false, IsStaged));
            Item(SupportMenu, "Edit Bolts...", () =>
            {
                var node = Picked<BoltGeometryNode>("bolt", n => (n.ParentOperation as BoltOperationNode)?.bc_application_parameters == null);
                var operation = node?.ParentOperation as BoltOperationNode;
                if (operation != null)
                    _supportCommands.LaunchAddBoltWindow(Project, Project.MaterialsLibraryProvider, Project.BoltProvider, DesignStandardInUse,
                        Document.CADProjectViewContext.ViewportLayout, true, IsStaged, operation, node, operation.AppliedProperty as BlockJointBoltData, operation.SubEntityPieces);
            });
            Item(SupportMenu, "Add Bolt Pattern...", () => SupportCommands.LaunchAddBoltPatternWindow(Project, Project.MaterialsLibraryProvider, Project.BoltProvider,
                DesignStandardInUse, Document.CADProjectViewContext.ViewportLayout, IsStaged, SupportCommands.AddBoltPattern).Show());
            Item(SupportMenu, "Edit Bolt Pattern...", () =>
            {
                var operation = Picked<BoltGeometryNode>("bolt pattern", n => (n.ParentOperation as BoltOperationNode)?.bc_application_parameters != null)?.ParentOperation as BoltOperationNode;
                if (operation != null)
                    SupportCommands.LaunchAddBoltPatternWindow(Project, Project.MaterialsLibraryProvider, Project.BoltProvider,
                        DesignStandardInUse, Document.CADProjectViewContext.ViewportLayout, IsStaged, SupportCommands.AddBoltPattern, operation).Show();
            });
        }
    }

    /// <summary>The host's support commands (SupportCommands is abstract).</summary>
    public class HostSupportCommands : SupportCommands
    {
        public HostSupportCommands(Workspace ws) : base(ws) { }
    }
}
