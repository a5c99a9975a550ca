using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using RFC.IO;

namespace RFC
{
    public partial class ActivePieces
    {
        /// <summary>The user's named groups of nodes, by node UID; saved in the project file.</summary>
        public Dictionary<string, List<string>> SelectionGroups { get; } = new Dictionary<string, List<string>>();

        /// <summary>Writes the selection groups to the archive entry.</summary>
        public void save_in_archive(string key, Archiver archive)
        {
            var xml = new XElement("SelectionGroups", SelectionGroups.Select(g =>
                new XElement("Group", new XAttribute("Name", g.Key), g.Value.Select(u => new XElement("Node", u)))));
            archive.serialize(key, s => xml.Save(s));
        }

        /// <summary>Reads the selection groups from the archive entry, if it has one.</summary>
        public void load_from_archive(Project project, string key, Archiver archive)
        {
            SelectionGroups.Clear();
            if (!archive.file_exists(key))
                return;
            using (Stream s = archive.deserialize(key))
                foreach (XElement g in XElement.Load(s).Elements("Group"))
                    SelectionGroups[(string)g.Attribute("Name")] = g.Elements("Node").Select(x => x.Value).ToList();
        }
    }
}
