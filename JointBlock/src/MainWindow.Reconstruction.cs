using System.Windows;
using JointBlock_UI;
using RFC;

namespace JointBlock
{
    /// <summary>002's 3D reconstruction: the mesh it gives joins the graph as a geology volume of the default material.</summary>
    public partial class MainWindow
    {
        private void AddReconstructionItems()
        {
            Item(GeometryMenu, "3D Reconstruction...", () =>
            {
                var vm = new ReconstructionViewModel();
                RFCApp.CurrentRFCApp.DialogLauncher.ShowDialog(vm);
                if (!vm.DialogResult || vm.output == null)
                    return;
                var action = new AddPrimitiveGeomAction(Project.GeomGraph, "3D Reconstruction", null, vm.output, CAD3DGraph.GEOLOGY_ROLE, Project.DefaultMaterial(), null, true);
                if (!Project.UndoRedoManager.DoAction(action))
                    MessageBox.Show(this, "Error adding the reconstructed geometry.\n\n" + action.Log, Title);
            });
        }
    }
}
