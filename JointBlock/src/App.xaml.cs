using System.Windows;
using RFC;

namespace JointBlock
{
    /// <summary>The program: the maker's application object (dialog launcher), starting on the main window.</summary>
    public partial class App : RFCApp
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            // The program's names and default unit system, read by the settings and the file writers.
            AppDataGeneratorContainer.Instance.AppDataGenerator = SolveTor.SolveTorAppDataGenerator.Instance;
            base.OnStartup(e);
        }
    }
}
