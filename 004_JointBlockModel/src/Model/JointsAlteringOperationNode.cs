/*
 * Base for operations that derive an altered joints node, with a helper that links the joints node
 * to the operation and the operation to the altered result.
 */
using RFC;

namespace JointBlock_Model.Model
{
    public abstract class JointsAlteringOperationNode : OperationNode
    {
        public JointsAlteringOperationNode(string uid, string name, CAD3DGraph graph) 
            : base(uid, name, graph)
        { }

        public virtual void SetOperationNodeParentsAndChildren(GeometryNode trimmedNode, GeometryNode jointsNode)
        {
            // Does nothing if either node is null.
            if (trimmedNode == null || jointsNode == null)
            {
                return;
            }

            jointsNode.attachOperation(this);
            addParent(jointsNode);
            trimmedNode.addParent(this);
            addChild(trimmedNode);
        }
    }
}
