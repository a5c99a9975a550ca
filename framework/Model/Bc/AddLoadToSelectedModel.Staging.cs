using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;

namespace RFC
{
    // The staging and the check of the load placed on the selected pieces (002's load and shotcrete dialogs).
    public partial class AddLoadToSelectedModel
    {
        private Stage _installStage;

        /// <summary>The stage the load is installed in: the project's first stage until one is chosen.</summary>
        public Stage InstallStage
        {
            get => _installStage ?? Project?.Stages.FirstOrDefault() ?? Stage.BEFORE_FIRST;
            set => _installStage = value;
        }

        /// <summary>The stage it is removed in; AFTER_LAST: never.</summary>
        public Stage RemovalStage { get; set; } = Stage.AFTER_LAST;

        /// <summary>The stages after the install stage, then AFTER_LAST (never removed).</summary>
        public ObservableCollection<Stage> RemovalStages =>
            new ObservableCollection<Stage>((Project?.Stages.Where(s => Project.lessThan(InstallStage, s)) ?? Enumerable.Empty<Stage>()).Concat(new[] { Stage.AFTER_LAST }));

        /// <summary>Whether the load can be placed: pieces of that level are picked and, in a staged project, removal comes after installation; tells the user why not when asked.</summary>
        public bool ValidateParameters(EntityLevel appliedOn, bool showMessages = false)
        {
            string error = null;
            if (!EditedSubents.Any(p => p.EntityLevel == appliedOn))
                error = "Select the " + appliedOn.ToString().ToLowerInvariant() + "s to apply it to.";
            else if (IsProjectStaged && Project != null && !Project.lessThan(InstallStage, RemovalStage))
                error = "The removal stage must come after the installation stage.";
            if (error != null && showMessages)
                MessageBox.Show(error);
            return error == null;
        }
    }
}
