using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using devDept.Geometry;
using RFC.IO;

namespace RFC
{
    /// <summary>
    /// What is picked in the model's view: the selected nodes, the level of entity a pick selects, the last
    /// node and point hit, and the user's named selection groups (saved in the project file).
    /// </summary>
    public class ActivePieces : PropertyChangedRaiser
    {
        public ActivePieces(CAD3DGraph graph)
        {
            Graph = graph;
        }

        public CAD3DGraph Graph { get; }
        public EntityLevel EntityLevelSelectionFilter { get; set; } = EntityLevel.GeometryNode;
        public ObservableCollection<GeometryNode> SelectedNodes { get; } = new ObservableCollection<GeometryNode>();
        public GeometryNode HitNode { get; set; }
        public Point3D HitPoint { get; set; }
        /// <summary>Named groups of nodes, by node UID.</summary>
        public Dictionary<string, List<string>> SelectionGroups { get; } = new Dictionary<string, List<string>>();

        public void ClearSelection()
        {
            SelectedNodes.Clear();
            HitNode = null;
        }

        /// <summary>Before nodes leave the graph: they are no longer selected.</summary>
        public void OnNodesPreviewCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
                foreach (var n in e.OldItems.OfType<GeometryNode>())
                    SelectedNodes.Remove(n);
        }

        /// <summary>After the nodes change: selected nodes no longer in the graph are dropped.</summary>
        public void OnNodesCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            foreach (var n in SelectedNodes.Where(n => !Graph.Contains(n)).ToList())
                SelectedNodes.Remove(n);
            if (HitNode != null && !Graph.Contains(HitNode))
                HitNode = null;
        }

        /// <summary>Writes the selection groups to the archive entry (groups of nodes no longer in the graph lose them).</summary>
        public void save_in_archive(string key, Archiver archive)
        {
            var uids = new HashSet<string>(Graph.Nodes.Select(n => n.UID));
            var xml = new XElement("SelectionGroups", SelectionGroups.Select(g =>
                new XElement("Group", new XAttribute("Name", g.Key), g.Value.Where(uids.Contains).Select(u => new XElement("Node", u)))));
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

    public partial class CAD3DGraph
    {
        private ActivePieces _geometryDisplayControl;

        /// <summary>What is picked in the model's view.</summary>
        public ActivePieces GeometryDisplayControl => _geometryDisplayControl ?? (_geometryDisplayControl = new ActivePieces(this));
    }
}
