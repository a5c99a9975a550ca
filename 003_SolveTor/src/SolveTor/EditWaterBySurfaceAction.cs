/*
 * Switches a water-surface node's property between an edited value and the value it had before.
 * The chosen value is applied to all stages, then the project property data is updated. Do and
 * Undo differ only in which of the two values they apply, and both return true.
 */
using RFC;

namespace SolveTor
{
    public class EditWaterBySurfaceAction : RFC.UndoableAction
    {
        private SolveTorProject _proj;
        private WaterSurfaceGeometryNode _waterNode;
        private WaterSurfaceData _oldWaterProperty;
        private WaterSurfaceData _newWaterProperty;


        public EditWaterBySurfaceAction(SolveTorProject p, WaterSurfaceGeometryNode waterGN, WaterSurfaceData oldWater, WaterSurfaceData newWater) 
            : base("Edit Water Surface")
        {
            _proj = p;
            _waterNode = waterGN;
            // Undo uses its own WaterSurfaceData object, created from oldWater and filled by
            // copyFrom, not the instance passed in.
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
