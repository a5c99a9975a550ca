using System.Windows.Data;
using JointBlock_UI.ViewModel.ImportBoltsFromCSVFile;
using RFC.Bolts;

namespace JointBlock
{
    /// <summary>Bolts imported from a CSV file (002's ImportedBoltsLauncher).</summary>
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
        }
    }
}
