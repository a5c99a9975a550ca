/*
 * Wraps a change of the project's seismic loading as an undoable action that sets the Results flag
 * and leaves the Mesh flag false. Do records the provider's current loading as a new
 * JointBlockSeismicLoading, then hands the new loading to the provider and signals an overlay
 * refresh. Undo hands the recorded loading back and signals again.
 */
using JointBlock_Model;

namespace JointBlock_UI.CommandEvents
{
    /// <summary>
    /// An action to define project seismic loading and apply it to
    /// every existing seismic load magnitude.
    /// </summary>
    public class DefineSeismicLoadingAction : RFC.UndoableAction
    {
        private readonly ISeismicLoadActionProvider _seismicProvider;
        private readonly JointBlockSeismicLoading _newSeismicLoading;
        private JointBlockSeismicLoading _oldSeismicLoading;

        public DefineSeismicLoadingAction(ISeismicLoadActionProvider seismicProvider, JointBlockSeismicLoading seismicLoading) : base("Define seismic loading")
        {
            _seismicProvider = seismicProvider;
            _newSeismicLoading = seismicLoading;
            _oldSeismicLoading = null;
            // Mesh is marked false and Results true, so this change alone asks only for results to
            // be redone.
            Affects.Add("Mesh", false);
            Affects.Add("Results", true);
        }

        public override bool Do()
        {
            Log = "";

            // The old loading is captured only on the first Do, so a redo after Undo keeps the
            // loading from before the first Do.
            if (_oldSeismicLoading == null)
                _oldSeismicLoading = new JointBlockSeismicLoading(_seismicProvider.SeismicLoading);
            
            _seismicProvider.UpdateSeismicLoading(_newSeismicLoading);
            _seismicProvider.SignalSeismicOverlayUpdate();

            return true;
        }

        public override bool Undo()
        {
            Log = "";
            
            _seismicProvider.UpdateSeismicLoading(_oldSeismicLoading);
            _seismicProvider.SignalSeismicOverlayUpdate();

            return true;
        }
    }
}
