/*
 * Finds the external volume leaves whose axis-aligned bounding boxes overlap both a host and an
 * applicator. It puts every external leaf except the host into an R-tree, queries it with each
 * entity's box, and keeps the nodes found by both queries. If either clean entity is not a Mesh,
 * the result is empty.
 */
using System.Collections.Generic;
using System.Linq;
using RFC;
using Rocscience.RTree;
using devDept.Eyeshot.Entities;
using Rectangle = Rocscience.RTree.Rectangle;

namespace JointBlock_Model.Model
{
    public static class AdjacencySearch
    {
        public static IEnumerable<GeometryNode> GetAdjacentNodes(CAD3DGraph graph, GeometryNode host, GeometryNode applicator)  
        { 
            IList<GeometryNode> externalVolumeLeaves = graph.getExternalVolumeLeaves(); 

            RTree<GeometryNode> volumeRTree = new RTree<GeometryNode>();
            foreach(GeometryNode volume in externalVolumeLeaves)
            {
                // Leaves without a clean entity have no box to index, and the host is compared by
                // reference, so it never appears among its own neighbours.
                if(!object.ReferenceEquals(host, volume) && volume.CleanEntity != null)
                {
                    Rectangle rect = getRTreeRectForEntity(volume.CleanEntity);
                    volumeRTree.Add(rect, volume);
                }
            }

            Mesh host_mesh = host.CleanEntity as Mesh;
            Mesh applicator_mesh = applicator.CleanEntity as Mesh;

            if (applicator_mesh == null || host_mesh == null)
            {
                return (new List<GeometryNode>());
            }

            Rectangle host_rect = getRTreeRectForEntity(host.CleanEntity);
            Rectangle applicator_rect = getRTreeRectForEntity(applicator.CleanEntity);

            // A node is returned only if its box overlaps both the host box and the applicator
            // box.
            return (volumeRTree.Intersects(host_rect).Intersect(volumeRTree.Intersects(applicator_rect)));
        } 

        public static Rectangle getRTreeRectForEntity(devDept.Eyeshot.Entities.Entity ent)
        {
            // The box is computed only when the entity has none yet, so the corners read below are
            // set.
            if (ent.BoxMin == null)
            {
                ent.UpdateBoundingBox(null);
            }
            // The argument order is min X, min Y, max X, max Y, then min Z, max Z.
            return new Rectangle(ent.BoxMin.X, ent.BoxMin.Y, ent.BoxMax.X, ent.BoxMax.Y, ent.BoxMin.Z, ent.BoxMax.Z);
        }
    }
}
