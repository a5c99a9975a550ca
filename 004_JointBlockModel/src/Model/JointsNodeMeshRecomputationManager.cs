using System;
using System.Collections.Generic;
using RFC;
using System.Linq;

namespace JointBlock_Model.Model
{
    /// <summary>
    /// Keeps, for each joints node, the last input snapshot, and for each action, the trimmed child
    /// detached from each joints node, so that the child can be re-attached if the node is
    /// recomputed.
    /// </summary>
    public class JointsNodeMeshRecomputationManager
    {
        // Holds references to Joints Node Data, to monitor changes in its parameters i.e. if current data repository != to node's repository data and user triggers a modify => Recomputation of Joints Mesh.
        private Dictionary<string, object> _nodeIdToJointData = new Dictionary<string, object>(); //key - NodeID object - JointsNodeDataRepository

        // Used to trim and re-attach children nodes after joints node mesh has been recomputed and an intersection joints node child has already been computed: Keeps track of the operation, so if "modify" is triggered child nodes of trimmed joints can be re-attached.
        private Dictionary<string, Dictionary<string, JointsAlteringOperationNode>> _actionIdToNodesChanged = new Dictionary<string, Dictionary<string, JointsAlteringOperationNode>>(); //key - actionID Value - <NodeID - Node>

        public JointsNodeMeshRecomputationManager() { }

        public bool ActionExists(string actionID)
        {
            if(actionID == null)
            {
                throw new ArgumentNullException("Input cannot be null.");
            }
            return _actionIdToNodesChanged.ContainsKey(actionID);
        }

        public void AddNewAction(string actionID)
        {
            if (actionID == null)
            {
                throw new ArgumentNullException("Input cannot be null.");
            }
            if(!_actionIdToNodesChanged.ContainsKey(actionID))
            {
                _actionIdToNodesChanged.Add(actionID, new Dictionary<string, JointsAlteringOperationNode>());
            }
        }

        public bool NodeExists(string nodeID)
        {
            if (nodeID == null)
            {
                throw new ArgumentNullException("Input cannot be null.");
            }
            return _nodeIdToJointData.ContainsKey(nodeID);
        }

        /// <summary>
        /// An existing node ID keeps its first data, and a later call does not replace it. Use the
        /// repository's update method to refresh it.
        /// </summary>
        public void AddNewNode<T>(string nodeID, IJointsNodeDataRepositoryComparator<T> data) where T : IJointsNodeDataRepositoryComparator<T>
        {
            if (nodeID == null || data == null)
            {
                throw new ArgumentNullException("Input cannot be null.");
            }
            if(!_nodeIdToJointData.ContainsKey(nodeID))
            {
                _nodeIdToJointData.Add(nodeID, data);
            }
        }

        public IJointsNodeDataRepositoryComparator<T> GetNodeData<T>(string nodeID) where T : IJointsNodeDataRepositoryComparator<T>
        {
            if (nodeID == null)
            {
                throw new ArgumentNullException("Input cannot be null.");
            }
            if(_nodeIdToJointData.ContainsKey(nodeID))
            {
                return _nodeIdToJointData[nodeID] as IJointsNodeDataRepositoryComparator<T>;
            }
            return null;
        }

        /// <summary>
        /// Nothing happens for an unknown action. Adding a node ID twice for the same action throws
        /// ArgumentException.
        /// </summary>
        public void AddUpdatedNodeIDInAction(string actionID, string nodeID)
        {
            if (actionID == null || nodeID == null)
            {
                throw new ArgumentNullException("Input cannot be null.");
            }
            if(_actionIdToNodesChanged.ContainsKey(actionID))
            {
                _actionIdToNodesChanged[actionID].Add(nodeID, null);
            }
        }

        /// <summary>
        /// Returns the live dictionary, or null when the action is unknown.
        /// </summary>
        public IReadOnlyDictionary<string, JointsAlteringOperationNode> GetPreviouslyUpdatedNodesInCurrentAction(string actionID)
        {
            if(actionID == null)
            {
                throw new ArgumentNullException("Input cannot be null.");
            }
            if(_actionIdToNodesChanged.ContainsKey(actionID))
            {
                return _actionIdToNodesChanged[actionID];
            }
            return null;
        }

        /// <summary>
        /// Only node IDs already recorded for the action are updated. Unknown pairs are ignored.
        /// </summary>
        public void UpdateJointsNodeChildReferenceInManager(string actionID, string nodeID, JointsTrimOperationNode newChildNode)
        {
            if(actionID == null || nodeID == null)
            {
                throw new ArgumentNullException("Input cannot be null.");
            }
            if(_actionIdToNodesChanged.ContainsKey(actionID) && _actionIdToNodesChanged[actionID].ContainsKey(nodeID))
            {
                _actionIdToNodesChanged[actionID][nodeID] = newChildNode;
            }
        }

        public JointsAlteringOperationNode GetJointsNodeChildReference(string actionID, string nodeID)
        {
            if (actionID == null || nodeID == null)
            {
                throw new ArgumentNullException("Input cannot be null.");
            }
            if(_actionIdToNodesChanged.ContainsKey(actionID) && _actionIdToNodesChanged[actionID].ContainsKey(nodeID))
            {
                return _actionIdToNodesChanged[actionID][nodeID];
            }
            return null;
        }

        //General update method to keep track of children of trimmed nodes (UI thread execution)
        public void UpdateChildNodeReference(string actionID, IJointsNodeCanRecomputeMeshInterface jointNode, CAD3DGraph rocSlopeModelGraph)
        {
            if(actionID == null || rocSlopeModelGraph == null || jointNode == null)
            {
                throw new ArgumentNullException("Input cannot be null.");
            }
            CAD3DNode cadNode = jointNode as CAD3DNode;
            if(cadNode != null)
            {
                CAD3DNode childNode = null;
                if(cadNode.Children.Count > 0)
                {
                    childNode = cadNode.Children.First();
                }
                JointsAlteringOperationNode previousUpdatedChild = GetJointsNodeChildReference(actionID, cadNode.UID);

                // When there is no child now but one was saved before, the saved entry is cleared
                // and that trimmed child is put back into the graph.
                if(childNode == null && previousUpdatedChild != null)
                {
                    /* Child Node == Null, Case: Mesh intersection recomputation or expansions produced no trimmed/expanded children, but previously trimmed child of current joints node still exists
                            Case Example: As intersection surface expands, joints not trimmed previously because mesh is overlapped, hence no trimmed volume child node (Mesh.intersects == false), but original trimmed child still exists.
                        Actions: previousUpdatedChild != null => Node was trimmed at some point in user simulation changes, thus this code block removes previously recomputed joints node child CAD3D subtree and re-attaches the OperationNode (Joints Mesh - Volume Trimmed Child) to CAD3DNode (Current Joints Node) in Graph
                    */
                    JointsTrimOperationNode previousTrimmedChild = previousUpdatedChild as JointsTrimOperationNode;
                    if(previousTrimmedChild != null)
                    {
                        UpdateJointsNodeChildReferenceInManager(actionID, cadNode.UID, null);
                        rocSlopeModelGraph.addExistingNode(previousTrimmedChild);
                    }
                }
                else if(childNode != null && previousUpdatedChild == null)
                {
                    JointsTrimOperationNode newTrimmedResult = childNode as JointsTrimOperationNode;
                    if(newTrimmedResult != null)
                    {
                        UpdateJointsNodeChildReferenceInManager(actionID, cadNode.UID, newTrimmedResult);
                        //Mesh intersection recomputation resulted in a trimmed volume child, so the trimmed child subtree is removed from the graph and kept for re-attachment
                        rocSlopeModelGraph.removeSubTreeFromGraph(newTrimmedResult, null);
                    }
                }
            }
        }
    }
}
