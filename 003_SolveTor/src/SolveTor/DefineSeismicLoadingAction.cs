/*
 * Undoable command that puts a new seismic loading into the project and can put the previous one
 * back. Only results, not the mesh, are marked as affected. Do takes a snapshot only on its first
 * run, so after an undo a redo keeps the original snapshot. It then copies the new values into the
 * project's existing loading object and refreshes the seismic overlay.
 */
using JointBlock_Model;

namespace SolveTor
{
    public class DefineSeismicLoadingAction : RFC.UndoableAction
    {
        readonly SolveTorProject _proj;

        // newSeismicLoading
        readonly JointBlockSeismicLoading _newSeismicLoading;

        // old
        JointBlockSeismicLoading _oldSeismicLoading;

        public DefineSeismicLoadingAction(SolveTorProject proj, JointBlockSeismicLoading newSeismicLoading) : base("Define seismic loading")
        {
            _proj = proj;
            _newSeismicLoading = newSeismicLoading;

            _oldSeismicLoading = null;

            Affects.Add("Mesh", false);
            Affects.Add("Results", true);
        }

        public override bool Do()
        {
            Log = "";
            if (_oldSeismicLoading == null)
            {
                _oldSeismicLoading = new JointBlockSeismicLoading(_proj.SeismicLoad);
            }     
            _proj.SeismicLoad.copyFrom(_newSeismicLoading);

            _proj.SignalSeismicOverlayUpdate();//only signal to have the seismic visual update

            return true;
        }

        public override bool Undo()
        {
            Log = "";
            // Relies on Do having run first; otherwise the snapshot is still null.
            _proj.SeismicLoad.copyFrom(_oldSeismicLoading);

            _proj.SignalSeismicOverlayUpdate();//only signal to have the seismic visual update

            return true;
        }
    }
}
