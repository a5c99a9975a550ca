/*
 * Groups the divided volumes and joint surfaces into blocks and builds one BlockDefinition per
 * block. Run asks BlockBoundaryMap for face connectivity across all volumes. For each block it
 * then collects the subvolumes, the joint and free faces keyed by ID, and a vertex map. A block
 * whose face or vertex mapping fails is still kept and marked with an error code, so the list size
 * matches the number of groups found.
 */
using System.Collections.Generic;
using System.Linq;
using BlockEngineGeometry;
using CM2Util;
using devDept.Geometry;
using EntityOperators.Map;
using RFC;

namespace BlockGenerator
{
    public class ProcessConformalMap : IProcessMap
    {
        public ProcessConformalMap(IEnumerable<GeometryObject> dividedJointSurfaces, IEnumerable<VolumeGeometryObject> dividedExternalVolumes)
        {
            DividedJointSurfaces = dividedJointSurfaces;
            DividedExternalVolumes = dividedExternalVolumes;
        }

        #region Protected Properties
        public IEnumerable<GeometryObject> DividedJointSurfaces { protected get; set; }
        public IEnumerable<VolumeGeometryObject> DividedExternalVolumes { protected get; set; }
        #endregion

        #region Public Properties

        public IEnumerable<BlockDefinition> BlockDefinitions { get; private set; }

        #endregion

        #region Public Methods
        /// <summary>
        /// At least two divided volumes are required.
        /// </summary>
        public bool CanRun()
        {
            if (DividedExternalVolumes == null || !DividedExternalVolumes.Any())
            {
                return false;
            }

            if (DividedExternalVolumes.Count() < 2)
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

            bw?.ReportProgress(0, "Getting block connectivity");

            var boundaryMap = new BlockBoundaryMap(DividedExternalVolumes, DividedJointSurfaces);

            // If this whole-model connectivity step fails, Run throws, unlike the per-block
            // failures below.
            if (!boundaryMap.GetBlockFaceConnectivity(out List<List<GeometryObject>> blockVolumes, out KeyedHashset<GeometryObject, FaceMesh> allFaces, bw, out string errorMsg))
            {
                throw new ProcessConformalMapException("Could not determine block face connectivity", errorMsg);
            }

            var count = blockVolumes.Count;
            var blockDefinitions = new List<BlockDefinition>(count);
            var index = 0;

            foreach (var volumesInBlock in blockVolumes)
            {
                // If both per-block mappings fail, the vertex error assigned later overwrites the
                // face error.
                BlockDefinition.eError blockError = BlockDefinition.eError.ErrorBlockNone;

                // BlockFace, FaceMesh, Shell
                if (!BlockHelper.GetVolumeFaceConnectivity(volumesInBlock, allFaces, out List<Subvolume> subvolumes, out KeyedList<string, MaterialMesh> jointFaceID2Meshes, out KeyedList<string, MaterialMesh> freeFaceID2Meshes, out errorMsg))
                {
                    blockError = BlockDefinition.eError.ErrorBlockMapFace;
                }

                // Vertex, Mesh
                if (!BlockHelper.GetVertexConnectivity(jointFaceID2Meshes, freeFaceID2Meshes, out KeyedHashset<Point3D, string> vertexMap, out errorMsg))
                {
                    blockError = BlockDefinition.eError.ErrorBlockMapVertex;
                }

                // Each block gets a fresh GUID, so IDs differ between runs on the same geometry.
                var b = new BlockDefinition(System.Guid.NewGuid().ToString(), subvolumes, jointFaceID2Meshes, freeFaceID2Meshes, vertexMap, blockError);
                blockDefinitions.Add(b);

                // Cancelling returns false and leaves BlockDefinitions as it was before this run.
                if (bw?.CancellationPending == true)
                {
                    return false;
                }

                // With 4 blocks, progress goes 25, 50, 75, 100.
                bw?.ReportProgress(100 * (index + 1) / count, "Getting block volumes, faces, and vertices");
                index++;
            }

            BlockDefinitions = blockDefinitions;
            // Returns false when the connectivity step found no blocks.
            return BlockDefinitions.Any();
        }
        #endregion
    }
}
