/*
 * Sorts mapped block definitions into valid blocks and the leftover daylight and excavation meshes
 * of rejected blocks. Run first checks CanRun and optionally wraps the non-terrain surface in a
 * SurfaceCheck. It then walks every definition once, tests it against the rejection rules and
 * reports progress per block. Run recreates all three result lists on each call, so they reflect
 * only the latest run; before any run they are null. The invalid-mesh lists have the types that
 * ProcessConformalSockets takes as input.
 */
using System.Collections.Generic;
using System.Linq;
using CM2Util;
using devDept.Eyeshot.Entities;
using RFC;
using BlockGenerator;
using EntityOperators.Map;

namespace BlockGenerator
{
    public class ProcessBlocks : IProcessBlocks
    {
        public ProcessBlocks(IEnumerable<BlockDefinition> blockDefinitions, Mesh nonTerrainSurface, IEnumerable<SearchLimit> searchLimits)
        {
            BlockDefinitions = blockDefinitions;
            NonTerrainSurface = nonTerrainSurface;
            SearchLimits = searchLimits;
        }

        #region Protected Properties
        public IEnumerable<BlockDefinition> BlockDefinitions { protected get; set; }
        #endregion

        #region Public Properties
        public Mesh NonTerrainSurface { get;  private set; }

        public IEnumerable<SearchLimit> SearchLimits { get; private set; }

        public List<BlockDefinition> ValidBlockDefinitions { get; private set; }

        public List<MaterialMesh> InvalidDaylightMaterialMeshes { get; private set; }

        public List<MaterialMesh> InvalidExcavationMaterialMeshes { get; private set; }
        #endregion

        #region Public Methods
        /// <summary>
        /// Requires at least one block definition; search limits and the non-terrain surface are
        /// optional.
        /// </summary>
        public bool CanRun()
        {
            if (BlockDefinitions == null || !BlockDefinitions.Any())
            {
                return false;
            }
            return true;
        }

        public bool Run(RFCBackgroundWorker bw = null)
        {
            if (!CanRun())
            {
                return false;
            }

            if (bw?.CancellationPending == true)
            {
                return false;
            }

            bw?.ReportProgress(0, "Getting valid block collection");

            // Stays null when there is no non-terrain surface, and is then passed as null to the
            // attachment test.
            SurfaceCheck nonTerrainSurfaceCheck = null;

            if (NonTerrainSurface != null)
            {
                nonTerrainSurfaceCheck = new SurfaceCheck(new CM2Util.Shell() { Mesh = NonTerrainSurface });
            }

            bool hasSearchLimits = SearchLimits != null && SearchLimits.Any();
            int count = BlockDefinitions.Count();
            int index = 0;

            ValidBlockDefinitions = new List<BlockDefinition>(count);
            InvalidDaylightMaterialMeshes = new List<MaterialMesh>();
            InvalidExcavationMaterialMeshes = new List<MaterialMesh>();

            foreach (var block in BlockDefinitions)
            {
                // A block is rejected if any test holds. Because && binds tighter than ||, the
                // search-limit test only applies when limits exist. The attachment test is always
                // evaluated first, so its out list is set for every block.
                if (BlockHelper.IsAttachedToNonTerrain(block, nonTerrainSurfaceCheck, out List<MaterialMesh> daylightMaterialMeshes)
                    || BlockHelper.IsInfillBlock(block)
                    || !BlockHelper.HasJointFaces(block)
                    || hasSearchLimits && !SearchLimitHelper.IsBlockValidForAtLeastOneSearchLimit(block, SearchLimits))
                {
                    // Rejected blocks with no free-face map add nothing to either invalid list.
                    if (block.FreeFaceID2Meshes != null)
                    {
                        InvalidDaylightMaterialMeshes.AddRange(daylightMaterialMeshes);

                        if (block.FreeFaceID2Meshes.TryGetValue("EXCAVATION_UNDERGROUND_FACE", out List<MaterialMesh> excavationMaterialMeshes))
                        {
                            InvalidExcavationMaterialMeshes.AddRange(excavationMaterialMeshes);
                        }
                    }
                }
                else
                {
                    ValidBlockDefinitions.Add(block);
                }

                // Cancelling returns false and leaves the lists partly filled.
                if (bw?.CancellationPending == true)
                {
                    return false;
                }

                // Percent done uses integer division: with 3 blocks it reports 33, 66, then 100.
                bw?.ReportProgress(100 * (index + 1) / count, "Getting valid block collection");
                index++;
            }

            return true;
        }
        #endregion
    }
}
