/*
 * Trim operation that takes already cropped meshes and creates one trimmed node of the matching
 * kind for a measured, synthetic or joint surface joints node. It copies the source node's
 * property onto the new node and links it below the operation. The cropped meshes and trim volume
 * IDs come in through the constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Eyeshot.Entities;
using RFC;

namespace JointBlock_Model.Model
{
    public class JointsTrimOperationNode : JointsAlteringOperationNode
    {
        public const string NodeFileLabel = "JointsTrimOperationNode";

        private List<Mesh> _croppedJoints;
        private GeometryNode _jointsNode;
        private IEnumerable<string> _trimVolumesIDs;

        public JointsTrimOperationNode(string uid, string name, CAD3DGraph graph, List<Mesh> croppedJoints, GeometryNode jointsNode, IEnumerable<string> trimVolumesIDs)
            : base(uid, name, graph)
      
        {
            FileLabel = NodeFileLabel;
            _croppedJoints = croppedJoints;
            _jointsNode = jointsNode;
            _trimVolumesIDs = trimVolumesIDs;
        }


        public override bool perform()
        {
            // _jointsNode must be non-null here; a source named Set1, for example, gives
            // Set1_trimmed.
            string newTrimName = _jointsNode.Name + "_trimmed";

            if (_croppedJoints != null && _croppedJoints.Any())
            {
                // Measured and synthetic trim nodes receive every cropped mesh.
                if (_jointsNode is MeasuredJointsBase)
                {
                    //Makes new trim node
                    var trimNode = new MeasuredJointsTrimNode(Guid.NewGuid().ToString(), newTrimName, GeomGraph, false, _croppedJoints, (MeasuredJointsBase)_jointsNode, _trimVolumesIDs);
                    //Initializes its property
                    trimNode.ApplyPropertyForAllStages(((MeasuredJointsBase)_jointsNode).measuredJointData);
                    //Incorporates it into the tree structure
                    this.SetOperationNodeParentsAndChildren(trimNode, _jointsNode);
                }
                else if (_jointsNode is SyntheticJointsBase)
                {
                    // Built with null synthetic parameters; the source's SyntheticJointData is
                    // applied on the next line.
                    var trimNode = new SyntheticJointsTrimNode(Guid.NewGuid().ToString(), newTrimName, null, GeomGraph, false, _croppedJoints, (SyntheticJointsBase)_jointsNode, _trimVolumesIDs);
                    trimNode.ApplyPropertyForAllStages(((SyntheticJointsBase)_jointsNode).SyntheticJointData);
                    this.SetOperationNodeParentsAndChildren(trimNode, _jointsNode);
                }
                else if (_jointsNode is JointSurfaceBase)
                {
                    // A joint surface trim node keeps only the first cropped mesh.
                    var trimNode = new JointSurfaceTrimGeometryNode(Guid.NewGuid().ToString(), newTrimName, _croppedJoints?[0], GeomGraph, _trimVolumesIDs, false);
                    trimNode.ApplyPropertyForAllStages(((JointSurfaceBase)_jointsNode).JointProperty);
                    this.SetOperationNodeParentsAndChildren(trimNode, _jointsNode);
                }
            }
            else
            {
                // Fails only when there are no cropped meshes. A joints node of none of the three
                // kinds creates nothing but still returns true.
                return false;
            }
            return true;
        }
    }
}
