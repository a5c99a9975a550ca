/*
 * Carries per-stage material assignments from undivided geometry over to the pieces it was divided
 * into, then applies one stage's assignments to external volumes. Each StageInfo maps geometry
 * UIDs to a material ID and role for one stage. UpdateStageInfillMaterialAssignments rebuilds
 * every stage's map keyed by divided UIDs. GetStageMaterialAssignmentToVolumes takes one such map
 * and produces copies of the volumes carrying the assigned material and role.
 */
using BlockEngineGeometry;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using RFC;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BlockGenerator
{
    /// <summary>
    /// Pairs a material ID with the role its geometry plays within a stage.
    /// </summary>
    public struct MaterialInfo
    {
        public MaterialInfo(string materialID, GeometryObject.eRole role)
        {
            MaterialID = materialID;
            Role = role;
        }

        public string MaterialID { get; private set; }
        public GeometryObject.eRole Role { get; private set; }
    }

    /// <summary>
    /// Stage infos should be kept virtual as it may change the undivided
    /// </summary>
    public struct StageInfo
    {
        public StageInfo(string stageID, Dictionary<string, MaterialInfo> GeomUID2MaterialInfos)
        {
            StageID = stageID;
            UID2MaterialInfos = GeomUID2MaterialInfos;
        }

        public string StageID { get; private set; }
        public Dictionary<string, MaterialInfo> UID2MaterialInfos { get; private set; }
    }

    internal class StageHelper
    {



        /// <summary>
        /// WARNING: the roles of the infills has to be set again to interjoint if the divided/undivided is cleared again
        /// </summary>
        public static bool UpdateStageInfillMaterialAssignments(IList<StageInfo> undividedStageInfos, Dictionary<string, string> UID2UndividedUID,
            out IList<StageInfo> dividedStageInfos)
        {
            dividedStageInfos = null;
            if (undividedStageInfos == null) { return false; }
            // Shared across all stages, so an undivided UID recorded as infill in an earlier stage
            // stays recorded while later stages are processed.
            var assigned_infill_roles = new HashSet<string>();
            dividedStageInfos = new List<StageInfo>(undividedStageInfos.Count);
            foreach (var undividedStageInfo in undividedStageInfos)
            {
                var dividedMaterialInfos = new Dictionary<string, MaterialInfo>(UID2UndividedUID.Count);
                // Each divided UID inherits its undivided parent's material, so with "a1" and "a2"
                // both mapped to "a", both pieces get a's material ID in every stage.
                foreach (var kvp in UID2UndividedUID)
                {
                    var divided_uid = kvp.Key;
                    var undivided_uid = kvp.Value;
                    MaterialInfo undividedMaterialInfo;
                    // A parent UID missing from any stage's map aborts the whole update with false
                    // and leaves dividedStageInfos only partly filled.
                    if (!undividedStageInfo.UID2MaterialInfos.TryGetValue(undivided_uid, out undividedMaterialInfo)) { return false; }
                    var undivided_material = undividedMaterialInfo.MaterialID;
                    GeometryObject.eRole new_role = GeometryObject.eRole.ROLE_INVALID;

                    // Make sure only one track divided_uid is infill and the rest is parent
                    if (undividedMaterialInfo.Role == GeometryObject.eRole.ROLE_GEOLOGY && assigned_infill_roles.Contains(undivided_uid))
                    {
                        new_role = GeometryObject.eRole.ROLE_GEOLOGY;
                    }
                    else if (undividedMaterialInfo.Role == GeometryObject.eRole.ROLE_INFILL_GEOLOGY)
                    {
                        assigned_infill_roles.Add(undivided_uid);
                        new_role = GeometryObject.eRole.ROLE_INFILL_GEOLOGY;
                    }
                    else
                    {
                        new_role = undividedMaterialInfo.Role;
                    }
                    MaterialInfo dividedMaterialInfo = new MaterialInfo(undivided_material, new_role);
                    dividedMaterialInfos.Add(divided_uid, dividedMaterialInfo);
                }
                var dividedStageInfo = new StageInfo(undividedStageInfo.StageID, dividedMaterialInfos);
                dividedStageInfos.Add(dividedStageInfo);
            }
            return dividedStageInfos.Count == undividedStageInfos.Count;
        }

        public static bool GetStageMaterialAssignmentToVolumes(Dictionary<string, MaterialInfo> dividedUID2MaterialInfos, IList<VolumeGeometryObject> externalVolumes,
            out IList<VolumeGeometryObject> newExternalVolumes)
        {
            newExternalVolumes = null;
            // A null volume list counts as success, with a null result.
            if (externalVolumes == null) { return true; }
            newExternalVolumes = new List<VolumeGeometryObject>(externalVolumes.Count);
            foreach (var externalVolume in externalVolumes)
            {
                MaterialInfo matInfo;
                // Every external volume needs an entry in the map; a single missing UID fails the
                // call.
                if (!dividedUID2MaterialInfos.TryGetValue(externalVolume.UID, out matInfo)) { return false; }
                VolumeGeometryObject newExternalVolume = new VolumeGeometryObject(externalVolume, matInfo.MaterialID, matInfo.Role);
                newExternalVolumes.Add(newExternalVolume);
            }
            // Succeeds only when at least one resulting volume has the geology role, so an empty
            // input list, or one with no geology volume, returns false.
            return newExternalVolumes.Any(v => v.Role == GeometryObject.eRole.ROLE_GEOLOGY);
        }
    }
}
