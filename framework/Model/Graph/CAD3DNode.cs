using System.Collections.Generic;
using System.Linq;

namespace RFC
{
    /// <summary>
    /// A node of the model graph (a DAG): geometry nodes hold entities, operation nodes make new
    /// geometry from their parents. Links are kept one way per call: addChild and addParent each
    /// set one side.
    /// </summary>
    public abstract partial class CAD3DNode : PropertyChangedRaiser
    {
        protected CAD3DNode(string uid, string name, CAD3DGraph graph)
        {
            UID = uid;
            Name = name;
            GeomGraph = graph;
            FileLabel = GetType().Name;
        }

        public string UID { get; protected set; }
        public string Name { get; set; }
        public string Role { get; set; } = "";
        /// <summary>The label under which the node is stored in a project file (its class name unless the class gives another).</summary>
        public string FileLabel { get; set; }
        public string NodeType { get; set; } = "";
        public CAD3DGraph GeomGraph { get; protected set; }

        public List<CAD3DNode> Children { get; } = new List<CAD3DNode>();
        public List<CAD3DNode> Parents { get; } = new List<CAD3DNode>();

        /// <summary>Adds the child (once); a node added below a node of the graph joins the graph with its subtree.</summary>
        public void addChild(CAD3DNode child)
        {
            if (!Children.Contains(child))
                Children.Add(child);
            if (GeomGraph != null && GeomGraph.Contains(this))
                GeomGraph.register(child);
        }

        public void addParent(CAD3DNode parent)
        {
            if (!Parents.Contains(parent))
                Parents.Add(parent);
        }

        /// <summary>Unlinks the children; a child left without parents leaves the graph with its subtree.</summary>
        public void clearChildren()
        {
            foreach (var child in Children.ToList())
            {
                child.Parents.Remove(this);
                if (child.Parents.Count == 0)
                    GeomGraph?.unregister(child);
            }
            Children.Clear();
        }

        public override string ToString() => Name;
    }

    /// <summary>A node that makes its children from its parents.</summary>
    public abstract partial class OperationNode : CAD3DNode
    {
        protected OperationNode(string uid, string name, CAD3DGraph graph) : base(uid, name, graph) { }

        /// <summary>Builds the children; false when nothing could be made.</summary>
        public virtual bool perform() => true;
    }

    /// <summary>A joint or surface node whose geometry is needed as soon as the project opens.</summary>
    public interface IAmRequiredImmediately { }

    /// <summary>A geometry node that takes no part in the analysis (annotation).</summary>
    public interface IUnusableGeometryNode { }

    /// <summary>A node that can carry user tags.</summary>
    public interface ITaggable { }

    public interface ICanNodeBeModified
    {
        bool CanNodeBeModified();
    }

    /// <summary>A surface that can be rebuilt from an edited mesh.</summary>
    public interface IPersistentSurface
    {
        IPersistentSurface CreateUpdate(MeshWithUserDefinedEdges m, IPersistentSurface prev);
    }

    /// <summary>An applicator that keeps the parameters of the wizard that placed it.</summary>
    public interface IBCApplicationProvider
    {
        BCApplicationWizardParameters bc_application_parameters { get; set; }
    }

    /// <summary>Settings that can take the values of another instance of their type.</summary>
    public interface ICopyableSettings
    {
        void copy_settings(object other);
    }
}
