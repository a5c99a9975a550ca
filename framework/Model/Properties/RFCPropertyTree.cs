using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace RFC
{
    /// <summary>How a node of a property tree is shown; a node is shown under the filters it passes.</summary>
    [Flags]
    public enum eRFCPropertyTreeFilters
    {
        FILTER_STANDARD = 1 << 0,
        FILTER_ACTIVE = 1 << 1,
        FILTER_READ_ONLY = 1 << 2,
        FILTER_DESIGN_FACTORS = 1 << 3,
        READ_ONLY = 1 << 4,
        BOLD = 1 << 5,
        ICON = 1 << 6,
        MINIMIZE = 1 << 7,
        HIDE_SUBPROPERTIES = 1 << 8,
        HIDE_ALWAYS = 1 << 9,
        SilentTreeFilter = 1 << 10,
        USER = 1 << 11,
        SYSTEM = 1 << 12
    }

    /// <summary>The filters a node carries; it passes a view that shows any of them.</summary>
    public class RFCPropertyFilter
    {
        public eRFCPropertyTreeFilters Filters { get; }

        public RFCPropertyFilter(params eRFCPropertyTreeFilters[] filters)
        {
            Filters = filters.Aggregate((eRFCPropertyTreeFilters)0, (a, f) => a | f);
        }

        public virtual bool Passes(eRFCPropertyTreeFilters shown) => (Filters & shown) != 0;

        public static implicit operator RFCPropertyFilter(eRFCPropertyTreeFilters filter) => new RFCPropertyFilter(filter);
    }

    /// <summary>Passes the views that show none of its filters.</summary>
    public class RFCPropertyNotFilter : RFCPropertyFilter
    {
        public RFCPropertyNotFilter(params eRFCPropertyTreeFilters[] filters) : base(filters) { }

        public override bool Passes(eRFCPropertyTreeFilters shown) => !base.Passes(shown);
    }

    /// <summary>A node of a property tree: a heading or a member name, its filter and its children.</summary>
    public class RFCTreeNode
    {
        public RFCTreeNode(string name, RFCPropertyFilter filter)
        {
            Name = name;
            Filter = filter;
        }

        public string Name { get; }
        public RFCPropertyFilter Filter { get; }
        public List<RFCTreeNode> Children { get; } = new List<RFCTreeNode>();
    }

    /// <summary>
    /// A node on an object's members. A tree's root is one: when a tree is added into another with its root's
    /// thisVariableName set, the root comes along as a child and its nodes are reached through that member of the
    /// outer tree's object.
    /// </summary>
    public class RFCPropertyNode : RFCTreeNode
    {
        public RFCPropertyNode(object owner, string name, RFCPropertyFilter filter) : base(name, filter)
        {
            Owner = owner;
        }

        public object Owner { get; }
        public string thisVariableName { get; set; }
    }

    /// <summary>
    /// The members of an object that the property editor shows, in order and nested. Nodes are numbered
    /// in the order they are added; AddNode… return that number for adding children under it.
    /// </summary>
    public partial class RFCPropertyTree
    {
        private readonly List<RFCTreeNode> _nodes = new List<RFCTreeNode>();
        private readonly RFCPropertyNode _root;
        private RFCTreeNode _current;

        public RFCPropertyTree(object owner)
        {
            Owner = owner;
            _root = new RFCPropertyNode(owner, null, null);
            _current = _root;
        }

        public object Owner { get; }

        public RFCTreeNode GetRootNode() => _root;

        /// <summary>The node added last.</summary>
        public RFCTreeNode GetCurrentNode() => _current;

        public int AddNodeToRoot(string name, RFCPropertyFilter filter = null) => Add(_root, new RFCPropertyNode(Owner, name, filter));

        public int AddNodeAsChild(int parent, string name, RFCPropertyFilter filter = null) => Add(_nodes[parent], new RFCPropertyNode(Owner, name, filter));

        /// <summary>Adds the other tree under the root (its root itself when named by thisVariableName, else its top nodes); returns the number of the last node added.</summary>
        public int AddSubTreeToRoot(RFCPropertyTree tree) => AddSubTree(_root, tree);

        public int AddSubTreeAsChild(int parent, RFCPropertyTree tree) => AddSubTree(_nodes[parent], tree);

        /// <summary>The property's tree and, for a tabbed property, each tab's tree under a heading named after the tab.</summary>
        public static RFCPropertyTree BuildFullTree(IRFCProperty property, IStagedProject proj)
        {
            RFCPropertyTree tree = property.buildTree(proj);
            if (property is ITabbedProperty tabbed)
                foreach (string tab in tabbed.GetTabHeaders(proj))
                {
                    var heading = new RFCTreeNode(tab, null);
                    tree.Add(tree._root, heading);
                    tree.AddSubTree(heading, tabbed.GetTabPropertyTree(tab, proj));
                }
            return tree;
        }

        /// <summary>
        /// The distributions of the members this tree shows that are marked StatisticalProperty, each kept in its
        /// owner's StatsDictionary under the member name (added, fixed, where the map has none); a number member's
        /// value is its mean.
        /// </summary>
        public List<StatsDistribution> GetStatisticalVariables()
        {
            var all = new List<StatsDistribution>();
            AddStatisticalVariables(_root, all);
            return all;
        }

        private static void AddStatisticalVariables(RFCTreeNode node, List<StatsDistribution> all)
        {
            foreach (RFCTreeNode child in node.Children)
            {
                object owner = (child as RFCPropertyNode)?.Owner;
                PropertyInfo pi = child.Name != null ? owner?.GetType().GetProperty(child.Name) : null;
                if (pi?.GetCustomAttribute<StatisticalPropertyAttribute>() != null && owner is IRFCStatsProperty stats)
                {
                    if (!stats.GetStatsMap().TryGetValue(child.Name, out StatsDistribution d))
                        stats.GetStatsMap()[child.Name] = d = new StatsDistribution();
                    if (pi.GetValue(owner) is double mean)
                        d.mean = mean;
                    d.prop_name = child.Name;
                    d.backing_class = owner;
                    all.Add(d);
                }
                AddStatisticalVariables(child, all);
            }
        }

        private int AddSubTree(RFCTreeNode parent, RFCPropertyTree tree)
        {
            if (tree._root.thisVariableName != null)
                return Add(parent, tree._root);
            int last = -1;
            foreach (RFCTreeNode n in tree._root.Children)
                last = Add(parent, n);
            return last;
        }

        private int Add(RFCTreeNode parent, RFCTreeNode node)
        {
            parent.Children.Add(node);
            _nodes.Add(node);
            _current = node;
            return _nodes.Count - 1;
        }
    }
}
