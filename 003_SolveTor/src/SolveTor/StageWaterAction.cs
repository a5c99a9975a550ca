/*
 * Applies a set of per-stage pore water assignments to the project's materials as one undoable
 * step. The constructor snapshots every library material before anything changes. Do walks each
 * stage wrapper and its material wrappers, adding, updating or removing stage factors on matching
 * materials, and Undo copies the snapshots back by ID. Both end with RefreshPropertyData.
 */
using System.Collections.Generic;
using System.Linq;
using RFC;
using devDept.Graphics;
using devDept.Eyeshot;
using devDept.Geometry;
using JointBlock_Model;

namespace SolveTor
{
    public class StageWaterAction : UndoableAction
    {
        public StageWaterAction(SolveTorProject proj, List<StageWrapper> water_assignments_)
            : base("Assign Hydraulic to Materials")
        {
            this.project = proj;
            this.water_assignments = water_assignments_;
            this.saved_materials = new List<MaterialData>();
            // The snapshot is taken at construction, so it reflects the library as it was when the
            // action was created, not when Do first runs.
            foreach (MaterialData mat in this.project.MaterialsLibrary)
            {
                this.saved_materials.Add(new MaterialData(mat, proj));
            }

            Affects.Add("Mesh", false);
            Affects.Add("Results", true);
            Affects.Add(CAD3DProject.AFFECTS_MATERIAL_OVERLAY, true);
        }

        public override bool Do()
        {
            bool result = true;
            // Cast throws if the library holds anything that is not MaterialData.
            List<MaterialData> mats = this.project.MaterialsLibrary.Cast<MaterialData>().ToList();

            foreach (StageWrapper wrapper in this.water_assignments)
            {
                foreach (MaterialWrapper mat in wrapper.materials)
                {
                    // Every library material with the wrapper's material ID is changed, so
                    // materials sharing an ID are all updated.
                    foreach (MaterialData material in mats.Where(i => i.ID == mat.material.ID))
                    {
                        bool isChecked = true;
                        // A null IsChecked counts as checked, and only an explicit false removes
                        // the stage.
                        if (wrapper.IsChecked != null && wrapper.IsChecked == false)
                        {
                            isChecked = false;
                        }

                        if (isChecked == true) // We want to assign to the present material
                        {
                            if (material.StageFactors.ProjectContainsStage(wrapper.stage) == false)
                            {
                                material.StageFactors.Add(wrapper.stage,
                                                          new MaterialStageFactors(mat.selected_water));
                            }
                            else
                            {
                                material.StageFactors.Update(wrapper.stage,
                                                             new MaterialStageFactors(mat.selected_water));
                            }

                            // UseGWStageFactors is set on assignment but is not cleared when a
                            // stage is removed.
                            material.UseGWStageFactors = true;
                        }
                        else // Remove Porewater from this material
                        {
                            if (material.StageFactors.ProjectContainsStage(wrapper.stage) == true)
                            {
                                material.StageFactors.Remove(wrapper.stage);
                            }
                        }
                    }
                }
            }

            this.project.RefreshPropertyData();
            return result;
        }

        public override bool Undo()
        {
            this.Log = "";
            // Undo, like Do, always reports true.
            bool result = true;

            foreach (MaterialData mat in this.project.MaterialsLibrary)
            {
                // Only the first snapshot with a matching ID is copied, and materials added after
                // construction have no snapshot and stay as they are.
                foreach (MaterialData saved_mat in this.saved_materials.Where(i => i.ID == mat.ID))
                {
                    mat.copyFrom(saved_mat);

                    break;
                }
            }

            this.project.RefreshPropertyData();
            return result;
        }

        private SolveTorProject project;
        private List<StageWrapper> water_assignments;
        private List<MaterialData> saved_materials;
    }
}
