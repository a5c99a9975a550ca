/*
 * Undoable command that swaps the support pressure conditions and stage duration on the operation
 * that owns a geometry node. The action holds its own SupportPressureConditions objects built from
 * the old and new values with the project. Do and Undo each apply conditions to the node's stages,
 * push them to the provider's property data, store them with the duration on the parent
 * SupportPressureOperationNode, then refresh the magnitude entry and the scale factors.
 */
using RFC;
using System;
using JointBlock_Model;
using JointBlock_Model.Model;

namespace JointBlock_UI.CommandEvents
{
    public class EditSupportPressureAction : UndoableAction
    {
        private IStagedProject _project;
        private ILoadActionProvider _loadProvider;
        private GeometryNode _parentNode;
        private SupportPressureConditions _newLoadConditions;
        private SupportPressureConditions _oldLoadConditions;
        private BoundaryApplicationDuration _newDuration;
        private BoundaryApplicationDuration _oldDuration;

        public EditSupportPressureAction(
            IStagedProject proj,
            ILoadActionProvider loadProvider,
            GeometryNode parent,
            SupportPressureConditions oldDC,
            SupportPressureConditions newDC,
            BoundaryApplicationDuration oldDuration,
            BoundaryApplicationDuration newDuration
            ) : base("Edit Support Pressure")
        {
            _project = proj;
            _loadProvider = loadProvider;
            _parentNode = parent;
            _newLoadConditions = new SupportPressureConditions(newDC, _project);
            _oldLoadConditions = new SupportPressureConditions(oldDC, _project);
            _newDuration = newDuration;
            _oldDuration = oldDuration;
            Affects.Add("Mesh", false);
            Affects.Add("Results", true);

        }

        public override bool Do()
        {
            // Applies the new conditions over the new stage range before the operation node is
            // updated.
            _parentNode.ApplyPropertyForStages(_newLoadConditions, _newDuration.InstallationStage, _newDuration.RemovalStage);
            _loadProvider.UpdatePropertyData(_newLoadConditions);
            SupportPressureOperationNode op = _parentNode.ParentOperation as SupportPressureOperationNode;
            op.AppliedProperty = _newLoadConditions;
            op.Duration = _newDuration;
            _loadProvider.UpdateMagnitudeFromGraph(op.UID, _newLoadConditions.greatestMagnitude(true));
            _loadProvider.ComputeScaleFactors(true);
            return true;
        }

        public override bool Undo()
        {
            // Undo sets each stage one at a time instead of calling ApplyPropertyForStages,
            // clearing stages that fall outside the old duration.
            foreach (Stage stage in _project.Stages)
            {
                // A stage gets the old conditions when it is at or after InstallationStage and
                // before RemovalStage in the project's ordering. For stages S1, S2, S3 with
                // installation S2 and removal S3, only S2 gets them; S1 and S3 are set to null.
                if (!_project.lessThan(stage,_oldDuration.InstallationStage) && _project.lessThan(stage,_oldDuration.RemovalStage))
                {
                    try {
                        _parentNode.ApplyProperty(stage, _oldLoadConditions);
                    }
                    catch(Exception)
                    {
                        // A stage that throws ends Undo with false, before the provider or the
                        // operation node is updated; stages handled earlier keep what this loop
                        // gave them.
                        return false;
                    }
                }
                else
                {
                    _parentNode.ApplyProperty(stage, null);
                }
            }
            _loadProvider.UpdatePropertyData(_oldLoadConditions);
            SupportPressureOperationNode op = _parentNode.ParentOperation as SupportPressureOperationNode;
            op.AppliedProperty = _oldLoadConditions;
            op.Duration = _oldDuration;
            _loadProvider.UpdateMagnitudeFromGraph(op.UID, _oldLoadConditions.greatestMagnitude(true));
            _loadProvider.ComputeScaleFactors(true);
            return true;
        }
    }
}
