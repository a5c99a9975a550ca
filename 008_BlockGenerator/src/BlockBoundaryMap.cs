/*
 * Classifies each face of the geology sub-volumes by what lies across it, and builds face meshes
 * for each volume. Connected derives a face-to-faces adjacency map from the base map's cleaned
 * concatenation. GetFaces sorts geology faces into joint, excavation, daylight, infill and
 * material sets using the roles of the neighbouring meshes, found through UID2IGN.
 * GetGeologyVolumesInBlocks groups geology volumes joined by material faces.
 * GetBlockFaceConnectivity runs these steps in that order, then extracts face meshes in four
 * parallel tasks and merges them into one map.
 */
using BlockEngineGeometry;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using EntityOperators;
using EntityOperators.Map;
using RFC;
using System;
using System.Collections.Generic;
using System.Linq;
using Misc = CM2Util.Misc;

namespace BlockGenerator
{
    /// <summary>
    /// Face-coloured boundary map over sub-block volumes and joint surfaces, adding block face
    /// classification on top of the base adjacency data.
    /// </summary>
    public class BlockBoundaryMap :
        BlockGenerator.Geometry.GeometryObjectFaceColouredBoundaryMap
    {
        int numGeologyVols;

        /// <summary>
        /// Both node sets go to the base map; the geology count is taken from the volume nodes
        /// only.
        /// </summary>
        public BlockBoundaryMap(
            IEnumerable<VolumeGeometryObject> subBlockVolumeNodes,
            IEnumerable<GeometryObject> jointSurfaceNodes):
            base(subBlockVolumeNodes, jointSurfaceNodes, null, null)
        {
            numGeologyVols = subBlockVolumeNodes
                .Where(v => v.Role == GeometryObject.eRole.ROLE_GEOLOGY)
                .Count();
        }

        /// <summary>
        /// Fails if the clean concatenation or the face-to-faces derivation fails, and also when
        /// the map is empty. UIDx2UIDxs stays null only when the first step fails.
        /// </summary>
        public bool Connected(
             out KeyedHashset<(string mesh_uid, int face_id), (string mesh_uid, int face_id)> UIDx2UIDxs)
        {
            UIDx2UIDxs = null;
            if (!CleanConcat(out var cleanTs, out var mergedVs, out var face_id2Face_ids)) return false;
            if (!FID2FIDs(cleanTs, face_id2Face_ids, out UIDx2UIDxs)) return false;

            return UIDx2UIDxs.Count > 0;
        }

        /// <summary>
        /// Turns every volume-to-neighbour pair into a graph edge and collects the neighbours as
        /// nodes. Connected groups come from FindDisjoint, and any geology volume absent from those
        /// nodes is appended as its own one-element group. Example: if A and B share a material
        /// face and C shares none, A and B come out grouped by the graph search and C is added as
        /// [C].
        /// </summary>
        protected bool GetGeologyVolumesInBlocks(
            KeyedHashset<GeometryObject, GeometryObject> blockIGN2IGNs,
            HashSet<(string mesh_uid, int face_id)> materFaces,
            out List<List<GeometryObject>> disjoints)
        {
            var allSubvolNodes = new HashSet<GeometryObject>();
            var edges = new List<(GeometryObject lhs, GeometryObject rhs)>();
            disjoints = new List<List<GeometryObject>>();
            
            foreach (var lhs in blockIGN2IGNs)
            {
                foreach (var rhs in lhs.Value)
                {
                    edges.Add((lhs.Key, rhs));
                    allSubvolNodes.Add(rhs);
                }
            }
            
            // With no material faces, blockIGN2IGNs is also empty, since GetFaces fills both
            // together. The disjoint search is then skipped and every geology volume becomes a
            // single-element group below.
            if (materFaces.Count > 0)
            {
                if (!GraphAlgo.FindDisjoint(allSubvolNodes, edges, out disjoints))
                    return false;
            }

            foreach (var geologyVol in ESNs.Where(v => v.Role == GeometryObject.eRole.ROLE_GEOLOGY))
            {
                if (!allSubvolNodes.Contains(geologyVol))
                {
                    var disjoint = new List<GeometryObject>(1) { geologyVol };
                    disjoints.Add(disjoint);
                }
            }

            return true;
        }

        /// <summary>
        /// Only faces whose mesh has the geology role are classified; faces of other meshes are
        /// skipped. The method always returns true.
        /// </summary>
        public bool GetFaces(
            IEnumerable<(string mesh_uid, int face_id)> allFaces,
            KeyedHashset<(string mesh_uid, int face_id), (string mesh_uid, int face_id)> UIDx2UIDxs,
            out Dictionary<(string, int), GeometryObject> jointFaces,
            out HashSet<(string, int)> excavFaces,
            out HashSet<(string, int)> daylightFaces,
            out HashSet<(string, int)> infillFaces,
            out HashSet<(string, int)> materFaces,
            out KeyedHashset<GeometryObject, GeometryObject> blockIGN2IGNs)
        {
            daylightFaces = new HashSet<(string, int)>();
            excavFaces = new HashSet<(string, int)>();
            infillFaces = new HashSet<(string, int)>();
            jointFaces = new Dictionary<(string, int), GeometryObject>();
            materFaces = new HashSet<(string, int)>();
            blockIGN2IGNs = new KeyedHashset<GeometryObject, GeometryObject>();

            foreach (var UIDx in allFaces)
            {
                var ign = UID2IGN[UIDx.mesh_uid];
                
                if (ign.Role == GeometryObject.eRole.ROLE_GEOLOGY)
                {
                    // A geology face with no entry in the adjacency map has nothing across it and
                    // counts as daylight.
                    if (UIDx2UIDxs.TryGetValue(UIDx, out var _UIDxs))
                    {
                        GeometryObject joint_ign = null;
                        GeometryObject adjacent_ign = null;
                        
                        // The first excavation or infill neighbour found decides this tag and
                        // stops the scan. The second loop runs regardless, so a face can also land
                        // in the joint, material or daylight set.
                        foreach (var _UIDx in _UIDxs)
                        {
                            var _ign = UID2IGN[_UIDx.mesh_uid];
                            if (_ign.Role == GeometryObject.eRole.ROLE_EXCAVATION)
                            {
                                excavFaces.Add(UIDx);
                                break;
                            }
                            else if (_ign.Role == GeometryObject.eRole.ROLE_INFILL_GEOLOGY)
                            {
                                infillFaces.Add(UIDx);
                                break;
                            }
                        }
                        
                        // If several neighbours share a role, the last one seen is kept.
                        foreach (var _UIDx in _UIDxs)
                        {
                            var _ign = UID2IGN[_UIDx.mesh_uid];
                            if (_ign.Role == GeometryObject.eRole.ROLE_GEOLOGY)
                                adjacent_ign = _ign;
                            else if (_ign.Role == GeometryObject.eRole.ROLE_JOINT)
                                joint_ign = _ign;
                        }
                        
                        // Geology and joint neighbours give a joint face; a geology neighbour
                        // alone gives a material face and a block edge; a joint neighbour alone
                        // gives daylight. With neither, as when the only neighbour is excavation,
                        // the face stays in just the first-loop set.
                        if (adjacent_ign != null && joint_ign != null)
                        {
                            jointFaces.Add(UIDx, joint_ign);
                        }
                        else if (adjacent_ign != null && joint_ign == null)
                        {
                            materFaces.Add(UIDx);
                            // Records that this face's volume touches the neighbouring geology
                            // volume. GetGeologyVolumesInBlocks uses these pairs to group volumes
                            // into blocks.
                            blockIGN2IGNs.Add(UID2IGN[UIDx.mesh_uid], adjacent_ign);
                        }
                        else if (adjacent_ign == null && joint_ign != null)
                        {
                            daylightFaces.Add(UIDx);
                        }
                    }
                    else
                    {
                        daylightFaces.Add(UIDx);
                    }
                }
            }
            
            return true;
        }

        /// <summary>
        /// Progress runs 0, 50, 60, 100. On failure, log names the step that failed and the out
        /// values stay null.
        /// </summary>
        public bool GetBlockFaceConnectivity(
            out List<List<GeometryObject>> volumeDisjoints,
            out KeyedHashset<GeometryObject, FaceMesh> volume2Meshes,
            RFCBackgroundWorker bw,
            out string log)
        {
            log = null;
            volumeDisjoints = null;
            volume2Meshes = null;
            
            if (!Connected(out var uidFaceConnect))
            {
                log = "Could not determined face connectivity map";
                return false;
            }

            bw?.ReportProgress(0, "Begin mapping block faces");
            if (!GetFaces(
                FID2Colr.Keys, 
                uidFaceConnect, 
                out var jointFaces,
                out var excavFaces, 
                out var daylightFaces, 
                out var infillFaces,
                out var materFaces, 
                out var blockIGN2IGNs))
            {
                log = "could not determine face type(s)";
                return false;
            }
            
            bw?.ReportProgress(50, "Getting block subvolumes");
            if (!GetGeologyVolumesInBlocks(blockIGN2IGNs, materFaces, out volumeDisjoints))
            {
                log = "Could not determine disjoint geology volumes in block";
                return false;
            }
            
            bw?.ReportProgress(60, "Generating block face meshes");
            // Each task writes only to its own map and they only read shared lookups, so the four
            // can run at once. The maps are combined only after all have finished.
            KeyedHashset<GeometryObject, FaceMesh> volume2JointFaceMesh = new KeyedHashset<GeometryObject, FaceMesh>(jointFaces.Count);
            var t1 = System.Threading.Tasks.Task.Factory.StartNew(() => {
                if (jointFaces != null)
                {
                    foreach (var jf in jointFaces)
                    {
                        var ref_uid2 = jf.Key;
                        var joint_ign = jf.Value;
                        if (UID2IGN.TryGetValue(ref_uid2.Item1, out var adjacent_ign))
                        {
                            // Joint face meshes are tagged with the joint's UID. The other three
                            // kinds are tagged with the result constants from BlockDefinition.
                            var mesh = GetMesh(ref_uid2.Item2, adjacent_ign.Sub);
                            volume2JointFaceMesh.Add(adjacent_ign, new FaceMesh(joint_ign.UID, mesh));
                        }
                    }
                }
            });

            KeyedHashset<GeometryObject, FaceMesh> volume2ExcavationFaceMesh = new KeyedHashset<GeometryObject, FaceMesh>(excavFaces.Count);
            var t2 = System.Threading.Tasks.Task.Factory.StartNew(() => {
                if (excavFaces != null)
                {
                    foreach (var ef in excavFaces)
                    {
                        if (UID2IGN.TryGetValue(ef.Item1, out var adjacent_ign))
                        {
                            var mesh = GetMesh(ef.Item2, adjacent_ign.Sub);
                            volume2ExcavationFaceMesh.Add(adjacent_ign, new FaceMesh(BlockDefinition.RESULTS_EXCAVATION_FACE, mesh));
                        }
                    }
                }
            });

            KeyedHashset<GeometryObject, FaceMesh> volume2DaylightFaceMesh = new KeyedHashset<GeometryObject, FaceMesh>(daylightFaces.Count);
            var t3 = System.Threading.Tasks.Task.Factory.StartNew(() => {
                if (daylightFaces != null)
                {
                    foreach (var df in daylightFaces)
                    {
                        if (UID2IGN.TryGetValue(df.Item1, out var adjacent_ign))
                        {
                            var mesh = GetMesh(df.Item2, adjacent_ign.Sub);
                            volume2DaylightFaceMesh.Add(adjacent_ign, new FaceMesh(BlockDefinition.RESULTS_DAYLIGHT_FACE, mesh));
                        }
                    }
                }
            });

            KeyedHashset<GeometryObject, FaceMesh> volume2InfillFaceMesh = new KeyedHashset<GeometryObject, FaceMesh>(infillFaces.Count);
            var t4 = System.Threading.Tasks.Task.Factory.StartNew(() => {
                if (infillFaces != null)
                {
                    foreach (var infill in infillFaces)
                    {
                        if (UID2IGN.TryGetValue(infill.Item1, out var adjacent_ign))
                        {
                            var mesh = GetMesh(infill.Item2, adjacent_ign.Sub);
                            volume2InfillFaceMesh.Add(adjacent_ign, new FaceMesh(BlockDefinition.RESULTS_INFILL_FACE, mesh));
                        }
                    }
                }
            });

            // Blocks until all four tasks finish, so the maps below are complete before they are
            // read.
            System.Threading.Tasks.Task.WhenAll(new[] { t1, t2, t3, t4 }).Wait();
            bw?.ReportProgress(100, "Finish mapping block faces");

            // The joint map itself becomes the result. Entries from the other three maps are
            // appended to it on this thread.
            volume2Meshes = volume2JointFaceMesh;
            foreach (var kv in new[] { volume2ExcavationFaceMesh, volume2DaylightFaceMesh, volume2InfillFaceMesh }.SelectMany(m => m))
                volume2Meshes.Add(kv.Key, kv.Value);
            return true;
        }

        /// <summary>
        /// Looks up the triangle indices mapped to faceID, takes those triangles from the
        /// sub-entity mesh, and drops vertices they do not use. Returns null if that filtering
        /// fails. Example: a face of 2 triangles touching 4 of the mesh's vertices gives a mesh of
        /// those 2 triangles and 4 vertices.
        /// </summary>
        public static Mesh GetMesh(int faceID, MeshFaceSubEntityList subEntityList)
        {
            var mtIDs = subEntityList.MTtoFace.Reverse[faceID];
            var sub_Ts = subEntityList.Mesh.Ts.SubSet(mtIDs).ToList();
            var vs = subEntityList.Mesh.Vs;
            if (!Filter.FilterOutUnusedVertices(sub_Ts, vs, out var cleanTs, out var cleanVs)) return null;
            return new Mesh(cleanVs, cleanTs);
        }
    }
}
