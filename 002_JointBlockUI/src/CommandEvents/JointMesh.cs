/*
 * Gathers meshes for three kinds of joint geometry. The kinds are joint surfaces taken from the
 * provider's nodes, and measured and synthetic joints taken from what the view context currently
 * shows. `GetAllJointMeshes` concatenates the three lists in that order and reports whether any
 * mesh was found.
 */
using System.Collections.Generic;
using System.Linq;
using devDept.Eyeshot.Entities;
using RFC;
using JointBlock_Model;
using JointBlock_Model.Model;
using JointBlock_UI.ViewModel;

namespace JointBlock_UI.CommandEvents
{
    public static class JointMesh
    {
        /// <summary>
        /// Returns false when all three sources are empty, while `meshList` is still set to an
        /// empty list.
        /// </summary>
        public static bool GetAllJointMeshes(out List<Mesh> meshList, IJointActionProvider jointProvider, CADProjectViewContext viewContext)
	    {
            meshList = new List<Mesh>();
            meshList.AddRange(GetJointSurfaceMeshes(jointProvider));
            meshList.AddRange(GetMeasuredJointMeshes(jointProvider, viewContext));
            meshList.AddRange(GetSyntheticJointMeshes(jointProvider, viewContext));

            return meshList.Count > 0;
	    }

        public static List<Mesh> GetJointSurfaceMeshes(IJointActionProvider jointProvider)
	    {
            List<Mesh> meshList = new List<Mesh>();

            foreach (var jointSurfaceNode in jointProvider.GetJointSurfaceNodes())
            {
                // Nodes whose clean entity is not a `Mesh` are skipped.
                if (jointSurfaceNode.CleanEntity is Mesh m)
                {
                    // The split only tests whether the mesh has at least one disjoint part. The
                    // whole mesh `m` is added, not the separate parts.
                    var meshLumps = m.SplitDisjoint();
                    if (meshLumps is not null && meshLumps.Any())
                    {
                        meshList.AddRange(new[] { m });
                    }
                }
            }

            return meshList;
	    }

        public static List<Mesh> GetMeasuredJointMeshes(IJointActionProvider jointProvider, CADProjectViewContext viewContext)
	    {
            List<Mesh> measSyntheticMeshList = new List<Mesh>();
            foreach (MeasuredJointsNode measNode in jointProvider.GetMeasuredJointsNodes())
            {
                // A node contributes only when the view context maps it to a view of the
                // selectable measured kind, so nodes without such a view add nothing.
                if (viewContext.GeometryToViewedGeometry.TryGetValue(measNode, out GeometryNodeView view) && view is ISelectableMeasuredJointsView measView)
                {
                    // `Cast<Mesh>` throws if any viewed entity is not a `Mesh`, so every viewed
                    // geometry here must hold a mesh.
                    List<Mesh> viewedMeasuredJointMeshes = measView.ViewedGeometryList.Select(vg => vg.Entity).Cast<Mesh>().ToList();
                    if (viewedMeasuredJointMeshes?.Count > 0)
                    {
                        measSyntheticMeshList.AddRange(viewedMeasuredJointMeshes);
                    }
                }
            }

            return measSyntheticMeshList;
	    }

        public static List<Mesh> GetSyntheticJointMeshes(IJointActionProvider jointProvider, CADProjectViewContext viewContext)
	    {
            List<Mesh> measSyntheticMeshList = new List<Mesh>();
            foreach (SyntheticJointsNode syntheticNode in jointProvider.GetSyntheticJointsNodes())
            {
                // A node contributes only when its view is of the selectable synthetic kind.
                // Entities are then cast to `Mesh` under the same rule as for measured joints.
                if (viewContext.GeometryToViewedGeometry.TryGetValue(syntheticNode, out GeometryNodeView view) && view is ISelectableSyntheticJointsView syntheticView)
                {
                    List<Mesh> viewedSyntheticJointMeshes = syntheticView.ViewedGeometryList.Select(vg => vg.Entity).Cast<Mesh>().ToList();
                    if (viewedSyntheticJointMeshes?.Count > 0)
                    {
                        measSyntheticMeshList.AddRange(viewedSyntheticJointMeshes);
                    }
                }
            }

            return measSyntheticMeshList;
	    }
    }
}
