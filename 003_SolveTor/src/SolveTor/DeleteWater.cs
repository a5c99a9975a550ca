/*
 * Undoable actions that delete the two kinds of water definitions from the graph. Each Do saves
 * the project's materials through WaterManager.SaveMaterials, removes the node's subtree, then
 * drops its water property from the project's shared water data. Undo re-adds the node, puts the
 * property back and restores the saved materials last. The surface variant works on the parent
 * operation node and may also remove a lone construction primitive that fed it, remembering it so
 * Undo can re-add it first. Failures are reported through Log and the returned flag.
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
    // Handles deletion of a WaterSurfaceByLocation Node
    public class DeleteWaterByLocationAction : UndoableAction
    {
        public DeleteWaterByLocationAction(AlroRioGraph graph, WaterSurfaceByLocationNode node)
            : base("Delete Water By Location " + node.Name)
        {
            this._graph = graph;
            this._node = node;

            Affects.Add("Mesh", false);
            // Results are marked stale only when this water is active in at least one stage, and
            // the mesh is never affected.
            Affects.Add("Results", this._graph.SolveTorProj.isWaterActiveInAnyStage(node));
            Affects.Add(CAD3DProject.AFFECTS_MATERIAL_OVERLAY, true);
        }

        public override bool Do()
        {
            // Materials are saved before removal so that Undo, which restores them last, returns
            // them to their state before the delete.
            WaterManager.SaveMaterials(this._graph.SolveTorProj, out this.to_save, this._node);
            this.Log = "";

            bool result = this._graph.removeSubTreeFromGraph(this._node, null);
            if (!result)
            {
                this.Log = "Failed to remove " + this._node.Name;
            }

            // Update project common water data
            PropertyData prop = this._node.AppliedProperties[this._graph.StagedProject.Stages[0]];
            // The shared water data entry is the property applied in the first stage, and it is
            // removed even when the graph removal failed.
            this._graph.SolveTorProj.RemovePropertyData(prop as WaterSurfaceByLocationData);

            return result;
        }
        public override bool Undo()
        {
            this.Log = "";
            // A failed re-add is logged, but the property and materials are still restored and the
            // false result is returned.
            bool result = this._graph.addExistingNode(this._node);
            if (!result)
            {
                this.Log = "Failed to add " + this._node.Name;
            }

            // Update project common water data
            PropertyData prop = this._node.AppliedProperties[this._graph.StagedProject.Stages[0]];
            this._graph.SolveTorProj.AddPropertyData(prop as WaterSurfaceByLocationData);

            WaterManager.RestoreMaterials(this._graph.SolveTorProj, this.to_save);

            return result;
        }

        private AlroRioGraph _graph;
        private WaterSurfaceByLocationNode _node;
        private List<MaterialData> to_save;
    }

    public class DeleteWaterBySurfaceAction : UndoableAction
    {
        public DeleteWaterBySurfaceAction(AlroRioGraph graph, WaterSurfaceGeometryNode node)
            : base("Delete Water Surface " + node.Name)
        {
            this._graph = graph;
            // The action works on the parent operation rather than on the geometry node, and the
            // as cast gives null if the parent is another type.
            this._node = node.ParentOperation as WaterSurfaceOperationNode;
            this._newGeometry = null;

            Affects.Add("Mesh", false);
            Affects.Add("Results", this._graph.SolveTorProj.isWaterActiveInAnyStage(node));
            Affects.Add(CAD3DProject.AFFECTS_MATERIAL_OVERLAY, true);
        }

        public override bool Do()
        {
            bool result = true;
            this.Log = "";
            // Materials are saved only when the operation has exactly one child; otherwise to_save
            // stays null, and that null is what Undo hands to RestoreMaterials.
            if (this._node != null && this._node.Children != null && this._node.Children.Count == 1)
            {
                WaterManager.SaveMaterials(this._graph.SolveTorProj,
                                           out this.to_save,
                                           this._node.Children[0] as GeometryNode);
            }

            result = this._graph.removeSubTreeFromGraph(this._node, null);
            if (!result)
            {
                this.Log = "Failed to remove " + this._node.Name;
            }

            // Delete the parent geometry node if there is one attached to the
            // water node and there are no other children/parents of it. Skip this
            // for waters defined in the construction stage because otherwise
            // the geometry node gets pre-deleted and breaks all future undo/redo calls
            if (result && this._node.Parents != null && this._node.Parents.Any() &&
                this._node.Parents.Count == 1 && this._node.Parents.First() != null &&
                this._node.Parents.First() is PrimitiveGeomNode &&
                this._node.Parents.First().Role == CAD3DGraph.CONSTRUCTION_ROLE
                && this._node.IsParentDeletable)
            {
                this._newGeometry = this._node.Parents.First() as PrimitiveGeomNode;
                // The primitive is removed only when nothing else hangs under it after the water
                // subtree was taken out.
                if (this._newGeometry.Children.Any() == false)
                {
                    result = this._graph.removeSubTreeFromGraph(this._newGeometry, null);
                    if (!result)
                    {
                        this.Log = "Failed to remove " + this._newGeometry.Name;
                    }
                }
            }

            // Update project common water data
            this._graph.SolveTorProj.RemovePropertyData(this._node.WaterProperty);

            return result;
        }
        public override bool Undo()
        {
            this.Log = "";
            // The geometry is re-added before the operation node, reversing the order of removal
            // in Do; a failure here is only logged and does not change the returned result.
            if (this._newGeometry != null && !this._graph.addExistingNode(this._newGeometry))
            {
                this.Log = "Failed to add " + this._newGeometry.Name;
            }
            bool result = this._graph.addExistingNode(this._node);
            if (!result)
            {
                this.Log = "Failed to add " + this._node.Name;
            }

            // Update project common water data
            this._graph.SolveTorProj.AddPropertyData(this._node.WaterProperty);

            WaterManager.RestoreMaterials(this._graph.SolveTorProj, this.to_save);

            return result;
        }

        private AlroRioGraph _graph;
        private WaterSurfaceOperationNode _node;
        /// <summary>
        /// Primitive parent found in Do, kept so that Undo can put it back; it is null when no such
        /// parent matched.
        /// </summary>
        private PrimitiveGeomNode _newGeometry;
        private List<MaterialData> to_save;
    }
}
