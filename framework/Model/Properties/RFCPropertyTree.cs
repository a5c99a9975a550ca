using System;
using System.Collections.Generic;
using System.Linq;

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

    /// <summary>A node: a property name of the tree's object (or a heading), its filter and its children.</summary>
    public class RFCTreeNode
    {
        public RFCTreeNode(object owner, string name, RFCPropertyFilter filter)
        {
            Owner = owner;
            Name = name;
            Filter = filter;
        }

        public object Owner { get; }
        public string Name { get; }
        public RFCPropertyFilter Filter { get; }
        public List<RFCTreeNode> Children { get; } = new List<RFCTreeNode>();
    }

    /// <summary>
    /// The members of an object that the property editor shows, in order and nested. Nodes are numbered
    /// in the order they are added; AddNode… return that number for adding children under it.
    /// </summary>
    public class RFCPropertyTree
    {
        private readonly List<RFCTreeNode> _nodes = new List<RFCTreeNode>();
        private readonly RFCTreeNode _root;
        private RFCTreeNode _current;

        public RFCPropertyTree(object owner)
        {
            Owner = owner;
            _root = new RFCTreeNode(owner, null, null);
            _current = _root;
        }

        public object Owner { get; }

        public RFCTreeNode GetRootNode() => _root;

        /// <summary>The node added last.</summary>
        public RFCTreeNode GetCurrentNode() => _current;

        public int AddNodeToRoot(string name, RFCPropertyFilter filter = null) => Add(_root, new RFCTreeNode(Owner, name, filter));

        public int AddNodeAsChild(int parent, string name, RFCPropertyFilter filter = null) => Add(_nodes[parent], new RFCTreeNode(Owner, name, filter));

        /// <summary>Adds the other tree's top nodes under the root; returns the number of the last one added.</summary>
        public int AddSubTreeToRoot(RFCPropertyTree tree) => AddSubTree(_root, tree);

        public int AddSubTreeAsChild(int parent, RFCPropertyTree tree) => AddSubTree(_nodes[parent], tree);

        private int AddSubTree(RFCTreeNode parent, RFCPropertyTree tree)
        {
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
