using System;
using System.IO;

namespace RFC
{
    /// <summary>Gives a new project's settings their starting values.</summary>
    public interface IDefaultsIO
    {
        void ReadDefaults(Project project, IHasDefaultsIO settings);
    }

    /// <summary>
    /// Reads the settings (IXMLConvertible ones) from the XML document, as XDocumentWithMetadata writes it, named
    /// by their DEFAULTS_FILENAME in a folder, by default the program's; without such a file they keep their values.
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
            if (!(settings is IXMLConvertible xmlSettings) || !File.Exists(path))
                return;
            var xDoc = new XDocumentWithMetadata();
            using (var stm = File.OpenRead(path))
                xmlSettings.fromXML(xDoc.Load(stm, out _), xDoc);
        }
    }
}
