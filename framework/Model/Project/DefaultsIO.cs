using System;
using System.IO;

namespace RFC
{
    /// <summary>Settings whose starting values a project reads from a defaults file of that name.</summary>
    public interface IHasDefaultsIO : IXMLConvertible
    {
        string DEFAULTS_FILENAME { get; }
    }

    /// <summary>Gives a new project's settings their starting values.</summary>
    public interface IDefaultsIO
    {
        void ReadDefaults(Project project, IHasDefaultsIO settings);
    }

    /// <summary>
    /// Reads the settings from the XML document (as XDocumentWithMetadata writes it) named by the settings'
    /// DEFAULTS_FILENAME in a folder, by default the program's; settings without such a file keep their values.
    /// </summary>
    public class DefaultsIO : IDefaultsIO
    {
        private readonly string _folder;

        public DefaultsIO() : this(AppDomain.CurrentDomain.BaseDirectory) { }

        public DefaultsIO(string folder)
        {
            _folder = folder;
        }

        public void ReadDefaults(Project project, IHasDefaultsIO settings)
        {
            string path = Path.Combine(_folder, settings.DEFAULTS_FILENAME);
            if (!File.Exists(path))
                return;
            var xDoc = new XDocumentWithMetadata();
            using (var stm = File.OpenRead(path))
                settings.fromXML(xDoc.Load(stm, out _), xDoc);
        }
    }
}
