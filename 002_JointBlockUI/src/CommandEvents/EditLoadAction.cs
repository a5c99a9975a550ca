/*
 * Applies or reverts a load edit on a geometry node as an undoable step, with the same structure
 * as the bolt edit. Do assigns the new load conditions over the new stage range, then updates the
 * library entry and the LoadOperationNode. Undo restores the old conditions stage by stage and
 * reverts the library entry and the node. Both directions finish by sending the conditions'
 * greatest magnitude to the provider and recomputing scale factors.
 */
using System;
using JointBlock_Model;
using RFC;


namespace JointBlock_UI.CommandEvents
{
    public class EditLoadAction : UndoableAction
    {
        private IStagedProject _project;
        private ILoadActionProvider _loadProvider;
        private GeometryNode _parentNode;
        private LoadConditions _newLoadConditions;
        private LoadConditions _oldLoadConditions;
        private BoundaryApplicationDuration _newDuration;
        private BoundaryApplicationDuration _oldDuration;

        /// <summary>
        /// The constructor takes the old conditions and duration before the new ones, the reverse
        /// of the field order, so callers must keep the argument order.
        /// </summary>
        public EditLoadAction(IStagedProject proj, ILoadActionProvider loadProvider, GeometryNode parent,
            LoadConditions oldDC, LoadConditions newDC, 
            BoundaryApplicationDuration oldDuration, BoundaryApplicationDuration newDuration)
            : base("Edit Load")
        {
            _project = proj;
            _loadProvider = loadProvider;
            _parentNode = parent;
            // Both condition sets are wrapped in new JointBlockLoadConditions bound to the
            // project. Do and Undo apply these wrappers, not the objects the caller passed.
            _newLoadConditions = new JointBlockLoadConditions(newDC, _project);
            _oldLoadConditions = new JointBlockLoadConditions(oldDC, _project);
            _newDuration = newDuration;
            _oldDuration = oldDuration;

            Affects.Add("Mesh", false);
            Affects.Add("Results", true);
        }


        public override bool Do()
        {
            // Applies the new conditions over the new stage range before switching the operation
            // node to the new values.
            this._parentNode.ApplyPropertyForStages(_newLoadConditions, _newDuration.InstallationStage, _newDuration.RemovalStage);
            // Update the associated load condition in the Project PropertyLibrary
            this._loadProvider.UpdatePropertyData(_newLoadConditions);

            // The parent operation must be a LoadOperationNode. Otherwise the cast yields null and
            // the next assignment throws.
            var loadOperationNode = _parentNode.ParentOperation as LoadOperationNode;
            loadOperationNode.AppliedProperty = _newLoadConditions;
            loadOperationNode.Duration = _newDuration;

            // The greatest magnitude is passed under the operation node's UID once the node holds
            // the new conditions. ComputeScaleFactors runs only after that update.
            _loadProvider.UpdateMagnitudeFromGraph(loadOperationNode.UID, this._newLoadConditions.greatestMagnitude(true));
            _loadProvider.ComputeScaleFactors(true);



            return true;
        }

        public override bool Undo()
        {
            foreach (var stg in _project.Stages)
            {
                // Uses the same half-open range as the bolt undo. Stages from InstallationStage up
                // to, but not including, RemovalStage get the old conditions, and every other
                // stage gets null.
                if (!_project.lessThan(stg, _oldDuration.InstallationStage) &&
                    _project.lessThan(stg, _oldDuration.RemovalStage))
                {
                    try
                    {
                        this._parentNode.ApplyProperty(stg, _oldLoadConditions);
                    }
                    catch (Exception e)
                    {
                        // Returns false on the first failing stage, before the library entry, the
                        // operation node and the magnitude are reverted.
                        return false;
                    }
                }
                else this._parentNode.ApplyProperty(stg, null);
            }

            // Revert the load condition in the Project PropertyLibrary
            this._loadProvider.UpdatePropertyData(_oldLoadConditions);
            var loadOperationNode = _parentNode.ParentOperation as LoadOperationNode;
            loadOperationNode.AppliedProperty = _oldLoadConditions;
            loadOperationNode.Duration = _oldDuration;

            _loadProvider.UpdateMagnitudeFromGraph(loadOperationNode.UID, this._oldLoadConditions.greatestMagnitude(true));
            _loadProvider.ComputeScaleFactors(true);

            return true;
        }
    }
}
