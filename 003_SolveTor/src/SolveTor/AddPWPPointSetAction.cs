/*
 * Replaces the project's point-set water properties (PWPPointSetData) with a new list as one
 * undoable step, and keeps the graph's PWPPointSetNode nodes in line with that list. The
 * constructor takes a snapshot of the current library. The first Do swaps the property lists, then
 * calls InitOldAndNewNodes. That method matches each new property to an existing node by property
 * ID, or creates a node when there is no match. It also fills the added, old and reused node
 * lists. Every later Do and Undo walks those lists, so Undo relies on a Do having run first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RFC;
using devDept.Eyeshot.Entities;
using JointBlock_Model;
using devDept.Geometry;

namespace SolveTor
{
    public class AddPWPPointSetAction : RFC.UndoableAction
    {

        /// <summary>
        /// Nodes that InitOldAndNewNodes created for properties matching no existing node. The list
        /// is null until the first Do, and that is how Do tells a first run from a redo.
        /// </summary>
        List<PWPPointSetNode> added_nodes;
        List<PWPPointSetNode> old_nodes;
        /// <summary>
        /// Old nodes whose applied property ID matches a new property. These stay in the graph and
        /// take the new property instead of being removed.
        /// </summary>
        HashSet<PWPPointSetNode> reused_nodes;
        Dictionary<PropertyData, List<EntityPiece>> selected_entities;
        /// <summary>
        /// Graph nodes grouped by property. They are only used to decide whether a property keeps
        /// ApplyPondedWater.
        /// </summary>
        Dictionary<PropertyData, List<GeometryNode>> selected_nodes;
        SolveTorProject proj;
        PropertyList water_properties;
        /// <summary>
        /// Snapshot of the library taken in the constructor, so that Undo can put back the
        /// properties present before this action.
        /// </summary>
        PropertyList old_water_properties;


        public AddPWPPointSetAction(SolveTorProject proj_,
            PropertyList water_properties_,
            Dictionary<PropertyData, List<EntityPiece>> selected_entities_,
            Dictionary<PropertyData, List<GeometryNode>> selected_nodes_)
            : base("Add Water By Location")
        {


            proj = proj_;
            water_properties = water_properties_;
            old_water_properties = new PropertyList();


            selected_entities = selected_entities_;
            selected_nodes = selected_nodes_;

            // The PropertyList is new, but it holds the same property objects that are in the
            // library when the action is constructed.
            foreach (RFC.PWPPointSetData prop in proj.PWPPointSetPropsLibrary)
            {
                this.old_water_properties.Add(prop);
            }

            // Records that the mesh is not affected, while results and the material overlay are.
            Affects.Add("Mesh", false);
            Affects.Add("Results", true);
            Affects.Add(CAD3DProject.AFFECTS_MATERIAL_OVERLAY, true);
        }


        /// <summary>
        /// Builds the node bookkeeping on the first Do. Example: old nodes carry properties with
        /// IDs 1 and 2, and the new list has IDs 2 and 3. The node with ID 2 is reused and takes
        /// the new property 2. A node is created for ID 3. The node with ID 1 stays only in
        /// old_nodes, for Do to remove.
        /// </summary>
        private void InitOldAndNewNodes()
        {
           
            added_nodes = new List<PWPPointSetNode>();
            reused_nodes = new HashSet<PWPPointSetNode>();


            old_nodes = proj.AlroRioGraph.GeometryNodes.OfType<PWPPointSetNode>().ToList();

            // aux_reuse is cleared on every existing node, so only the nodes matched below end up
            // true.
            foreach (PWPPointSetNode n in old_nodes)
                n.aux_reuse = false;

            foreach (PWPPointSetData prop in this.water_properties)
            {

              
                List<Point3D> points = new List<Point3D>(prop.points.Count);

                // Only the first interpolation point is used: a small sphere is moved there to act
                // as the node's entity, and the loop breaks. When there are no points, sph stays
                // null.
                Mesh sph = null;
                foreach (InterpolationPoint i_point in prop.points)
                {
                    points.Add(i_point.point);

                    sph = Mesh.CreateSphere(3, 3, 3);

                    sph.Translate(i_point.point.X, i_point.point.Y, i_point.point.Z);
                    break;
                }
                
                PWPPointSetNode new_node = null;

                bool old_node_used = false;
                foreach (PWPPointSetNode old_node in old_nodes)
                {
                    // Matching reads the property applied at the first stage. This assumes at
                    // least one stage exists, and that every old node has a PWPPointSetData there.
                    RFC.Stage current_stage = proj.Stages[0];
                    RFC.PWPPointSetData existing_prop = old_node.AppliedProperties[current_stage] as RFC.PWPPointSetData;
                    if (existing_prop.ID == prop.ID)
                    {
                        old_node_used = true;
                        new_node = old_node;
                        old_node.aux_reuse = true;
                        reused_nodes.Add(old_node);
                        old_node.ApplyPropertyForAllStages(prop);

                        // After the new property is applied, the matched node is taken out of the
                        // graph and added back as an existing node.
                        proj.AlroRioGraph.removeSubTreeFromGraph(old_node);
                        proj.AlroRioGraph.addExistingNode(old_node);

                        break;
                    }
                }

                if (!old_node_used)
                {
                    // When nothing matches, a new interpolation-set node is created from the
                    // sphere and the property. It is recorded so that a redo can add it again.
                    new_node = proj.AlroRioGraph.addWP_InterpolationSet(sph, null, prop.Name, CAD3DGraph.PWP_POINT_SET, prop);  
                    added_nodes.Add(new_node);
                
                }

                // ApplyPondedWater stays set only when the property already asks for it and
                // selected_nodes is non-empty. Otherwise it is forced to false.
                if (selected_nodes == null || selected_nodes.Count == 0 || !prop.ApplyPondedWater)
                    prop.ApplyPondedWater = false;
                else
                {
                    HashSet<GeometryNode> nodes_to_remove = new HashSet<GeometryNode>();
                    nodes_to_remove.Add(new_node);
                    // Indexing assumes selected_nodes has an entry for every property that keeps
                    // ponded water. A missing key throws KeyNotFoundException.
                    foreach (GeometryNode node in this.selected_nodes[prop])
                    {
                        nodes_to_remove.Add(node);
                    }
                }
            }
        }

        public override bool Do()
        {
            bool result = true;

            // Every old property is removed before any new one is added, so the whole library is
            // swapped in one pass. The view order then follows water_properties.
            foreach (RFC.PWPPointSetData prop in this.old_water_properties)
            {
                proj.RemovePropertyData(prop);
            }

            foreach (RFC.PWPPointSetData prop in this.water_properties)
            {
                proj.AddPropertyData(prop);
            }

            proj.UpdatePropertyDataViewOrder(this.water_properties);


            // On the first run the node lists are built. On a redo, the nodes created earlier are
            // put back instead of being rebuilt.
            if (added_nodes == null)
                InitOldAndNewNodes();
            else
            {
                foreach (PWPPointSetNode node in added_nodes)
                {
                    proj.AlroRioGraph.addExistingNode(node);
                }
            }
            // Runs on both the first Do and a redo. Reused nodes take the new property with the
            // same ID from water_properties. Old nodes that matched nothing are removed from the
            // graph.
            foreach (PWPPointSetNode old_node in old_nodes)
            {
                if (reused_nodes.Contains(old_node))
                {
                    RFC.Stage current_stage = proj.Stages.First();
                    RFC.PropertyData existing_prop = old_node.AppliedProperties[current_stage];

                    PWPPointSetData prop =  this.water_properties[existing_prop.ID] as RFC.PWPPointSetData;
                    old_node.ApplyPropertyForAllStages(prop);

                    proj.AlroRioGraph.removeSubTreeFromGraph(old_node);
                    proj.AlroRioGraph.addExistingNode(old_node);
                }
                else
                {
                    proj.AlroRioGraph.removeSubTreeFromGraph(old_node);
                }
            }

            return result;
        }



        public override bool Undo()
        {
            bool result = true;

            foreach (PWPPointSetData prop in this.water_properties)
            {
                proj.RemovePropertyData(prop);
            }

            foreach (RFC.PWPPointSetData prop in this.old_water_properties)
            {
                proj.AddPropertyData(prop);
            }




            // Nodes created by the first Do are taken out of the graph. Reused nodes are left for
            // the loop below.
            foreach (PWPPointSetNode new_node in added_nodes)
            {
                if (!reused_nodes.Contains(new_node))
                    proj.AlroRioGraph.removeSubTreeFromGraph(new_node);
            }

            foreach (PWPPointSetNode old_node in old_nodes)
            {
                // Each reused node looks up the old property by the ID it now carries and takes it
                // back. The other old nodes, which Do removed, are added to the graph again.
                if (reused_nodes.Contains(old_node))
                {
                    RFC.Stage current_stage = proj.Stages.First();
                    RFC.PropertyData existing_prop = old_node.AppliedProperties[current_stage];

                    RFC.PWPPointSetData prop = this.old_water_properties[existing_prop.ID] as RFC.PWPPointSetData;
                    old_node.ApplyPropertyForAllStages(prop);

                    proj.AlroRioGraph.removeSubTreeFromGraph(old_node);
                    proj.AlroRioGraph.addExistingNode(old_node);
                }
                else
                    proj.AlroRioGraph.addExistingNode(old_node);
            }


            return result;
        }
    }
}
