/*
 * Static entry points for block generation, each delegating to other helpers. Single and staged
 * runs go to BlockEngineConfiguration, and adjacency and mega-block gluing go to BlockHelper.
 * Automatic search limits combine VolumeHelper's external skin with AutoSearchLimitHelper. A
 * box-shaped search limit can also be built from a point cloud.
 */
using BlockEngineGeometry;
using CM2Util;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using EntityOperators;
using EntityOperators.Map;
using JointGenerator;
using RFC;
using System.Collections.Generic;
using System.Linq;
using Misc = CM2Util.Misc;

namespace BlockGenerator
{
    public static class BlockEngine
    {
        /// <summary>
        /// Success needs both a non-null result and its BlocksComputed flag.
        /// </summary>
        public static bool RunOnce(
            /* Inputs */
            IList<VolumeGeometryObject> externalVolumes,
            IList<SearchLimit> searchLimits,
            IList<JointInfo> jointInfos,

            /* Outputs */
            out BlockEngineResults results,

            /* Process-Related */
            RFCBackgroundWorker bw,
            double mergeTolerance = 1e-06,
            RemeshSettings.FeaturePreservation featurePreservation = RemeshSettings.FeaturePreservation.None,
            KeyedHashset<string, VolumeGeometryObject> trimJointID2ExternalVolumes = null)
        {
            results = BlockEngineConfiguration.ComputeAllOnce(
                externalVolumes,
                jointInfos,
                searchLimits,
                mergeTolerance,
                featurePreservation,
                trimJointID2ExternalVolumes,
                bw);

            return results != null && results.BlocksComputed;
        }

        public static bool RunStagesParallel(
            IList<StageInfo> stageInfos,
            IList<VolumeGeometryObject> externalVolumes,
            IList<SearchLimit> searchLimits,
            IList<JointInfo> jointInfos,
            out Dictionary<string, BlockEngineResults> results,
            RFCBackgroundWorker bw,
            double mergeTolerance = 1e-06,
            RemeshSettings.FeaturePreservation featurePreservation = RemeshSettings.FeaturePreservation.None,
            KeyedHashset<string, VolumeGeometryObject> trimJointID2ExternalVolumes = null)
        {
            results = BlockEngineConfiguration.ComputeStagesParallel(
                        undividedStageInfos: stageInfos,
                        externalVolumes: externalVolumes,
                        jointInfos: jointInfos,
                        searchLimits: searchLimits,
                        mergeTolerance: mergeTolerance,
                        featurePreservation: featurePreservation,
                        trimJointID2ExternalVolumes: trimJointID2ExternalVolumes,
                        bw: bw);

            // Succeeds if at least one stage computed blocks; a null dictionary counts as failure.
            return results?.Any(r => r.Value.BlocksComputed) ?? false;
        }

        public static bool GetAdjacentBlocks(
            IEnumerable<BlockDefinition> blockDefinitions,
            out KeyedHashset<string, AdjacentBlockJointID> blockID2BlockJointIDs)
        {
            if (!BlockHelper.FindFaceAdjacentBlockJoints(blockDefinitions, out blockID2BlockJointIDs))
                return false;
            return true;
        }

        /// <summary>
        /// Returns null, not an empty list, when there are no joint meshes, when the external skin
        /// cannot be built, or when the helper fails.
        /// </summary>
        public static List<SearchLimit> GetAutoSearchLimits(
            IEnumerable<VolumeGeometryObject> externalVolumes, 
            IEnumerable<Mesh> jointMeshes,
            RFCBackgroundWorker bw)
        {
            // This check runs before any progress is reported.
            if (jointMeshes == null || !jointMeshes.Any()) 
                return null;

            bw?.ReportProgress(0, "Begin determining auto search limits");

            if (!VolumeHelper.GetExternalSkin(externalVolumes, out var externalSkin, out var log_getExternalSkin)) 
                return null;

            // The query runs lazily, inside the helper, when it checks for and merges excavation
            // meshes.
            var excavationMeshes = externalVolumes
                .Where(g => g.Role == GeometryObject.eRole.ROLE_EXCAVATION)
                .Select(g => g.Mesh);

            var res = AutoSearchLimitHelper.GetAutoSearchLimits(externalSkin, excavationMeshes, jointMeshes, bw);
            bw?.ReportProgress(100, "Finished determining auto search limits");
            return res;
        }

        public static SearchLimit GetOrientedBoundingBoxSearchLimit(IEnumerable<Point3D> pts)
        {
            if (pts == null || !pts.Any()) return null;

            // The box is fitted with its axis aligned to Z. If fitting fails, no limit is
            // returned.
            var resulted = BoundingBox.GetOrientedBoundingBoxZAxisAligned(pts.ToArray(), out var orientedBoundingBox);
            if (!resulted) return null;

            var boxMesh = BoundingBox.GetBoxMeshFromOrientedBoundingBox(orientedBoundingBox, 1.01);
            // Each call gets a new random GUID as its ID and uses the fully-inside search limit
            // type.
            var res = new SearchLimit(
                System.Guid.NewGuid().ToString(),
                boxMesh,
                SearchLimit.eSearchLimitType.SearchLimitTypeFullyInside,
                false);
            return res;
        }

        /// <summary>
        /// Splits the input into glued mega-blocks and the blocks left out of them. Example: if B1
        /// and B2 are merged into one mega-block, blockDefsUnchanged is [B3]. If gluing fails or
        /// yields none, the method returns false and every input block is reported unchanged.
        /// </summary>
        public static bool ComputeMegaBlocks(
            IEnumerable<BlockDefinition> blockDefs,
            out IEnumerable<MegaBlockDefinition> megaBlockDefs,
            out IEnumerable<BlockDefinition> blockDefsUnchanged)
        {
            megaBlockDefs = null;
            blockDefsUnchanged = null;
            if (BlockHelper.GlueMegaBlocks(blockDefs, out megaBlockDefs) 
                && megaBlockDefs != null 
                && megaBlockDefs.Any())
            {
                var blockIDsInMegaBlocks = megaBlockDefs?.SelectMany(mb => mb.BlockIDsMerged).ToHashSet();
                // A block is kept when its ID matches no ID merged into any mega-block.
                blockDefsUnchanged = blockDefs?.Where(b1 => blockIDsInMegaBlocks.All(b2 => b2 != b1.BlockID)).ToList();
            }
            else
            {
                blockDefsUnchanged = blockDefs;
                return false;
            }

            return true;
        }
    }
}
