using System;
using System.Linq;
using System.Windows.Controls;
using JointBlock_Model;
using JointBlock_UI.CommandEvents;
using RFC;

namespace JointBlock
{
    /// <summary>
    /// Materials: the library's materials defined in the property window (DefinePropertiesAction), and a material or the
    /// excavation material given to the picked volume from a stage on (ApplyPropertyAction), so that Compute excavates it there.
    /// </summary>
    public partial class MainWindow
    {
        private void AddMaterialItems()
        {
            Item(GeometryMenu, "Materials...", () =>
            {
                var materials = EditProperties("Define Materials", Project.MaterialsLibrary, typeof(MaterialData), MaterialData.addMaterialHandler, false);
                if (materials != null)
                    Do(new DefinePropertiesAction(Project, materials, "Material Property", typeof(MaterialData)));
            });
            // A volume holds the material from the stage on, until a later stage gives it another.
            Submenu(GeometryMenu, "Assign Material to Picked Volume from Stage", menu =>
            {
                foreach (Stage stage in Project.Stages)
                {
                    MenuItem from = Submenu(menu, stage.Name);
                    foreach (PropertyData material in Project.MaterialsLibrary.Cast<PropertyData>().Append(Project.ExcavatedMaterialOb()))
                        Item(from, material.Name, () => DoOnPicked<GeometryNode>("volume",
                            volume => new ApplyPropertyAction(new[] { stage }, new[] { Tuple.Create(volume, material) }), Project.GeomGraph.getExternalVolumeLeaves().Contains));
                }
            });
        }
    }
}
