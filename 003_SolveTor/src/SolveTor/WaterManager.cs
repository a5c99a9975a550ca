/*
 * Static helpers that detach a water node from every material, and save or restore the materials
 * around that change. SaveMaterials builds a new MaterialData from each material before
 * RemoveReferenceToWater runs, so the saved list reflects the state before the change.
 * RestoreMaterials later writes that list back through ChangePropertyData.
 */
using System.Collections.Generic;
using JointBlock_Model;
using RFC;

namespace SolveTor
{
    public class WaterManager
    {



        public WaterManager()
        {
        }



        public static void RemoveReferenceToWater(SolveTorProject proj, GeometryNode node)
        {
            foreach (JointBlock_Model.MaterialData mtl in proj.MaterialsLibrary)
            {
                mtl.remove_reference_to_water(node.UID);

                foreach (KeyValuePair<Stage, JointBlock_Model.MaterialStageFactors> kvp in mtl.StageFactors.OrderedStageValues())
                {
                    JointBlock_Model.MaterialStageFactors sf = kvp.Value;

                    // A stage whose phreatic condition is this node falls back to the material's
                    // own Hydraulic.Phreatic.
                    if (sf.PhreaticCondition.UID == node.UID)
                        sf.PhreaticCondition = mtl.Hydraulic.Phreatic;
                }
            }
        }



        public static void SaveMaterials(SolveTorProject proj, out List<JointBlock_Model.MaterialData> materials, GeometryNode node)
        {
            materials = new List<JointBlock_Model.MaterialData>();
            foreach (JointBlock_Model.MaterialData mtl in proj.MaterialsLibrary)
            {
                JointBlock_Model.MaterialData new_mtl = new JointBlock_Model.MaterialData(mtl, proj);
                materials.Add(new_mtl);
            }

            RemoveReferenceToWater(proj, node);
        }



        public static void RestoreMaterials(SolveTorProject proj, List<JointBlock_Model.MaterialData> materials)
        {
            foreach (JointBlock_Model.MaterialData mtl in materials)
            {
                proj.ChangePropertyData(mtl);
            }
        }
    }
}
