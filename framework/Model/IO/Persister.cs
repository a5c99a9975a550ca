using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace RFC
{
    /// <summary>Constants of the project files; programs add their own labels and versions.</summary>
    public class RFCPersisterConstants
    {
        public const string RFC_CAD_MODEL_VERSION_LABEL = "RFC_CAD_MODEL_VERSION_LABEL";
        public const double RFC_CAD_MODEL_VERSION = 3.0;
    }

    /// <summary>A named group of properties the user made (e.g. joint sets studied together), by property ID.</summary>
    public class GroupModel : PropertyChangedRaiser, IXMLConvertible
    {
        public string Name { get; set; } = "";
        public ObservableCollection<string> PropertyIDs { get; } = new ObservableCollection<string>();

        public void fromXML(XObjectElement x, XDocumentWithMetadata xDoc)
        {
            Name = x.Item("Name", Name);
            PropertyIDs.Clear();
            foreach (XObjectElement id in x.ObjectElements("PropertyID"))
                PropertyIDs.Add(id.Value);
        }

        public XObjectElement toXML(XObjectElement x, XDocumentWithMetadata xDoc)
        {
            x.Item("Name", Name);
            foreach (string id in PropertyIDs)
                x.Add(new XObjectElement("PropertyID", typeof(string), id));
            return x;
        }
    }

    public partial class StagedProject
    {
        /// <summary>The user's groups of properties.</summary>
        public ObservableCollection<GroupModel> Groups { get; } = new ObservableCollection<GroupModel>();
    }
}

namespace RFC.IOCore
{
    /// <summary>Reads and writes the parts of a project file every staged project has.</summary>
    public class Persister
    {
        /// <summary>Reads the groups written by SaveGroupInformation (none when the file has no such element).</summary>
        protected static void ReadGroupInformation(XObjectElement xGroups, StagedProject project, XDocumentWithMetadata xDoc)
        {
            project.Groups.Clear();
            if (xGroups == null)
                return;
            foreach (XObjectElement xGroup in xGroups.ObjectElements("Group"))
            {
                var group = new GroupModel();
                group.fromXML(xGroup, xDoc);
                project.Groups.Add(group);
            }
        }

        protected static XObjectElement SaveGroupInformation(XObjectElement xGroups, StagedProject project, XDocumentWithMetadata xDoc)
        {
            foreach (GroupModel group in project.Groups)
                xGroups.Add(group.toXML(new XObjectElement("Group", typeof(GroupModel)), xDoc));
            return xGroups;
        }
    }
}
