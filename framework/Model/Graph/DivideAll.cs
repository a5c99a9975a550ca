using System.Collections.Generic;
using System.Linq;
using devDept.Eyeshot.Entities;

namespace RFC
{
    /// <summary>A node of the model graph seen by the geometry operations: its name and ID.</summary>
    public interface IGraphGeometryNode
    {
        string UID { get; }
        string Name { get; }
    }

    public partial class GeometryNode : IGraphGeometryNode { }

    /// <summary>
    /// Divides the model's volumes (exps: the external volume leaves but the tunnels' reprofiles, less the inactive ones) by the
    /// splitting surfaces (spls: here the reprofiles, told by their node type, as one read from a file holds the role "Geology";
    /// subclasses add theirs, less the inactive ones). Each piece becomes a child geometry node with the role and the staged
    /// properties of the volume it came from. The volumes divided and the reprofiles become its parents.
    /// </summary>
    public partial class DivideAllOperationNode : OperationNode
    {
        private readonly HashSet<IGraphGeometryNode> _inactiveExps;
        private readonly HashSet<IGraphGeometryNode> _inactiveSpls;

        public DivideAllOperationNode(string uid, string name, IEnumerable<IGraphGeometryNode> inactive_exps, IEnumerable<IGraphGeometryNode> inactive_spls,
            CAD3DGraph graph, GeomProcArgs gpa, RFCBackgroundWorker bw) : base(uid, name, graph)
        {
            _inactiveExps = new HashSet<IGraphGeometryNode>(inactive_exps ?? Enumerable.Empty<IGraphGeometryNode>());
            _inactiveSpls = new HashSet<IGraphGeometryNode>(inactive_spls ?? Enumerable.Empty<IGraphGeometryNode>());
            GeomArgs = gpa;
            Worker = bw;
            Role = CAD3DGraph.OPERATION_ROLE;
        }

        public GeomProcArgs GeomArgs { get; set; }
        public RFCBackgroundWorker Worker { get; set; }

        private List<GeometryNode> _excavations = new List<GeometryNode>();

        protected virtual bool getExps(out IEnumerable<IGraphGeometryNode> igns)
        {
            igns = GeomGraph.getExternalVolumeLeaves().Where(g => !_inactiveExps.Contains(g) && !(g is ReprofileNode)).ToList();
            return true;
        }

        protected virtual bool getSpls(out IEnumerable<IGraphGeometryNode> igns)
        {
            igns = _excavations;
            return true;
        }

        /// <summary>The volumes it divides and the excavation volumes that divide them become its parents.</summary>
        public void attachToVolumes()
        {
            if (!getExps(out var exps))
                return;
            _excavations = GeomGraph.getExternalVolumeLeaves().Where(g => g is ReprofileNode).ToList();
            foreach (GeometryNode exp in exps.OfType<GeometryNode>().Concat(_excavations))
            {
                addParent(exp);
                exp.attachOperation(this);
            }
        }

        public override bool perform()
        {
            if (!getSpls(out var spls))
                return false;
            var cutters = spls.Where(s => !_inactiveSpls.Contains(s)).OfType<GeometryNode>().ToList();
            var pieces = new List<GeometryNode>();
            foreach (GeometryNode exp in Parents.OfType<GeometryNode>().Except(_excavations))
            {
                var volume = exp.CleanEntity as Mesh;
                var divided = volume == null ? null : CM2Util.Boolean.Divide(volume, cutters.SelectMany(g => g.CleanEntities.OfType<Mesh>()).ToList(), GeomArgs);
                if (divided == null)
                    return false;
                for (int i = 0; i < divided.Count; i++)
                {
                    var piece = new DerivedGeometryNode(System.Guid.NewGuid().ToString(), $"{exp.Name} {i + 1}", null, divided[i], this, GeomGraph, true, false) { Role = exp.Role };
                    piece.AppliedProperties.SetDefaultValue(exp.AppliedProperties.DefaultValue);
                    piece.AppliedProperties.AddRange(exp.AppliedProperties.StageValues);
                    pieces.Add(piece);
                }
            }
            clearChildren();
            foreach (var piece in pieces)
                addChild(piece);
            return true;
        }
    }

    /// <summary>A divide-all whose pieces keep the faces of the volume and of the surfaces that cut it.</summary>
    public class FacePreservingDivideAllOperationNode : DivideAllOperationNode
    {
        public FacePreservingDivideAllOperationNode(string uid, string name, IEnumerable<IGraphGeometryNode> inactive_exps, IEnumerable<IGraphGeometryNode> inactive_spls,
            CAD3DGraph graph, GeomProcArgs gpa, RFCBackgroundWorker bw) : base(uid, name, inactive_exps, inactive_spls, graph, gpa, bw)
        {
        }
    }

    /// <summary>Divides the model's volumes by a divide-all operation; undo takes the operation and its pieces out.</summary>
    public class PartitionExternalAction : UndoableAction
    {
        protected CAD3DGraph _graph;
        protected IEnumerable<IGraphGeometryNode> _inactvExps;
        protected IEnumerable<IGraphGeometryNode> _inactvSpls;
        protected OperationNode _op;
        private bool _added;

        public PartitionExternalAction(CAD3DGraph graph, IEnumerable<IGraphGeometryNode> inactv_exps = null, IEnumerable<IGraphGeometryNode> inactv_spls = null)
            : base("Divide Volumes")
        {
            _graph = graph;
            _inactvExps = inactv_exps;
            _inactvSpls = inactv_spls;
            Affects.Add("Mesh", true);
            Affects.Add("Results", true);
        }

        public GeomProcArgs GeomArgs { get; set; }
        public RFCBackgroundWorker Worker { get; set; }

        /// <summary>Gives the operation default geometry settings when none were set.</summary>
        protected void updateGeomArgs()
        {
            if (GeomArgs == null)
                GeomArgs = new GeomProcArgs(CM2Util.VolumeSkin.PartitionSettings.Quality.ConformalCorners);
        }

        /// <summary>Makes the operation and adds it to the graph.</summary>
        protected virtual bool addNode()
        {
            updateGeomArgs();
            _op = _graph.addGeomProcOperationNode(new DivideAllOperationNode(System.Guid.NewGuid().ToString(), "<divide>", _inactvExps, _inactvSpls, _graph, GeomArgs, Worker), GeomArgs, Worker);
            return _op != null;
        }

        public override bool Do()
        {
            if (!_added)
                return _added = addNode();
            return _graph.addExistingNode(_op);
        }

        public override bool Undo() => _op != null && _graph.removeSubTreeFromGraph(_op);
    }

    public partial class CAD3DGraph
    {
        /// <summary>Attaches a divide-all operation to the volumes it divides and performs it; null when it fails.</summary>
        public T addGeomProcOperationNode<T>(T op, GeomProcArgs gpa, RFCBackgroundWorker bw) where T : DivideAllOperationNode
        {
            if (op == null)
                return null;
            op.GeomArgs = op.GeomArgs ?? gpa;
            op.Worker = op.Worker ?? bw;
            op.attachToVolumes();
            if (!op.perform())
            {
                foreach (var parent in op.Parents)
                    parent.Children.Remove(op);
                removeSubTreeFromGraph(op);
                return null;
            }
            return op;
        }
    }
}
