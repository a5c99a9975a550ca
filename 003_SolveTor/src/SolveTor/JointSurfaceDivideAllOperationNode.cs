/*
 * Divides geometry as its base class does, but its getSpls adds the AlroRioGraph's leaf joint
 * surface geometry nodes to the nodes the base returns, so joint surfaces take part in the divide.
 * Every instance gets a new GUID string as its ID and the name "<constrained divide>".
 */
using System.Linq;
using RFC;
namespace SolveTor
{
    public class JointSurfaceDivideAllOperationNode : FacePreservingDivideAllOperationNode
    {
        public JointSurfaceDivideAllOperationNode(
         CAD3DGraph g,
         System.Collections.Generic.IEnumerable<IGraphGeometryNode> inactive_exps = null,
         System.Collections.Generic.IEnumerable<IGraphGeometryNode> inactive_spls = null,
         GeomProcArgs gpa = null,
         RFCBackgroundWorker bw = null)
         : base(System.Guid.NewGuid().ToString(), "<constrained divide>", inactive_exps, inactive_spls, g, gpa, bw)
        {
        }

        protected override bool getSpls(out System.Collections.Generic.IEnumerable<IGraphGeometryNode> igns)
        {
            base.getSpls(out igns);
            // Needs GeomGraph to be a AlroRioGraph; any other graph type makes the cast
            // null and this line throws.
            igns = igns.Concat((GeomGraph as AlroRioGraph).getLeafJointSurfaceGeometryNodes());
            if (igns == null)
                return false;
            return true;
        }
    }

}
