/*
 * Applies or reverts a bolt edit as one undoable step, keeping an old and a new value for each
 * bolt setting: the per-stage property, the library entry, and the operation node's applied
 * property, duration, application properties, locations and point-to-piece map. Do pushes the new
 * set and Undo pushes the old one, and both finish by signalling a refresh of the bolt overlay
 * table. Do writes the stage assignments with ApplyPropertyForStages over the new duration. Undo
 * walks every stage itself, setting the old property inside the old duration and null outside it.
 */
using RFC;

using System.Collections.Generic;

using devDept.Eyeshot.Entities;
using System;
using devDept.Geometry;
using JointBlock_Model;

namespace JointBlock_UI.CommandEvents
{
    public class EditBoltAction : UndoableAction
    {
        private IBoltActionProvider _boltActionProvider;
        private IStagedProject _stagedProject;
        private BoltGeometryNode _node;
        /// <summary>
        /// Each location list is paired with its own map. Do and Undo pass each pair to
        /// UpdateLocationInfo together, so a list and its map must describe the same points.
        /// </summary>
        private List<Point3D> _new_locations;
        private List<Point3D> _old_locations;
        private Dictionary<int, int> _new_pt_to_piece_index;
        private Dictionary<int, int> _old_pt_to_piece_index;
        private BoltApplicationProperties _newBoltAppProps;
        private BoltApplicationProperties _oldBoltAppProps;
        private BlockJointBoltData _newAppliedProperty;
        private BlockJointBoltData _oldAppliedProperty;
        private BoundaryApplicationDuration _newDuration;
        private BoundaryApplicationDuration _oldDuration;

        public EditBoltAction(
            IBoltActionProvider boltActionProvider,
            IStagedProject proj, BoltGeometryNode node,
            List<Point3D> new_locations, List<Point3D> old_locations,
            Dictionary<int, int> new_pt_to_piece_index, Dictionary<int, int> old_pt_to_piece_index,
            BoltApplicationProperties newBoltAppProps, BoltApplicationProperties oldBoltAppProps,


            BlockJointBoltData newAppliedProperty, BlockJointBoltData oldAppliedProperty,
            BoundaryApplicationDuration newDuration, BoundaryApplicationDuration oldDuration

        ) : base("Edit Bolt")
        {
            _boltActionProvider = boltActionProvider;
            _stagedProject = proj;
            _node = node;
            _new_locations = new_locations;
            _old_locations = old_locations;
            _new_pt_to_piece_index = new_pt_to_piece_index;
            _old_pt_to_piece_index = old_pt_to_piece_index;
            _newBoltAppProps = newBoltAppProps;
            _oldBoltAppProps = oldBoltAppProps;
            _newAppliedProperty = newAppliedProperty;
            _oldAppliedProperty = oldAppliedProperty;
            _newDuration = newDuration;
            _oldDuration = oldDuration;
            // Records in Affects that this edit touches Results but not Mesh.
            Affects.Add("Mesh", false);
            Affects.Add("Results", true);
        }

        /// <summary>
        /// Executes the edit support command.
        /// </summary>
        public override bool Do()
        {
            // Applies the new property over the new stage range before the operation node takes
            // the new values, so per-stage assignments match the new duration.
            this._node.ApplyPropertyForStages(_newAppliedProperty, _newDuration.InstallationStage, _newDuration.RemovalStage);
            // Update the associated prop in the Project PropertyLibrary
            this._boltActionProvider.UpdatePropertyData(_newAppliedProperty);
            // Do requires the node's ParentOperation to be a BoltOperationNode. Otherwise the
            // as-cast yields null and the assignment below throws a NullReferenceException.
            var boltOperationNode = _node.ParentOperation as BoltOperationNode;
            boltOperationNode.AppliedProperty = _newAppliedProperty;
            boltOperationNode.Duration = _newDuration;
            boltOperationNode.BoltAppProps = _newBoltAppProps;
            boltOperationNode.UpdateLocationInfo(_new_locations, _new_pt_to_piece_index);
            _boltActionProvider.SignalBoltOverlayTableUpdate();
            return true;
        }

        /// <summary>
        /// Undoes a support edit command.
        /// </summary>
        public override bool Undo()
        {
            // Stages are set one at a time, which also clears stages that only the new duration
            // covered. A stage gets the old property when it is not before InstallationStage and
            // is before RemovalStage, a half-open range. Example: with stages 1 to 5, installation
            // 2 and removal 4, stages 2 and 3 get the old property and stages 1, 4 and 5 get null.
            foreach (var stg in _stagedProject.Stages)
            {
                if (!_stagedProject.lessThan(stg, _oldDuration.InstallationStage) &&
                    _stagedProject.lessThan(stg, _oldDuration.RemovalStage))
                {
                    // A failure on one stage returns false at once. Stages already visited stay
                    // changed, and the library entry and operation node still hold the new values.
                    try
                    {
                        this._node.ApplyProperty(stg, _oldAppliedProperty);
                    }
                    catch (Exception e)
                    {
                        return false;
                    }
                }
                else this._node.ApplyProperty(stg,null);
            }
            
            // Revert the prop in the Project PropertyLibrary
            this._boltActionProvider.UpdatePropertyData(_oldAppliedProperty);

            // Same precondition as in Do: ParentOperation must be a BoltOperationNode for these
            // assignments to succeed.
            var boltOperationNode = _node.ParentOperation as BoltOperationNode;
            boltOperationNode.AppliedProperty = _oldAppliedProperty;
            boltOperationNode.Duration = _oldDuration;
            boltOperationNode.BoltAppProps = _oldBoltAppProps;
            boltOperationNode.UpdateLocationInfo(_old_locations, _old_pt_to_piece_index);
            _boltActionProvider.SignalBoltOverlayTableUpdate();
            return true;
        }
    }
}
