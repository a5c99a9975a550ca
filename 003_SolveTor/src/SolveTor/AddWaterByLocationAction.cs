/*
 * Replaces every water-by-location property in the project, together with the graph nodes built
 * from them, with a new list as one undoable step. The constructor takes a snapshot of the current
 * library. Do clears the library and all WaterSurfaceByLocationNode nodes, then adds the new
 * properties and builds one node for each. Undo clears in the same way and rebuilds from the
 * snapshot. In both directions nodes are rebuilt from the properties; no node objects are kept
 * between calls.
 */
using System.Collections.Generic;


using JointBlock_Model;
using RFC;


namespace SolveTor
{
    public class AddWaterByLocationAction : RFC.UndoableAction
    {
        SolveTorProject proj;
        PropertyList water_properties;
        PropertyList old_water_properties;

        public AddWaterByLocationAction( SolveTorProject proj_, PropertyList water_properties_) :
            base("Add Water By Location")
        {
          

            proj = proj_;
            water_properties = water_properties_;
            old_water_properties = new PropertyList();

            // Holds the property objects present in the library at construction time. Undo re-adds
            // exactly these.
            foreach (RFC.WaterSurfaceByLocationData prop in proj.WaterByLocationPropsLibrary)
            {
                this.old_water_properties.Add(prop);
            }

            Affects.Add("Mesh", false);
            Affects.Add("Results", true);
            Affects.Add(CAD3DProject.AFFECTS_MATERIAL_OVERLAY, true);
        }



        public override bool Do()
        {
            bool result = true;

            string log = "";

            // The library is first copied into a list, so the removal loop walks the copy rather
            // than the library it removes from.
            List<RFC.WaterSurfaceByLocationData> props_to_remove_ = new List<RFC.WaterSurfaceByLocationData>();
            foreach (RFC.WaterSurfaceByLocationData old_prop in proj.WaterByLocationPropsLibrary)
            {
                props_to_remove_.Add(old_prop);
            }


            foreach (RFC.WaterSurfaceByLocationData prop in props_to_remove_)
            {
                proj.RemovePropertyData(prop);
            }

            List<RFC.WaterSurfaceByLocationNode> nodes_to_remove_ = new List<WaterSurfaceByLocationNode>();

            // Every WaterSurfaceByLocationNode in the graph is collected, whatever property it
            // carries, so no node from an earlier set survives.
            foreach (CAD3DNode node in proj.AlroRioGraph.GeometryNodes)
            {
                if (node is RFC.WaterSurfaceByLocationNode)
                    nodes_to_remove_.Add(node as RFC.WaterSurfaceByLocationNode);
            }

            foreach (RFC.WaterSurfaceByLocationNode node in nodes_to_remove_)
            {
                proj.AlroRioGraph.removeSubTreeFromGraph(node);
            }

            // All properties are added before any node is created, so each node is built after its
            // property is already in the project.
            foreach (RFC.WaterSurfaceByLocationData prop in this.water_properties)
            {
                proj.AddPropertyData(prop);
            }

            foreach (RFC.WaterSurfaceByLocationData prop in this.water_properties)
            {
                proj.AlroRioGraph.addWaterSurfaceByLocationNode(prop);
            }

            // The view order follows the order of water_properties.
            proj.UpdatePropertyDataViewOrder(this.water_properties);

            // Log is always set to an empty string here.
            this.Log = log;
            return result;
        }



        public override bool Undo()
        {
            bool result = true;

            
            // Undo clears whatever is in the library now, not only what Do added. It then restores
            // the snapshot and rebuilds one node per restored property.
            List<RFC.WaterSurfaceByLocationData> props_to_remove_ = new List<RFC.WaterSurfaceByLocationData>();
            foreach (RFC.WaterSurfaceByLocationData old_prop in proj.WaterByLocationPropsLibrary)
            {
                props_to_remove_.Add(old_prop);
            }


            foreach (RFC.WaterSurfaceByLocationData prop in props_to_remove_)
            {
                proj.RemovePropertyData(prop);
            }

            List<RFC.WaterSurfaceByLocationNode> nodes_to_remove_ = new List<WaterSurfaceByLocationNode>();

            foreach (CAD3DNode node in proj.AlroRioGraph.GeometryNodes)
            {
                if (node is RFC.WaterSurfaceByLocationNode)
                    nodes_to_remove_.Add(node as RFC.WaterSurfaceByLocationNode);
            }

            foreach (RFC.WaterSurfaceByLocationNode node in nodes_to_remove_)
            {
                proj.AlroRioGraph.removeSubTreeFromGraph(node);
            }

            foreach (RFC.WaterSurfaceByLocationData prop in this.old_water_properties)
            {
                proj.AddPropertyData(prop);
            }

            foreach (RFC.WaterSurfaceByLocationData prop in old_water_properties)
            {
                proj.AlroRioGraph.addWaterSurfaceByLocationNode(prop);
              
            }

            return result;
        }
    }
}
