/*
 * Wraps the creation of joint traces as an undoable step. The first `Do` builds a trace node from
 * the linear paths and the per-stage trace data, then registers each stage's data with the
 * provider. Later calls re-register the data and re-add the same node. `Undo` removes the node's
 * subtree and unregisters the data again. Failures are reported in `Log` by listing the external
 * geology nodes.
 */
using devDept.Eyeshot.Entities;
using JointBlock_Model;
using JointBlock_Model.Model;
using RFC;
using System;
using System.Collections.Generic;
using System.Windows;

namespace JointBlock_UI.CommandEvents
{
    public class AddJointTracesAction : UndoableAction
	{
        private IJointActionProvider _jointProvider;
        private IEnumerable<GeometryNode> _externalGeologyGNs;
        private IEnumerable<LinearPath> _jointTraceList;
        /// <summary>
        /// Maps each stage to its trace property data. It may be null, and each use checks for
        /// that.
        /// </summary>
        private Dictionary<Stage, JointTraceData> _stage2JointTracePropertyDatas;
        /// <summary>
        /// Stays null until the first successful creation. After that, it is the node that redo
        /// re-adds and undo removes.
        /// </summary>
        private OperationNode _newNode;

        public AddJointTracesAction(IJointActionProvider jointProvider, IEnumerable<GeometryNode> externalGeologyGNs, IEnumerable<LinearPath> jointTraceList, Dictionary<Stage, JointTraceData> stage2JointTracePropertyDatas) : base("Create Joint Traces")
        {
            _jointProvider = jointProvider;
            _externalGeologyGNs = externalGeologyGNs;
            _jointTraceList = jointTraceList;
            _stage2JointTracePropertyDatas = stage2JointTracePropertyDatas;

            Affects.Add("Mesh", false);
            Affects.Add("Results", false);
            // No traces entry is added here, unlike the joint surface action, which flags both the
            // overlay and the traces.
            Affects.Add(JointAffects.AFFECTS_JOINT_OVERLAY, false);
        }

        public override bool Do()
        {
            var success = false;
            Log = "";

            if(_newNode is null)
            {
                // An exception from creating the node or from registering the property data shows
                // a message box instead of reaching the caller.
                try
                {
                    _newNode = _jointProvider.AddJointTrace(_jointTraceList, _stage2JointTracePropertyDatas);

                    if(_stage2JointTracePropertyDatas is not null)
                    {
                        foreach (var kv in _stage2JointTracePropertyDatas)
                        {
                            _jointProvider.UpdatePropertyData(kv.Value);
                        }
                    }
                }
                catch(Exception)
                {
                    System.Windows.Forms.MessageBox.Show("Failed to create joint traces");
	            }

                // Success depends only on whether a node was returned. If a node came back before
                // an exception in the property loop, `Do` still returns true.
                if(_newNode is null)
                {
                    Log = "Failed to create joint traces on\n";
                    // Each name is appended after a tab with no separator between names, so nodes
                    // "A" and "B" give "Failed to create joint traces on\n\tA\tB".
                    foreach (var gn in _externalGeologyGNs)
                    {
                        Log += "\t" + gn.Name;
                    }
                }
                else
                {
                    success = true;
                }
            }
            else
            {
                // Redo registers the per-stage property data again, which Undo removed.
                if (_stage2JointTracePropertyDatas is not null)
                {
                    foreach (var kv in _stage2JointTracePropertyDatas)
                    {
                        _jointProvider.UpdatePropertyData(kv.Value);
                    }
                }
                // The stored node instance is re-added rather than rebuilt, so the traces keep the
                // same node across undo and redo.
                success = _jointProvider.AddExistingNode(_newNode);

                if (!success)
                {
                    Log = "Failed to create joint traces on\n";
                    foreach (var gn in _externalGeologyGNs)
                    {
                        Log += "\t" + gn.Name;
                    }
                }
            }


            return success;
        }

        public override bool Undo()
        {
            Log = "";
            bool success = false;

            success = _jointProvider.RemoveSubTreeFromGraph(_newNode);

            // The property data is unregistered even when removing the subtree fails, so a failed
            // undo still drops the stage data.
            if (_stage2JointTracePropertyDatas is not null)
            {
                foreach (var kv in _stage2JointTracePropertyDatas)
                {
                    _jointProvider.RemovePropertyData(kv.Value);
                }
            }

            if (!success)
            {
                Log = "Failed to remove " + _newNode.Name;
            }

            return success;
        }
	}
}
