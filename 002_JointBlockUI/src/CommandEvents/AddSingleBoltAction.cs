/*
 * Adds one bolt at a point on a single entity piece as an undoable step. The first Do creates the
 * bolt node through the provider and keeps it, a redo re-adds that same node, and Undo removes its
 * subtree. Each of these ends with a bolt overlay table refresh.
 */
using RFC;
using System;
using JointBlock_UI.View;
using devDept.Geometry;
using JointBlock_Model;
using devDept.Graphics;
using Xceed.Wpf.Toolkit;
using JointBlock_Model.Model;

namespace JointBlock_UI.CommandEvents
{
	public class AddSingleBoltAction : UndoableAction
    {
        IBoltActionProvider _boltActionProvider;
        EntityPiece                 _parent;
        BoltApplicationProperties   _boltAppProps;
        Point3D                     _location;
        BlockJointBoltData          _appliedProperty;

        BoundaryApplicationDuration _duration;
        /// <summary>
        /// Null until a Do succeeds in building it; then reused by every later Do and Undo.
        /// </summary>
        OperationNode               _newNode;
        public AddSingleBoltAction(IBoltActionProvider boltActionProvider, EntityPiece parent,
            BoltApplicationProperties boltAppProps, Point3D location, BlockJointBoltData appliedProperty, BoundaryApplicationDuration duration)
            : base("Add Single Bolt")
        {
            _boltActionProvider     = boltActionProvider;
            _parent                 = parent;
            _boltAppProps           = boltAppProps;
            _location               = location;
            _appliedProperty        = appliedProperty;
            _duration               = duration;
            _newNode                = null;

            Affects.Add("Mesh", false);
            Affects.Add("Results", true);
        }

        public override bool Do()
        {
            bool r_val = false;
            Log = "";

            // Registers the applied property on every Do, including a redo, before the node is
            // built or re-added.
            _boltActionProvider.AddPropertyData(_appliedProperty);
            if (_newNode == null)
            {
                // If creation fails, _newNode stays null, so the next Do tries to build it again.
                _newNode = _boltActionProvider.AddBoltToGraph(_parent, _boltAppProps, _location, _appliedProperty, _duration);
                if (_newNode == null)
                {
                    // For example "Failed to apply B on\n\tPart", using the name of the parent's
                    // view-independent node.
                    Log = "Failed to apply " + _appliedProperty.Name + " on\n";
                    Log += "\t" + _parent.ViewIndependentNode.Name;
                }
                else
                {
                    r_val = true;
                }
            }
            else
            {
                // Redo path: re-adds the node built earlier instead of creating another one.
                r_val = _boltActionProvider.AddExistingNode(_newNode);

                if (!r_val)
                {
                    Log = "Failed to apply " + _appliedProperty.Name + " on\n";
                    Log += "\t" + _parent.ViewIndependentNode.Name;
                }
            }

            _boltActionProvider.SignalBoltOverlayTableUpdate();
            return r_val;
        }

        public override bool Undo()
        {
            Log = "";
            bool r_val = _boltActionProvider.RemoveSubTreeFromGraph(_newNode);
            if (!r_val)
            {
                Log += " Failed to remove " + _newNode.Name;
            }

            _boltActionProvider.SignalBoltOverlayTableUpdate();
            return r_val;
        }
    }
}
