/*
 * Adds the Water menu's groundwater commands. Each item first picks a node through Picked, or
 * opens the property window through EditProperties; both return null when nothing fits or the
 * window is cancelled, and the handler then stops. Otherwise the result goes into an undoable
 * action run by Do, which reports the action's log if it fails. The "Material Water at Stage"
 * submenu is rebuilt each time it opens, so it always lists the current stages, materials and
 * water properties.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using JointBlock_Model;
using RFC;
using SolveTor;

namespace JointBlock
{
    /// <summary>
    /// Groundwater (003's water actions): a water surface made from the picked surface, water tables through levels at
    /// locations and pore pressure point sets, each defined in the property window, their deletion on the pick, and the water
    /// a material takes at a stage. A material takes a water surface or a point set in Materials.
    /// </summary>
    public partial class MainWindow
    {
        private void AddWaterItems()
        {
            Item(WaterMenu, "Add Water Surface on Picked Surface...", () =>
            {
                // Only a mesh that Geometer does not count as a volume is accepted; a picked
                // closed solid gets the "select first" message instead.
                var surface = Picked<GeometryNode>("surface (an open mesh)", n => n.CleanEntity is devDept.Eyeshot.Entities.Mesh && !Geometer.IsVolume(n.CleanEntity));
                // The window starts from one new water surface with the default colour and the
                // water table role; on OK, element 0 is that edited copy.
                var water = surface == null ? null : EditProperties("Water Surface",
                    new[] { new WaterSurfaceData("Water Surface", WaterSurfaceData.getDefaultColor(), CAD3DGraph.WATERTABLE_ROLE) }, typeof(WaterSurfaceData));
                if (water != null)
                    Do(new AddWaterBySurfaceAction(Project, (WaterSurfaceData)water[0], surface, false));
            });
            Item(WaterMenu, "Edit Water Surface...", () =>
            {
                var node = Picked<WaterSurfaceGeometryNode>("water surface");
                // The node's current property goes in, and the action receives both it and the
                // edited copy from the window.
                var water = node == null ? null : EditProperties("Water Surface", new[] { node.current_property }, typeof(WaterSurfaceData));
                if (water != null)
                    Do(new EditWaterBySurfaceAction(Project, node, node.current_property, (WaterSurfaceData)water[0]));
            });
            Item(WaterMenu, "Delete Water Surface", () => DoOnPicked<WaterSurfaceGeometryNode>("water surface", node => new DeleteWaterBySurfaceAction(Project.AlroRioGraph, node)));
            Item(WaterMenu, "Water Tables by Location...", () =>
            {
                // With addNew set, the window lists the whole library so tables can be added and
                // deleted; allowEmpty lets every table be removed.
                var waters = EditProperties("Water Tables by Location", Project.WaterByLocationPropsLibrary, typeof(WaterSurfaceByLocationData),
                    p => new WaterSurfaceByLocationData { Name = "Water Table" }, true);
                if (waters != null)
                    Do(new AddWaterByLocationAction(Project, new PropertyList(waters)));
            });
            Item(WaterMenu, "Delete Water Table by Location", () =>
                DoOnPicked<WaterSurfaceByLocationNode>("water table by location", node => new DeleteWaterByLocationAction(Project.AlroRioGraph, node)));
            Item(WaterMenu, "PWP Point Sets...", () =>
            {
                // The sets the graph holds (a deleted set's property stays in the library, DeletePWPWaterAction removing the node only).
                var held = Project.GeomGraph.GeometryNodes.OfType<PWPPointSetNode>().Select(n => n.AppliedProperties[Project.Stages[0]]).ToList();
                // Each set's property is read at the first stage, so at least one stage has to
                // exist.
                var sets = EditProperties("PWP Point Sets", held, typeof(PWPPointSetData), p => new PWPPointSetData { Name = "PWP Point Set" }, true);
                if (sets != null)
                    Do(new AddPWPPointSetAction(Project, new PropertyList(sets), null, null));
            });
            Item(WaterMenu, "Delete PWP Point Set", () => DoOnPicked<PWPPointSetNode>("PWP point set", node => new DeletePWPWaterAction(Project.AlroRioGraph, node)));
            Submenu(WaterMenu, "Material Water at Stage", menu =>
            {
                // A fresh PhreaticCondition comes first, ahead of the project's phreatic surfaces
                // and water grids; each becomes one item named by its Name.
                var waters = new[] { new PhreaticCondition() }.Concat(Project.getPhreaticWaterSurfaceProperties()).Concat(Project.getWaterGridsProperties()).ToList();
                foreach (Stage stage in Project.Stages)
                {
                    MenuItem at = Submenu(menu, stage.Name);
                    foreach (MaterialData material in Project.MaterialsLibrary)
                    {
                        MenuItem of = Submenu(at, material.Name);
                        foreach (PhreaticCondition water in waters)
                            Item(of, water.Name, () =>
                            {
                                // Each click builds an assignment for only this stage and this
                                // material. The foreach variables are fresh on each pass, so every
                                // item keeps its own stage, material and water.
                                var assignment = new StageWrapper(stage);
                                assignment.materials.Add(new MaterialWrapper(material) { selected_water = water });
                                // The wrapper is marked checked, and it is the only entry in the
                                // list given to StageWaterAction.
                                assignment.IsChecked = true;
                                Do(new StageWaterAction(Project, new List<StageWrapper> { assignment }));
                            });
                    }
                }
            });
        }
    }
}
