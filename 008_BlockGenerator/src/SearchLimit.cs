/*
 * Restricts where blocks may be placed by testing meshes against search-limit volumes. Each limit
 * wraps its mesh in a single-mesh shell and a RegionCheck built at construction. A limit requires
 * meshes to lie either fully inside or fully outside its volume, and a block passes a limit only
 * when every one of its face meshes passes. SearchLimitHelper derives limits automatically by
 * boxing each joint cluster below the top of the external skin's box and unioning the boxes. It
 * also merges limits into region-of-interest volumes by unioning inside limits and subtracting
 * outside ones.
 */
using CM2Util;
using static CM2Util.VolumeSkin;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using RFC;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BlockGenerator
{
    public class SearchLimit
    {
        public enum eSearchLimitType
        {
            SearchLimitTypeFullyInside,
            SearchLimitTypeFullyOutside
        }

        public string SearchLimitID;
        public Mesh SearchLimitMesh;
        public eSearchLimitType Type;
        public bool UseNonTerrain;
        /// <summary>
        /// Built once from the constructor's mesh; assigning SearchLimitMesh afterwards does not
        /// rebuild it.
        /// </summary>
        public RegionCheck RegionCheck;

        public SearchLimit(string id, Mesh mesh, eSearchLimitType type, bool useNonTerrain)
        {
            SearchLimitID = id;
            SearchLimitMesh = mesh;
            Type = type;
            UseNonTerrain = useNonTerrain;
            var shell = new Shell()
            {
                Mesh = mesh,
            };
            RegionCheck = new RegionCheck(shell);
        }

        /// <summary>
        /// Maps the limit type to the matching RegionCheck test; a value outside the two named
        /// types fails every mesh.
        /// </summary>
        public bool InsidenessCheck(Mesh mesh)
        {
            switch (Type)
            {
                case eSearchLimitType.SearchLimitTypeFullyInside:
                    return RegionCheck.IsCompletelyInside(mesh);
                case eSearchLimitType.SearchLimitTypeFullyOutside:
                    return RegionCheck.IsCompletelyOutside(mesh);
                default:
                    return false;
            }
        }

        /// <summary>
        /// Free-face meshes are checked before joint-face meshes, and the first failing mesh ends
        /// the check; a block with no face meshes passes.
        /// </summary>
        public bool IsBlockInSearchLimit(BlockDefinition blockDef)
        {
            foreach (KeyValuePair<string, List<MaterialMesh>> kvp in blockDef.FreeFaceID2Meshes)
            {
                foreach (var materialMesh in kvp.Value)
                {
                    if (!InsidenessCheck(materialMesh.Mesh))
                    {
                        return false;
                    }
                }
            }
            foreach (KeyValuePair<string, List<MaterialMesh>> kvp in blockDef.JointFaceID2Meshes)
            {
                foreach (var materialMesh in kvp.Value)
                {
                    if (!InsidenessCheck(materialMesh.Mesh))
                    {
                        return false;
                    }
                }
            }
            return true;
        }
    }




    internal static class SearchLimitHelper
    {
        public static bool DetermineBoundingBoxVolume(List<Mesh> jointCluster, OrientedBoundingBox globalObb, out Mesh searchLimitMesh)
        {
            searchLimitMesh = null;
            if (jointCluster == null || jointCluster.Count == 0) { return false; }
            if (globalObb == null) { return false; }
            // Get global bounding box, transform to global and union with a z = max z plane
            List<IndexTriangle> concatTris;
            List<Point3D> concatPts;
            // Merges all cluster meshes into one point list so that a single box encloses the
            // whole cluster.
            Misc.Concat(jointCluster, out concatTris, out concatPts);
            OrientedBoundingBox jointObb;
            // The upper limit passed is the top of the global box, its origin Z plus its size Z,
            // so a global origin Z of -50 with a size Z of 200 caps the cluster box at 150; the
            // lower limit passed is double.MinValue.
            if (!BoundingBox.GetOrientedBoundingBoxZAxisAligned(concatPts.ToArray(), out jointObb, double.MinValue,
                (globalObb.GetOrigin() as Point3D).Z + ((Point3D)(globalObb.Size as Size3D)).Z))
            {
                return false;
            }
            if (jointObb == null) { return false; }
            // A cluster whose box misses the external skin's box yields no volume.
            if (!OrientedBoundingBox.DoOverlap(globalObb, jointObb))
            {
                return false;
            }
            // The 1.01 factor matches the one used for the global box in GetROIVolumes.
            searchLimitMesh = BoundingBox.GetBoxMeshFromOrientedBoundingBox(jointObb, 1.01);
            return true;
        }

        public static bool DetermineAutoSearchLimits(List<List<Mesh>> jointClusters, Mesh externalSkin,
            out List<SearchLimit> autoSearchLimits, out string log)
        {
            log = null;
            autoSearchLimits = null;
            if (jointClusters == null || !jointClusters.Any()) { log = "null input joint clusters"; return false; }
            if (externalSkin == null) { log = "null input external skin"; return false; }
            OrientedBoundingBox globalObb;
            // One box around the external skin is shared by every cluster and caps each cluster
            // box from above.
            if (!BoundingBox.GetOrientedBoundingBoxZAxisAligned(externalSkin.Vertices, out globalObb, double.MinValue, double.MaxValue))
            {
                log = "could not determine oriented bounding box for external skin";
                return false;
            }

            var searchLimitMeshes = new List<Mesh>(jointClusters.Count);
            foreach (var jointCluster in jointClusters)
            {
                Mesh searchLimitMesh;
                // Clusters that produce no box are skipped without a log entry; if all are
                // skipped, the union receives an empty list.
                if (DetermineBoundingBoxVolume(jointCluster, globalObb, out searchLimitMesh))
                {
                    searchLimitMeshes.Add(searchLimitMesh);
                }
            }
            var partitionSettings = new PartitionSettings(PartitionSettings.Quality.stupid);
            // Overlapping cluster boxes merge in the union, so several clusters can end up under
            // one search limit.
            var opsRes = CM2Util.Boolean.Union(searchLimitMeshes, partitionSettings);
            if (opsRes == null || !opsRes.Any())
            {
                log = "could not union boxes";
                return false;
            }
            autoSearchLimits = new List<SearchLimit>(opsRes.Count);
            foreach (var op in opsRes)
            {
                // Each union piece becomes a fully-inside limit with a fresh GUID as its ID, so
                // the IDs differ between runs.
                var searchLimit = new SearchLimit(Guid.NewGuid().ToString(), op, SearchLimit.eSearchLimitType.SearchLimitTypeFullyInside, true);
                autoSearchLimits.Add(searchLimit);
            }
            return true;
        }

        public static bool GetROIVolumes(Mesh externalMesh, IEnumerable<SearchLimit> searchLimits, RFCBackgroundWorker bw, out IEnumerable<Mesh> ROIVolumes, out string log)
        {
            ROIVolumes = null;
            log = "";
            if (searchLimits == null || !searchLimits.Any())
            {
                log = "No search limits";
                return false;
            }
            bw?.ReportProgress(0, "Combining search limits");
            // Limits are split by type: inside volumes are unioned, and outside volumes are
            // subtracted from that result.
            var insideMeshes = searchLimits.Where(sl => sl.Type == SearchLimit.eSearchLimitType.SearchLimitTypeFullyInside).Select(sl => sl.SearchLimitMesh).ToList();
            var outsideMeshes = searchLimits.Where(sl => sl.Type == SearchLimit.eSearchLimitType.SearchLimitTypeFullyOutside).Select(sl => sl.SearchLimitMesh).ToList();
            var partitionSettings = new PartitionSettings(PartitionSettings.Quality.stupid);
            IList<Mesh> insideRes = null;
            bw?.ReportProgress(25, "Combining inside search limits");
            if (insideMeshes != null && insideMeshes.Any())
            {
                insideRes = CM2Util.Boolean.Union(insideMeshes, partitionSettings);
                // An empty but non-null union result passes here; it leaves the final volumes
                // empty, and the last check reports that.
                if (insideRes == null)
                {
                    log = "Could not union completely inside search limit volumes";
                    return false;
                }
            }
            ROIVolumes = insideRes;
            bw?.ReportProgress(50, "Combining outside search limits");
            if (outsideMeshes != null && outsideMeshes.Any())
            {
                // With only outside limits, a box around the external mesh stands in as the volume
                // to carve from, so a single outside limit A yields that box minus A.
                if (insideRes == null)
                {
                    bw?.ReportProgress(60, "Creating oriented bounding box around external");
                    OrientedBoundingBox globalObb;
                    if (!BoundingBox.GetOrientedBoundingBoxZAxisAligned(externalMesh?.Vertices, out globalObb, double.MinValue, double.MaxValue))
                    {
                        log = "Could not determine oriented bounding box around external shell";
                        return false;
                    }
                    var globalMesh = BoundingBox.GetBoxMeshFromOrientedBoundingBox(globalObb, 1.01);
                    insideRes = new List<Mesh>() { globalMesh };
                }
                List<Mesh> diffSegs = new List<Mesh>();
                foreach (var iMesh in insideRes)
                {
                    // Every inside volume is differenced against all outside meshes, and the
                    // resulting pieces are concatenated into one list.
                    diffSegs.AddRange(CM2Util.Boolean.Difference(iMesh, outsideMeshes, partitionSettings));
                }
                ROIVolumes = diffSegs;


            }
            bw?.ReportProgress(100, "Combining search limits");

            if (ROIVolumes == null || !ROIVolumes.Any())
            {
                log = "Could not determine and region of interest volumes";
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns on the first limit the block satisfies; an empty collection of limits gives
        /// false.
        /// </summary>
        public static bool IsBlockValidForAtLeastOneSearchLimit(BlockDefinition blockDef, IEnumerable<SearchLimit> searchLimits)
        {
            foreach (var searchLimit in searchLimits)
            {
                if (searchLimit.IsBlockInSearchLimit(blockDef))
                {
                    return true;
                }
            }
            return false;
        }
    }

}
