/*
 * Builds automatic search limits from an external skin, optional excavation meshes and joint
 * meshes. Excavation meshes are merged conformally into one shell, joint clusters are checked
 * against both shells, and the valid clusters with the skin are used to derive the limits. A
 * failure at any stage returns null rather than a partial list.
 */
using CM2Util;
using devDept.Eyeshot.Entities;
using RFC;
using System.Collections.Generic;
using System.Linq;

namespace BlockGenerator
{
    internal class AutoSearchLimitHelper
    {
        public static List<SearchLimit> GetAutoSearchLimits(
            Mesh externalSkin, 
            IEnumerable<Mesh> excavationMeshes, 
            IEnumerable<Mesh> jointMeshes,
            RFCBackgroundWorker bw)
        {
            if (externalSkin == null)
            {
                return null;
            }

            var extShell = new CM2Util.Shell() { Mesh = externalSkin };
            Shell exvShell = null;

            if (excavationMeshes != null && excavationMeshes.Any())
            {
                // With no excavation meshes, exvShell stays null and that null goes to the joint
                // cluster check.
                var excavSkin = CM2Util.Boolean.Conformal.Merge(excavationMeshes, true);
                exvShell = new Shell() { Meshes = excavSkin };
            }

            bw?.ReportProgress(75, "Checking for valid joint clusters");
            if (!JointHelper.GetValidJointClusters(extShell, exvShell, jointMeshes, out var clusters))
            {
                return null;
            }

            if (!SearchLimitHelper.DetermineAutoSearchLimits(clusters, externalSkin, out var sls, out var log))
            {
                return null;
            }

            bw?.ReportProgress(100, "Finished determining auto search limits");
            return sls;
        }
    }
}
