using RFC;
using System;
using System.Collections.Generic;
using System.Linq;

namespace JointBlock_Model.Model
{
    /// <summary>
    /// Utility class to handle visibility of joint nodes in the Structural Analysis Stage. Methods from this class show or hide the elements of interest in the visualization 
    /// </summary>
    public static class JointsVisibilityUtility
    {
        /// <summary>
        /// Hide all non-leaf nodes of Measured and Synthetic Jont Nodes
        /// </summary>
        /// <param name="geomGraph"> Graph on which the hiding operation is performed </param>
        ///<exception cref = "ArgumentNullException"> Graph cannot be null</exception>

        public static void HideNonLeafJointsNodes(CAD3DGraph geomGraph)
        {
            if (geomGraph == null)
            {
                throw new ArgumentNullException("Input cannot be null.");
            }

            // The null check above means the null-conditional here never short-circuits; only
            // GeometryNode implementations are hidden, others are skipped below.
            var jointNodes = geomGraph?.GeometryNodes.OfType<IJointsNodeInterface>();
            // UIDs already walked by FindLeafNode, so a joint node reached from an earlier chain
            // is not walked again.
            HashSet<string> processedNodes = new HashSet<string>();

            foreach (IJointsNodeInterface jointNode in jointNodes)
            {
                GeometryNode jointGeomnode = jointNode as GeometryNode;
                if (jointGeomnode != null && !processedNodes.Contains(jointGeomnode.UID))
                {
                    // Only the first child is followed at each level, so branches other than the
                    // first are not reached from this node.
                    var leafNode = FindLeafNode(jointGeomnode, processedNodes);
                    if (leafNode != null)
                    {
                        // Only the ancestors are hidden; the leaf itself keeps its current
                        // visibility.
                        if (leafNode is GeometryNode)
                            SetAllParentsNodesVisibility(leafNode, false);
                    }
                }
            }
        }
        /// <summary>
        /// Helper method to set visibility of parent nodes of the starting node
        /// </summary>
        /// <param name="leafNode"> Leaf node from which the visibility operation is performed </param>
        /// <param name="visibility"> Set visibility value to the ordeal nodes </param>
        static void SetAllParentsNodesVisibility(CAD3DNode leafNode, bool visibility)
        {
            if (leafNode == null)
                return;

            // Recursion climbs every parent branch; a node shared by two branches is visited once
            // per path, which repeats the same assignment.
            foreach (var node in leafNode.Parents)
            {
                if (node is GeometryNode geonode)
                    geonode.IsVisibleOverride = visibility;
                if (node.Parents != null && node.Parents.Count != 0)
                    SetAllParentsNodesVisibility(node, visibility);
            }
        }

        /// <summary>
        /// Set external geometry visibility along with measured joint nodes
        /// </summary>
        /// <param name="isVisible"> Set visibility value to the candidate nodes</param>
        /// <param name="geomGraph"> Graph on which this method is performed</param>
        public static void SetExternalVisibility(bool isVisible, CAD3DGraph geomGraph)
        {
            // External pieces that are not model leaves are always hidden, even when isVisible is
            // true.
            List<CAD3DNode> propNode = geomGraph.Nodes.Where(x => CAD3DGraph.GetIsExternalPiece(x)).ToList();

            IEnumerable<GeometryNode> leaves = geomGraph.getModelLeaves();

            foreach (var node in propNode)
            {
                var geometryNode = node as GeometryNode;
                if (geometryNode != null)
                {
                    // Set the visibility of the model leaf node
                    geometryNode.IsVisibleOverride = isVisible && leaves.Contains(geometryNode) ? isVisible : false;
                }
            }
        }

        /// <summary>
        /// Set joint visibility 
        /// </summary>
        /// <param name="isVisible"> Set visibility value to the candidate nodes</param>
        /// <param name="geomGraph"> Graph on which this method is performed</param>
        public static void SetJointVisibility(bool isVisible, CAD3DGraph geomGraph)
        {
            // Same rule as SetExternalVisibility: only joint nodes that are model leaves can be
            // shown, all others are forced hidden.
            List<IJointsNodeInterface> propNode = geomGraph.Nodes.OfType<IJointsNodeInterface>().ToList();

            IEnumerable<GeometryNode> leaves = geomGraph.getModelLeaves();

            foreach (var node in propNode)
            {
                var jointGeomNode = node as GeometryNode;
                if (jointGeomNode != null)
                {
                    // Set the visibility of the bottom-most node
                    jointGeomNode.IsVisibleOverride = isVisible && leaves.Contains(jointGeomNode) ? isVisible : false;
                }
            }
        }

        /// <summary>
        /// Find leaf node by traversing the tree structure
        /// </summary>
        /// <param name="startingNode"> Node from which the leaf node is found </param>
        /// <param name="processedNodes"> Initialize the set or processed nodes</param>
        private static CAD3DNode FindLeafNode(CAD3DNode startingNode, HashSet<string> processedNodes = null)
        {
            // A null start, or a node with no children, counts as the leaf and is returned as is.
            if (startingNode == null || startingNode.Children == null || startingNode.Children.Count == 0)
            {
                if (startingNode != null)
                {
                    processedNodes?.Add(startingNode.UID);
                }
                return startingNode;
            }
            processedNodes?.Add(startingNode.UID);
            // processedNodes is not passed on, so only the starting node and the final leaf are
            // recorded as processed, not the nodes between them.
            return FindLeafNode(startingNode.Children.First());
        }
    }
}
