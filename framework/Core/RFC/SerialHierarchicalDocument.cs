using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace RFC
{
    /// <summary>
    /// A versioned file of nested, named objects holding typed values in write order, saved as XML:
    /// &lt;SerialHierarchicalDocument tag="guid"&gt; holds &lt;version label="L"&gt;1.001&lt;/version&gt; entries and
    /// the root &lt;obj name="ROOT"&gt;; an obj holds &lt;i&gt; int, &lt;d&gt; double (G17), &lt;s&gt; string
    /// (null="true" for null), &lt;b&gt; bool, &lt;e&gt; enum file label or name, and child &lt;obj name="..."&gt;.
    /// </summary>
    public class SerialHierarchicalDocumentWithMetadata
    {
        private const string DocumentName = "SerialHierarchicalDocument";
        private readonly Dictionary<string, string> m_versions = new Dictionary<string, string>();
        private Stream m_stream;
        private XElement m_root;
        private string m_tag;
        private readonly List<devDept.Geometry.Point3D> m_points = new List<devDept.Geometry.Point3D>();
        private int m_nextPoint;

        /// <summary>Adds a point to the document's point table (saved as &lt;points&gt;, "x y z" per &lt;p&gt;), read back in order by pointFromBinary.</summary>
        public void pointToBinary(devDept.Geometry.Point3D point) => m_points.Add(point);

        public devDept.Geometry.Point3D pointFromBinary() => m_points[m_nextPoint++];

        /// <summary>Records a version under a label, kept as value.ToString(format); a label added again is replaced.</summary>
        public void addVersionMetadata(string label, double value, string format)
        {
            m_versions[label] = value.ToString(format, CultureInfo.InvariantCulture);
        }

        /// <summary>The version recorded under the label, or 0 when the file has none.</summary>
        public double getVersionMetadata(string label) =>
            m_versions.TryGetValue(label, out var v) ? double.Parse(v, CultureInfo.InvariantCulture) : 0;

        /// <summary>Starts a document whose root object has the given label; it is written to the stream by endSave.</summary>
        public SerialHierarchicalObjectElement beginSave(Stream stream, string rootLabel, out string tag)
        {
            m_stream = stream;
            m_tag = tag = Guid.NewGuid().ToString();
            m_root = SerialHierarchicalObjectElement.NewObject(rootLabel);
            m_points.Clear();
            return new SerialHierarchicalObjectElement(m_root);
        }

        /// <summary>Starts a document to be written to a new file at path (the extension names the root object).</summary>
        public SerialHierarchicalObjectElement beginSaveToFile(string path, string rootLabel, out string tag, FileMode mode, FileAccess access, FileShare share) =>
            beginSave(new FileStream(path, mode, access, share), rootLabel, out tag);

        public void endSave(bool closeStream = false)
        {
            var doc = new XElement(DocumentName, new XAttribute("tag", m_tag),
                m_versions.Select(kv => new XElement("version", new XAttribute("label", kv.Key), kv.Value)), m_root,
                new XElement("points", m_points.Select(p => new XElement("p", string.Join(" ", new[] { p.X, p.Y, p.Z }.Select(c => c.ToString("G17", CultureInfo.InvariantCulture)))))));
            doc.Save(m_stream, SaveOptions.DisableFormatting);
            m_stream.Flush();
            if (closeStream)
                m_stream.Dispose();
        }

        /// <summary>Reads the document from the stream and returns its root object, which must have the given label.</summary>
        public SerialHierarchicalObjectElement beginLoad(Stream stream, string rootLabel, out string tag)
        {
            m_stream = stream;
            var doc = XElement.Load(stream, LoadOptions.PreserveWhitespace);
            m_root = doc.Name == DocumentName ? doc.Element("obj") : null;
            if (m_root == null || (string)m_root.Attribute("name") != rootLabel)
                throw new InvalidDataException($"Not a file with root object '{rootLabel}'.");
            m_versions.Clear();
            foreach (var v in doc.Elements("version"))
                m_versions[(string)v.Attribute("label")] = v.Value;
            m_tag = tag = (string)doc.Attribute("tag");
            m_points.Clear();
            m_nextPoint = 0;
            foreach (var p in doc.Element("points")?.Elements("p") ?? Enumerable.Empty<XElement>())
            {
                var c = p.Value.Split(' ').Select(v => double.Parse(v, CultureInfo.InvariantCulture)).ToArray();
                m_points.Add(new devDept.Geometry.Point3D(c[0], c[1], c[2]));
            }
            return new SerialHierarchicalObjectElement(m_root);
        }

        public void endLoad(bool closeStream = false)
        {
            if (closeStream)
                m_stream.Dispose();
        }
    }

    /// <summary>
    /// One object of a <see cref="SerialHierarchicalDocumentWithMetadata"/>. Values are read back in
    /// the order and with the types they were written; child objects are found by name, in order.
    /// </summary>
    public class SerialHierarchicalObjectElement
    {
        private readonly XElement m_element;
        private readonly List<XElement> m_values, m_children;
        private int m_nextValue, m_nextChild;

        internal SerialHierarchicalObjectElement(XElement element)
        {
            m_element = element;
            m_values = element.Elements().Where(e => e.Name != "obj").ToList();
            m_children = element.Elements("obj").ToList();
        }

        internal static XElement NewObject(string name) => new XElement("obj", new XAttribute("name", name));

        public void Write(int value) => m_element.Add(new XElement("i", value.ToString(CultureInfo.InvariantCulture)));
        public void Write(double value) => m_element.Add(new XElement("d", value.ToString("G17", CultureInfo.InvariantCulture)));
        /// <summary>A byte is kept as an integer.</summary>
        public void Write(byte value) => Write((int)value);
        public void Write(bool value) => m_element.Add(new XElement("b", value ? "true" : "false"));
        public void Write(string value) =>
            m_element.Add(value == null ? new XElement("s", new XAttribute("null", "true")) : new XElement("s", value));

        /// <summary>Writes the member's file label (<see cref="DescriptionWithFileLabelAttribute"/>), else its name.</summary>
        public void WriteEnum(Enum value)
        {
            string name = value.ToString();
            var label = value.GetType().GetField(name)?.GetCustomAttribute<DescriptionWithFileLabelAttribute>()?.FileLabel;
            m_element.Add(new XElement("e", label ?? name));
        }

        public int ReadInt32() => int.Parse(Next("i").Value, CultureInfo.InvariantCulture);
        public double ReadDouble() => double.Parse(Next("d").Value, CultureInfo.InvariantCulture);
        public byte ReadByte() => checked((byte)ReadInt32());
        public bool ReadBoolean() => Next("b").Value == "true";

        public string ReadString()
        {
            var e = Next("s");
            return (string)e.Attribute("null") == "true" ? null : e.Value;
        }

        public T ReadEnum<T>() where T : struct, Enum
        {
            string text = Next("e").Value;
            foreach (var field in typeof(T).GetFields(BindingFlags.Public | BindingFlags.Static))
                if (field.Name == text || field.GetCustomAttribute<DescriptionWithFileLabelAttribute>()?.FileLabel == text)
                    return (T)field.GetValue(null);
            throw new InvalidDataException($"'{text}' is not a value of {typeof(T).Name}.");
        }

        /// <summary>True when every value of this object has been read.</summary>
        public bool getIsEndOfObject() => m_nextValue >= m_values.Count;

        /// <summary>Adds a child object, written through the element returned.</summary>
        public SerialHierarchicalObjectElement beginWriteNewObject(string name)
        {
            var child = NewObject(name);
            m_element.Add(child);
            return new SerialHierarchicalObjectElement(child);
        }

        /// <summary>Closes the child begun last; a child is complete once written, so nothing is left to do.</summary>
        public void endWriteNewObject() { }

        /// <summary>The object's name.</summary>
        public string Name => (string)m_element.Attribute("name");

        /// <summary>The next child object after the last one read, whatever its name, or null when there is none.</summary>
        public SerialHierarchicalObjectElement ReadObjectElement() =>
            m_nextChild < m_children.Count ? new SerialHierarchicalObjectElement(m_children[m_nextChild++]) : null;

        /// <summary>The next child object with this name after the last one read, or null when there is none.</summary>
        public SerialHierarchicalObjectElement ReadObjectElement(string name)
        {
            for (int i = m_nextChild; i < m_children.Count; i++)
            {
                if ((string)m_children[i].Attribute("name") == name)
                {
                    m_nextChild = i + 1;
                    return new SerialHierarchicalObjectElement(m_children[i]);
                }
            }
            return null;
        }

        private XElement Next(string type)
        {
            if (m_nextValue >= m_values.Count)
                throw new EndOfStreamException($"No value left in object '{(string)m_element.Attribute("name")}'.");
            var e = m_values[m_nextValue];
            if (e.Name != type)
                throw new InvalidDataException($"Expected a value of type '{type}', found '{e.Name}' in object '{(string)m_element.Attribute("name")}'.");
            m_nextValue++;
            return e;
        }
    }
}
