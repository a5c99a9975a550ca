using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace RFC
{
    /// <summary>
    /// An XML document whose root is written next to a block of string metadata (versions and the like).
    /// ArbitraryData is a scratch map for objects shared while one document is read or written,
    /// e.g. stage UID → Stage.
    /// </summary>
    public partial class XDocumentWithMetadata
    {
        private const string DOCUMENT = "DocumentWithMetadata";
        private const string METADATA = "Metadata";
        private const string ENTRY = "Entry";

        public Dictionary<string, string> Metadata { get; } = new Dictionary<string, string>();
        public Dictionary<string, object> ArbitraryData { get; } = new Dictionary<string, object>();

        public void addVersionMetadata(string key, double version, string format)
        {
            Metadata[key] = version.ToString(format, CultureInfo.InvariantCulture);
        }

        /// <summary>0 when the document has no such entry.</summary>
        public double getVersionMetadata(string key)
        {
            return Metadata.TryGetValue(key, out string v) ? double.Parse(v, CultureInfo.InvariantCulture) : 0.0;
        }

        public bool Save(string fileName, XObjectElement root, out string error)
        {
            try
            {
                using (var stm = File.Create(fileName))
                    Save(stm, root);
                error = null;
                return true;
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                error = ex.Message;
                return false;
            }
        }

        public void Save(Stream stream, XObjectElement root)
        {
            var xMeta = new XElement(METADATA, Metadata.Select(kv => new XElement(ENTRY, new XAttribute("Key", kv.Key), new XAttribute("Value", kv.Value))));
            new XDocument(new XElement(DOCUMENT, xMeta, root)).Save(stream);
        }

        /// <summary>Reads the metadata into Metadata and returns the root object element (null with an error when the stream holds none).</summary>
        public XObjectElement Load(Stream stream, out string error)
        {
            XElement doc = XDocument.Load(stream).Root;
            Metadata.Clear();
            foreach (XElement e in doc.Element(METADATA)?.Elements(ENTRY) ?? Enumerable.Empty<XElement>())
                Metadata[(string)e.Attribute("Key")] = (string)e.Attribute("Value");
            XElement root = doc.Elements().FirstOrDefault(e => e.Name != METADATA);
            error = root == null ? "The document holds no data." : null;
            return root == null ? null : new XObjectElement(root);
        }
    }
}
