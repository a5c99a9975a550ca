using System.Collections.Generic;
using devDept.Eyeshot.Entities;

using JointBlock_Model;

using RFC;

namespace SolveTor
{
    /// <summary>
    /// Partition action whose divide-all step splits the inactive excavations and splits by the
    /// project's joint surfaces.
    /// </summary>
    public class JointSurfacePartitionExternalAction : RFC.PartitionExternalAction
    {
        public JointSurfacePartitionExternalAction(CAD3DGraph graph, IEnumerable<IGraphGeometryNode> inactv_exps = null, IEnumerable<IGraphGeometryNode> inactv_spls = null)
            : base(graph, inactv_exps, inactv_spls)
        {
        }


        /// <summary>Adds a joint surface divide-all operation to the graph.
        /// </summary>
        /// <returns>True if the node was succesfully added.</returns>
        protected override bool addNode()
        {
            updateGeomArgs();

            // When the graph is not a AlroRioGraph the operation is null and addNode
            // reports failure.
            AlroRioGraph modelGraph = _graph as AlroRioGraph;
            DivideAllOperationNode expOp = modelGraph?.addJointSurfaceDivideAll(this._inactvExps, this._inactvSpls, this.GeomArgs, this.Worker);
            _op = expOp;
            return expOp != null;
        }


    }
}
