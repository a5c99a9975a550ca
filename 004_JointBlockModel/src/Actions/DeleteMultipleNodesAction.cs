using devDept.Geometry;
using RFC;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Rocscience.RTree;
using JointBlock_Model.Model;

namespace JointBlock_Model.Actions
{
    /// <summary>
    /// Action to delete nodes from graph; subclass of 
    /// RFC.DeleteMultipleNodesAction. This class overrides the base class in order
    /// to emit JointBlock_Model specific Events for joint affects.
    /// </summary>
    public class DeleteMultipleNodesAction : RFC.DeleteMultipleNodesAction
    {
        /// <summary>
        /// Deletes the nodes and additionally reports whether any removed node carries the
        /// joint-surface role, so joint traces can be refreshed.
        /// </summary>
        public DeleteMultipleNodesAction(CAD3DGraph graph, IReadOnlyList<CAD3DNode> nodes)
            : base(nodes, graph, true, false)
        {
            // Results is marked as affected when any sub-action affects it.
            var resultsAffects = getAnySubActionsAffectKey("Results");
            Affects["Results"] = resultsAffects;

            var toAffect = nodes.Any(x => (x.Role == CAD3DGraph.JOINTSURFACE_ROLE));
            Affects[JointAffects.AFFECTS_JOINT_TRACES] = toAffect;
        }           
    }
}
