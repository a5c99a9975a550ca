/*
 * Undoable edit that switches the water property on one water-surface node between a new value and
 * a saved old value, across every stage. In the same step it updates the project's copy of that
 * property. Do and Undo always return true.
 */
using RFC;

namespace SolveTor
{
    public class EditWaterByLocationAction : RFC.UndoableAction
    {
        private SolveTorProject _proj;
        private WaterSurfaceGeometryNode _waterNode;
        private WaterSurfaceData _oldWaterProperty;
        private WaterSurfaceData _newWaterProperty;


        public EditWaterByLocationAction(SolveTorProject p, WaterSurfaceGeometryNode waterGN, WaterSurfaceData oldWater, WaterSurfaceData newWater) 
            : base("Edit Water Surface")
        {
            _proj = p;
            _waterNode = waterGN;
            // A new WaterSurfaceData built from oldWater and filled with copyFrom, so Undo applies
            // this object rather than the caller's instance.
            _oldWaterProperty = new WaterSurfaceData(oldWater);
            _oldWaterProperty.copyFrom(oldWater);
            _newWaterProperty = newWater;

            Affects.Add("Mesh", false);
            Affects.Add("Results", true);
            Affects.Add(CAD3DProject.AFFECTS_MATERIAL_OVERLAY, true);
        }


        public override bool Do()
        {
            _waterNode.ApplyPropertyForAllStages(_newWaterProperty);
            _proj.UpdatePropertyData(_newWaterProperty);
            return true;
        }

        public override bool Undo()
        {

            _waterNode.ApplyPropertyForAllStages(_oldWaterProperty);
            _proj.UpdatePropertyData(_oldWaterProperty);
            return true;
        }
    }
}
