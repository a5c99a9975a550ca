using System.Windows;
using RFC;

namespace JointBlock
{
    /// <summary>The program: the maker's application object (dialog launchers), starting on the main window.</summary>
    public partial class App : RFCApp
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            // The program's names and default unit system, read by the settings and the file writers.
            AppDataGeneratorContainer.Instance.AppDataGenerator = SolveTor.SolveTorAppDataGenerator.Instance;
            base.OnStartup(e);
        }

        /// <summary>The joint property grids' sub dialogs: material-dependent strengths, the GSI calculator and pick lists.</summary>
        public override RFCPropertySubDialogLauncher CreateSubDialogLauncher(Units units, Window parent, IStagedProject project) =>
            new JointBlock_UI.ViewModel.JointPropertySubDialogLauncher(units, parent, project);
    }
}
