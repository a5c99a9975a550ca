using devDept.Eyeshot.Entities;
using RFC;
using System;
using System.Collections.Generic;
using System.Linq;

namespace JointBlock_Model.Model
{
    /// <summary>
    /// Graph operation that rebuilds a single JointTraceNode child from the stored traces and
    /// per-stage data each time it runs.
    /// </summary>
    public class JointTraceOperationNode : OperationNode
    {
        public const string NodeFileLabel = "JointTraceOperationNode";
        private IEnumerable<LinearPath> _jointTraceList;
        Dictionary<Stage, JointTraceData> _stage2JointTracePropertyDatas;

        /// <summary>
        /// Constructor for operation node that is to be added to the graph
        /// </summary>
        /// <param name="uid">Unique ID of the node</param>
        /// <param name="name">Name of the node</param>
        /// <param name="jointTraceList">List of LinearPath objects converted from input Joint Trace data</param>
        /// <param name="graph">Joint Block Graph</param>
        /// <param name="stage2JointTracePropertyDatas">Lookup table that stores a JointTraceData object for each stage</param>
        public JointTraceOperationNode(string uid, string name, IEnumerable<LinearPath> jointTraceList, CAD3DGraph graph, Dictionary<Stage, JointTraceData> stage2JointTracePropertyDatas = null): base(uid, name, graph)
        {
            this.FileLabel = NodeFileLabel;
            _jointTraceList = jointTraceList;
            _stage2JointTracePropertyDatas = stage2JointTracePropertyDatas;
        }

        /// <summary>
        /// Operation to be performed here. Adds a new child and sets the operation node as the parent of the new child node
        /// </summary>
        /// <returns>A boolean value to see if the operation has been performed</returns>
        public override bool perform()
        {
            // Clearing first keeps exactly one trace child after repeated performs.
            this.clearChildren();
            // A fresh GUID each run, so the child's UID changes on every perform.
            JointTraceNode jointTraceNode = new JointTraceNode(Guid.NewGuid().ToString(), "Joint Traces", _jointTraceList, GeomGraph, false, _stage2JointTracePropertyDatas);
            jointTraceNode.addParent(this);
            this.addChild(jointTraceNode);
            return true;
        }
    }
}
