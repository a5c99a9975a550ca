/*
 * Adds Open, Save and Save As to the File menu, each working through Persister with a file dialog
 * filtered to the SolveTor zip extension. Save falls back to Save As while the project sits in a
 * temporary location. A failed open or save shows the log in a message box and leaves the current
 * project and its location unchanged.
 */
using System.Windows;
using Microsoft.Win32;
using SolveTor;

namespace JointBlock
{
    /// <summary>Open, Save and Save As through 003's Persister; what it reports on failure is shown.</summary>
    public partial class MainWindow
    {
        private const string FileFilter = "SolveTor project (*." + PersisterConstants.SOLVETOR_ZIP_EXTENSION + ")|*." + PersisterConstants.SOLVETOR_ZIP_EXTENSION;

        private void AddFileItems()
        {
            Item(FileMenu, "_Open...", OpenFile, 1);
            Item(FileMenu, "_Save", () => { if (Project.IsTemporaryLocation) SaveAs(); else Save(Project.Location); }, 2);
            Item(FileMenu, "Save _As...", SaveAs, 3);
        }

        private void OpenFile()
        {
            var dialog = new OpenFileDialog { Filter = FileFilter };
            if (dialog.ShowDialog(this) != true)
                return;
            // A failed open gives null (with the reason in the log, if it has one); the open project stays.
            SolveTorProject project = Persister.OpenProject(dialog.FileName, _longActionHandler, _defaultsIO, out string log);
            if (project == null)
            {
                MessageBox.Show(this, log ?? "\"" + dialog.FileName + "\" could not be opened.", "Open");
                return;
            }
            Open(project);
            // A successful open may still return a log, shown after the project is opened.
            if (!string.IsNullOrEmpty(log))
                MessageBox.Show(this, log, "Open");
        }

        private void SaveAs()
        {
            var dialog = new SaveFileDialog { Filter = FileFilter, FileName = Project.Title };
            if (dialog.ShowDialog(this) == true)
                Save(dialog.FileName);
        }

        private void Save(string location)
        {
            if (!Persister.SaveProject(Project, location, out string log))
            {
                MessageBox.Show(this, log, "Save");
                return;
            }
            // The location is set only after a successful save, so a failed Save As keeps the old
            // one; the window title then follows the project's title.
            Project.Location = location;
            Project.notifyAfterSave();
            Title = Project.Title + " - JointBlock";
        }
    }
}
