// Design standards kept in files of their own (the settings panel's Import and Export).
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using Microsoft.Win32;
using RFC;

namespace DesignStandards
{
    public static class ImportExport
    {
        private const string ROOT = "DesignStandards";
        private const string ITEM = "DesignStandard";

        /// <summary>The standards in a file the user picks (each made editable); null when none is picked or the file can't be read.</summary>
        public static List<DesignStandard> ImportDesignStandards(Window owner, string filter)
        {
            var dlg = new OpenFileDialog { Filter = filter, Multiselect = false };
            if (dlg.ShowDialog(owner ?? Application.Current?.MainWindow) != true)
                return null;
            try
            {
                var doc = new XDocumentWithMetadata();
                XObjectElement root;
                using (var stream = File.OpenRead(dlg.FileName))
                    root = doc.Load(stream, out string error);
                if (root == null)
                    return null;
                return root.ObjectElements(ITEM).Select(x =>
                {
                    var standard = new DesignStandard();
                    standard.fromXML(x, doc);
                    standard.editable = true;
                    return standard;
                }).ToList();
            }
            catch (System.Exception e) when (e is IOException || e is System.Xml.XmlException || e is System.UnauthorizedAccessException)
            {
                MessageBox.Show("The design standards could not be read.\n\n" + e.Message);
                return null;
            }
        }

        /// <summary>Writes the standards to a file the user picks (named after the project to begin with).</summary>
        public static void ExportDesignStandard(List<DesignStandard> standards, string projectTitle, string filter)
        {
            var dlg = new SaveFileDialog { Filter = filter, FileName = projectTitle ?? "" };
            if (dlg.ShowDialog(Application.Current?.MainWindow) != true)
                return;
            var doc = new XDocumentWithMetadata();
            var root = new XObjectElement(ROOT, null);
            foreach (DesignStandard standard in standards)
                root.Add(standard.toXML(new XObjectElement(ITEM, standard.GetType()), doc));
            if (!doc.Save(dlg.FileName, root, out string error))
                MessageBox.Show("The design standards could not be written.\n\n" + error);
        }
    }
}
