/*
 * Classifies block definitions by the keys of their free-face and joint-face mesh maps, finds
 * which blocks touch through their joint-face meshes, and glues touching blocks into mega blocks.
 * IsConnected concatenates many meshes into one triangle set, cleans it, groups triangles by
 * source mesh and returns a touch map whose keys and values the callers use as positions in their
 * input mesh list; the callers keep parallel lists that turn those positions back into blocks,
 * joints and mesh IDs. GlueMegaBlocks passes the resulting block-to-neighbour records through a
 * disjoint-set search and then GetMegaBlockDefinition, which merges subvolumes, drops glued faces
 * and rebuilds vertex connectivity. Socket tests a mesh against those records, and BoundingBox
 * builds axis-aligned or Z-aligned minimum-area boxes and box meshes.
 */
using CM2Util;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using EntityOperators.Map;
using RFC;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BlockGenerator
{
    public static class BlockHelper
    {
        /// <summary>
        /// A block counts as daylighting when its free-face map has the "EXCAVATION_FACE" key; a
        /// null block or null map gives false instead of throwing.
        /// </summary>
        public static bool IsDaylightingBlock(BlockDefinition blockDef)
        {
            if (blockDef is null || blockDef.FreeFaceID2Meshes is null)
                return false;

            if (blockDef.FreeFaceID2Meshes.ContainsKey("EXCAVATION_FACE"))
                return true;

            return false;
        }

        /// <summary>
        /// Uses "EXCAVATION_UNDERGROUND_FACE", a different key from the daylighting test, so one
        /// block can pass both tests if it carries both keys.
        /// </summary>
        public static bool IsExcavationBlock(BlockDefinition blockDef)
        {
            if (blockDef is null || blockDef.FreeFaceID2Meshes is null)
                return false;

            if (blockDef.FreeFaceID2Meshes.ContainsKey("EXCAVATION_UNDERGROUND_FACE") )
                return true;

            return false;
        }

        /// <summary>
        /// True when the joint-face map has at least one entry; null block or null map gives false.
        /// </summary>
        public static bool HasJointFaces(BlockDefinition blockDef)
        {
            if (blockDef is null || blockDef.JointFaceID2Meshes is null)
                return false;

            return blockDef.JointFaceID2Meshes.Any();
        }

        /// <summary>
        /// Same pattern as the excavation tests, keyed on "INFILL_FACE".
        /// </summary>
        public static bool IsInfillBlock(BlockDefinition blockDef)
        {
            if (blockDef is null || blockDef.FreeFaceID2Meshes is null)
                return false;

            if (blockDef.FreeFaceID2Meshes.ContainsKey("INFILL_FACE"))
                return true;

            return false;
        }

        /// <summary>
        /// Splits the block's "EXCAVATION_FACE" meshes into those coincident with the non-terrain
        /// region, within a 0.001 tolerance, and the rest, which come back as ground-surface
        /// meshes. Example: three excavation meshes of which one is coincident gives true and a
        /// list holding the other two.
        /// </summary>
        public static bool IsAttachedToNonTerrain(BlockDefinition blockDef, SurfaceCheck nonTerrainRegion, out List<MaterialMesh> groundSurfaceMeshes)
        {
            // Created before any early return, so callers get an empty list, not null, when the
            // block, region or excavation key is missing.
            groundSurfaceMeshes = new List<MaterialMesh>();

            if (blockDef is null || nonTerrainRegion is null)
                return false;

            List<MaterialMesh> excavationMeshes = null;
            if (blockDef.FreeFaceID2Meshes is null || !blockDef.FreeFaceID2Meshes.TryGetValue("EXCAVATION_FACE", out excavationMeshes))
                return false;

            bool isExcavationAttachedToNonTerrain = false;
            // The loop does not stop at the first coincident mesh, so every non-coincident mesh is
            // still collected.
            foreach (var excavationMesh in excavationMeshes)
            {
                if (nonTerrainRegion.IsFaceCoincident(excavationMesh.Mesh, 0.001))
                    isExcavationAttachedToNonTerrain = true;
                else
                    groundSurfaceMeshes.Add(excavationMesh);
                    
            }

            return isExcavationAttachedToNonTerrain;
        }

        /// <summary>
        /// Builds the touch map for a set of meshes; on any failing step it returns false and
        /// leaves colr2Colrs null.
        /// </summary>
        public static bool IsConnected(IEnumerable<Mesh> meshes, EConnectivityType connectivityType, out KeyedHashset<int, int> colr2Colrs)
        {
            colr2Colrs = null;

            // Merges all meshes into one triangle index list, one coordinate list and one
            // per-triangle bag list that records which input mesh each triangle came from.
            Misc.Concat(meshes, out var indexTriangles, out var coords, out var triBags);

            // Cleanup can replace all three arrays through ref, so every later step must use the
            // cleaned versions; a failed cleanup ends the check with false.
            if (!Repair.BasicCleanUp(indexTriangles, ref indexTriangles, coords, ref coords, triBags, ref triBags))
                return false;

            int[] triangleOrder = null;
            // Reorders triangles and their bags together by colour; the returned order array is
            // not used further here.
            Intersect.OrderTrianglesByColour(indexTriangles, ref indexTriangles, triBags, ref triBags, ref triangleOrder);

            // Converts the per-triangle bags into the colour grouping that the Boundary checks
            // take.
            var colrBags = Misc.IdxToColour(triBags);
            // The enum value chooses whether meshes must share a face, an edge or only a vertex to
            // count as touching.
            switch (connectivityType)
            {
                case EConnectivityType.ConnectivityFace:
                    if (!Boundary.ConnectedByFace(indexTriangles, colrBags, ref colr2Colrs))
                        return false;
                    break;
                case EConnectivityType.ConnectivityEdge:
                    if (!Boundary.ConnectedByEdge(indexTriangles, colrBags, ref colr2Colrs))
                        return false;
                    break;
                case EConnectivityType.ConnectivityVertex:
                    if(!Boundary.ConnectedByVert(indexTriangles, colrBags, ref colr2Colrs))
                        return false;
                    break;
                default: break;
            }

            return true;
        }

        /// <summary>
        /// Groups meshes by MaterialID, conformally merges each group, and wraps every merged mesh
        /// again with its material ID. Example: meshes of materials A, A, B give two groups; the A
        /// group may merge into one or more meshes.
        /// </summary>
        public static bool ConformalGlueSameMaterialMesh(IEnumerable<MaterialMesh> matMeshes, out IEnumerable<MaterialMesh> matMeshesGlued)
        {
            matMeshesGlued = null;
            if (matMeshes is null)
                return false;

            KeyedList<string, Mesh> materialId2Meshes = new KeyedList<string, Mesh>();
            foreach (var matMesh in matMeshes)
            {
                materialId2Meshes.Add(matMesh.MaterialID, matMesh.Mesh);
            }

            List<MaterialMesh> gluedMatMeshes = new List<MaterialMesh>(materialId2Meshes.Count);
            foreach (var kv in materialId2Meshes)
            {
                // A null merge result for any material aborts the whole call, leaving
                // matMeshesGlued null even though earlier materials were merged.
                var mergedMeshes = CM2Util.Boolean.Conformal.Merge(kv.Value);
                if (mergedMeshes is null)
                    return false;

                foreach (var mergedMesh in mergedMeshes)
                {
                    var newMatMesh = new MaterialMesh(kv.Key, mergedMesh);
                    gluedMatMeshes.Add(newMatMesh);
                }
            }

            matMeshesGlued = gluedMatMeshes;

            return true;
        }

        /// <summary>
        /// Flattens every joint-face mesh of every block into one list, with a parallel list
        /// holding the index of the owning block for each mesh.
        /// </summary>
        public static bool FindConnectedBlocks(List<BlockDefinition> blockDefs, EConnectivityType connectivityType, out KeyedHashset<BlockDefinition, BlockDefinition> blockDef2Blockdefs)
        {
            blockDef2Blockdefs = null;
            if (blockDefs is null)
                return false;

            List<Mesh> jointFaceMeshes = new List<Mesh>();
            List<int> jointFaceMeshes2BlockDefIdx = new List<int>();
            // i counts blocks, not meshes; it advances after each block, so all meshes of block k
            // map to k, and a block without joint faces still uses up an index.
            int i = 0;
            foreach (var blockDef in blockDefs)
            {
                foreach (var kv in blockDef.JointFaceID2Meshes)
                {
                    foreach (var matMesh in kv.Value)
                    {
                        jointFaceMeshes.Add(matMesh.Mesh);
                        jointFaceMeshes2BlockDefIdx.Add(i);
                    }
                }
                i++;
            }

            if (!IsConnected(jointFaceMeshes, connectivityType, out var jointFaceMesh2JointFaceMeshes))
                return false;

            blockDef2Blockdefs = new KeyedHashset<BlockDefinition, BlockDefinition>(jointFaceMesh2JointFaceMeshes.Count);
            foreach (var kv in jointFaceMesh2JointFaceMeshes)
            {
                // The touch map's key and values are positions in jointFaceMeshes, mapped back to
                // blocks through the parallel index list.
                var blockDef1 = blockDefs[jointFaceMeshes2BlockDefIdx[kv.Key]];
                foreach (var i1 in kv.Value)
                {
                    var blockDef2 = blockDefs[jointFaceMeshes2BlockDefIdx[i1]];
                    // Touches between two meshes of the same block are skipped by reference, so a
                    // block is never listed as its own neighbour. Example: block 0 owns meshes 0
                    // and 1, block 1 owns mesh 2; if mesh 1 touches meshes 0 and 2, only block 0
                    // to block 1 is added.
                    if (!ReferenceEquals(blockDef1, blockDef2))
                        blockDef2Blockdefs.Add(blockDef1, blockDef2);
                }
            }

            return true;
        }

        /// <summary>
        /// Gathers every joint-face mesh with its block ID, joint face ID and mesh ID, finds
        /// face-connected pairs, and records for each block which neighbouring meshes touch its own
        /// meshes.
        /// </summary>
        public static bool FindFaceAdjacentBlockJoints(IEnumerable<BlockDefinition> blockDefs, out KeyedHashset<string, AdjacentBlockJointID> blockID2BlockJointIDs)
        {
            blockID2BlockJointIDs = null;

            if (blockDefs is null)
                return false;

            //Copy all Blocks and store all information
            List<Mesh> jointFaceMeshes = new List<Mesh>(blockDefs.Count());
            // Entry k describes jointFaceMeshes[k], so touch-map positions can be turned into
            // block, joint and mesh IDs.
            List<BlockJointID> jointFaceMeshesInfo = new List<BlockJointID>();
            foreach (var block in blockDefs)
            {
                foreach (var kvFace in block.JointFaceID2Meshes)
                {
                    var faceID = kvFace.Key;
                    foreach (MaterialMesh matMesh in kvFace.Value)
                    {
                        jointFaceMeshes.Add(matMesh.Mesh);
                        jointFaceMeshesInfo.Add(new BlockJointID(block.BlockID, faceID, matMesh.MeshID));
                    }
                }
            }

            // break if no joint faces were found.
            if (jointFaceMeshes.Count == 0)
                return false;

            // Only face connectivity is used here; edge or vertex contact does not make blocks
            // adjacent.
            if (!IsConnected(jointFaceMeshes, EConnectivityType.ConnectivityFace, out var connectedJointFaces2JointFacesIndex))
                    return false;

            blockID2BlockJointIDs = new KeyedHashset<string, AdjacentBlockJointID>();
            foreach (var kv in connectedJointFaces2JointFacesIndex)
            {
                foreach(var v1 in kv.Value)
                {
                    // Key is the block owning mesh k; the value's base fields describe the
                    // touching mesh v1, and AdjacentMaterialMeshID holds k's own mesh ID. Example:
                    // block "A" mesh "m1" touching block "B" mesh "m7" on joint "J3" adds A to {B,
                    // J3, m7, adjacent m1}. Same-block pairs are not filtered here.
                    blockID2BlockJointIDs.Add(jointFaceMeshesInfo[kv.Key].BlockID, new AdjacentBlockJointID(jointFaceMeshesInfo[v1], jointFaceMeshesInfo[kv.Key].MaterialMeshID));
                }
            }

            return true;
        }

        /// <summary>
        /// Fails when the two blocks have no face-touching joint meshes, or when either block has
        /// no adjacency record, since GetMegaBlockDefinition requires one for every block.
        /// </summary>
        public static bool GlueMegaBlocks(BlockDefinition blockDefinition1, BlockDefinition blockDefinition2, out MegaBlockDefinition megaBlockDefinition)
        {
            megaBlockDefinition = null;

            List<BlockDefinition> blockDefs = new List<BlockDefinition> { blockDefinition1, blockDefinition2 };
            if (!FindFaceAdjacentBlockJoints(blockDefs, out var blockID2blockJointIDs))
                return false;
            if (!GetMegaBlockDefinition(blockID2blockJointIDs, blockDefs, out megaBlockDefinition))
                return false;


            return true;
        }

        /// <summary>
        /// Builds a graph with block IDs as vertices and one edge per adjacency record, splits it
        /// into connected groups, and makes one mega block per group.
        /// </summary>
        public static bool GlueMegaBlocks(IEnumerable<BlockDefinition> blockDefs, out IEnumerable<MegaBlockDefinition> megaBlockDefs)
        {
            megaBlockDefs = null;

            if (!FindFaceAdjacentBlockJoints(blockDefs, out var blockID2blockJointIDs))
                return false;

            // Vertices come only from neighbour IDs in the records, so a block enters the vertex
            // list only as someone's neighbour, possibly many times; keys appear as edge
            // endpoints.
            List<string> vertexIds = new List<string>(blockID2blockJointIDs.Count);
            List<(string, string)> edges = new List<(string, string)>();
            foreach (var kv in blockID2blockJointIDs)
            {
                foreach (var blockJoint in kv.Value)
                {
                    edges.Add((kv.Key, blockJoint.BlockID));
                    vertexIds.Add(blockJoint.BlockID);
                }
            }

            // Find the connected blocks in the graph.
            if (!EntityOperators.GraphAlgo.FindDisjoint(vertexIds, edges, out var disjointBlocks))
                return false;

            // ToDictionary throws if two block definitions share a BlockID.
            var blockID2BlockDefs = blockDefs.ToDictionary((b) => b.BlockID, (b) => b);
            List<MegaBlockDefinition> megaBlockDefinitions = new List<MegaBlockDefinition>(disjointBlocks.Count);
            foreach (var disjointBlock in disjointBlocks)
            {
                // The lookup throws if a group holds an ID that is not among blockDefs; the
                // sequence is lazy and is enumerated again by every pass in
                // GetMegaBlockDefinition.
                var blockDefsInMega = disjointBlock.Select((id) => blockID2BlockDefs[id]);
                // Groups whose mega block cannot be built are left out, so the result can be
                // shorter than the group count while the method still returns true.
                if (GetMegaBlockDefinition(blockID2blockJointIDs, blockDefsInMega, out var megaBlockDefinition))
                    megaBlockDefinitions.Add(megaBlockDefinition);
            }
            megaBlockDefs = megaBlockDefinitions;
            return true;
        }

        /// <summary>
        /// Combine all the block contained in the blockID2BLockJointIDs with the input blockDefintions to create the MegaBlock Definition
        /// </summary>
        /// <param name="blockID2BlockJointIDs"></param>
        /// <param name="blockDefinitions"></param>
        /// <returns></returns>
        private static bool GetMegaBlockDefinition(KeyedHashset<string, AdjacentBlockJointID> blockID2BlockJointIDs, IEnumerable<BlockDefinition> blockDefinitions, out MegaBlockDefinition megaBlockDefinition)
        {
            megaBlockDefinition = null;
            List<string> blockIds = new List<string>(blockDefinitions.Count());
            KeyedList<string, string> mergedBlocksInterfaceJointFaceIdListMatId = new KeyedList<string, string>();
            List<Subvolume> subvolumes = new List<Subvolume>();
            KeyedList<string, MaterialMesh> jointFaceID2Meshes = new KeyedList<string, MaterialMesh>();
            KeyedList<string, MaterialMesh> freeFaceID2Meshes = new KeyedList<string, MaterialMesh>();

            // The group's ID set is filled first so the free-face pass can ignore adjacency
            // records whose neighbour lies outside this group.
            HashSet<string> blockIDHashSet = new HashSet<string>();
            foreach (var blockDef in blockDefinitions)
            {
                blockIDHashSet.Add(blockDef.BlockID);
            }

            foreach (var blockDef in blockDefinitions)
            {
                // Every block in the group needs at least one adjacency record; one block without
                // records aborts the whole definition.
                if (!blockID2BlockJointIDs.TryGetValue(blockDef.BlockID, out var blockJointIDs))
                    return false;

                blockIds.Add(blockDef.BlockID);

                // Do not copy the materials that are in the joints.
                foreach (var blockJointID in blockJointIDs)
                {
                    // Stores each interface as joint ID to the neighbour's mesh ID, since
                    // MaterialMeshID in these records holds the touching mesh.
                    mergedBlocksInterfaceJointFaceIdListMatId.Add(blockJointID.JointID, blockJointID.MaterialMeshID);
                }

                subvolumes.AddRange(blockDef.Subvolumes);

                // Add all the joint faces material mesh in our block data.
                HashSet<Tuple<string, string>> jointIdMatId = blockJointIDs.Select((bj) => new Tuple<string, string>(bj.JointID, bj.AdjacentMaterialMeshID)).ToHashSet();
                foreach (var jointFaceId in blockDef.JointFaceID2Meshes)
                {
                    var jointId = jointFaceId.Key;
                    foreach (var jointFaceMat in jointFaceId.Value)
                    {
                        if (jointIdMatId.Contains(new Tuple<string, string>(jointId, jointFaceMat.MeshID)))
                            continue;
                        else
                            jointFaceID2Meshes.Add(jointId, jointFaceMat);
                    }
                }

                // Check the free faces
                foreach (var freeFaceId in blockDef.FreeFaceID2Meshes)
                {
                    var freeFaceId1 = freeFaceId.Key;
                    foreach (var freeFaceMat in freeFaceId.Value)
                    {
                        // A free-face mesh is dropped when its mesh ID is the own-side mesh of a
                        // record whose neighbour is inside this group.
                        bool isFaceStillExposed = true;
                        foreach (var blockJointID in blockJointIDs)
                        {
                            if (!blockIDHashSet.Contains(blockJointID.BlockID))
                                continue;
                            if (blockJointID.AdjacentMaterialMeshID == freeFaceMat.MeshID)
                            {
                                isFaceStillExposed = false;
                                break;
                            }
                        }

                        if (isFaceStillExposed)
                        {
                            bool faceAdded = false;
                            // Skips a mesh whose ID is already listed under the same free-face
                            // key, so a mesh reached through several blocks is stored once.
                            if (freeFaceID2Meshes.TryGetValue(freeFaceId1, out var matMeshes))
                            {
                                faceAdded = matMeshes.Any((m) => m.MeshID == freeFaceMat.MeshID);
                            }
                            
                            if (!faceAdded)
                                freeFaceID2Meshes.Add(freeFaceId1, freeFaceMat);
                        }
                    }
                }

            }

            // Vertex connectivity is rebuilt from the kept joint and free faces only.
            GetVertexConnectivity(jointFaceID2Meshes, freeFaceID2Meshes, out var blockVertex2FaceIDs, out var log);
            // A new GUID is generated on every call, so gluing the same blocks twice gives mega
            // blocks with different IDs.
            megaBlockDefinition = new MegaBlockDefinition(Guid.NewGuid().ToString(), subvolumes, jointFaceID2Meshes, freeFaceID2Meshes, blockVertex2FaceIDs, blockIds, mergedBlocksInterfaceJointFaceIdListMatId, BlockDefinition.eError.ErrorBlockNone);

            return true;
        }

        /// <summary>
        /// Makes one Subvolume per volume and sorts its face meshes by JointUID: the three
        /// excavation or infill IDs go to the free-face map, "MATERIAL_FACE" is dropped, any other
        /// non-empty ID keys the joint-face map. Each stored mesh takes the volume's material ID.
        /// </summary>
        public static bool GetVolumeFaceConnectivity(IEnumerable<BlockEngineGeometry.GeometryObject> volumesInBlock, KeyedHashset<BlockEngineGeometry.GeometryObject, FaceMesh> volumes2Meshes, out List<Subvolume> subvolumes, out KeyedList<string, MaterialMesh> jointFaceID2Meshes, out KeyedList<string, MaterialMesh> freeFaceID2Meshes, out string log)
        {
            log = null;
            subvolumes = new List<Subvolume>(volumesInBlock.Count());
            jointFaceID2Meshes = new KeyedList<string, MaterialMesh>();
            freeFaceID2Meshes = new KeyedList<string, MaterialMesh>();
            foreach (var volume in volumesInBlock)
            {
                // Each element must be a VolumeGeometryObject; any other type makes the as-cast
                // null and the property access throws.
                subvolumes.Add(new Subvolume(volume.MaterialID, (volume as BlockEngineGeometry.VolumeGeometryObject).Volume, (volume as BlockEngineGeometry.VolumeGeometryObject).Centroid));
                // A volume with no entry in volumes2Meshes still gives a subvolume but adds no
                // faces.
                if (volumes2Meshes.TryGetValue(volume, out var faceMeshes))
                {
                    foreach (var faceMesh in faceMeshes)
                    {
                        var matMesh = new MaterialMesh(volume.MaterialID, faceMesh.Mesh);
                        if (faceMesh.JointUID == "EXCAVATION_FACE" || faceMesh.JointUID == "EXCAVATION_UNDERGROUND_FACE" || faceMesh.JointUID == "INFILL_FACE")
                        {
                            freeFaceID2Meshes.Add(faceMesh.JointUID, matMesh);
                        }
                        else if (faceMesh.JointUID == "MATERIAL_FACE")
                        {
                            // meshes not required in the block definition
                        }
                        else
                        {
                            if (!String.IsNullOrEmpty(faceMesh.JointUID))
                            {
                                jointFaceID2Meshes.Add(faceMesh.JointUID, matMesh);
                            }
                            else
                            {
                                // A null or empty JointUID stops at once; the outputs keep
                                // whatever was added before that face.
                                log = "Unknown face";
                                return false;
                            }
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Inverts face ID to meshes into vertex to face IDs, then keeps only vertices where
        /// several faces meet.
        /// </summary>
        public static bool GetVertexConnectivity(KeyedList<string, MaterialMesh> jointFaceID2Meshes, KeyedList<string, MaterialMesh> freeFaceID2Meshes, out KeyedHashset<Point3D, string> blockVertex2FaceIDs, out string log)
        {
            log = null;
            blockVertex2FaceIDs = null;

            if(jointFaceID2Meshes is null || freeFaceID2Meshes is null)
            {
                log = "No block faces";
                return false;
            }

            // Inverse the mapping for faceId --> meshes into vertex to faceIds
            KeyedHashset<Point3D, string> vertex2FaceIDs = new KeyedHashset<Point3D, string>();
            foreach (var jointFaceId in jointFaceID2Meshes)
            {
                foreach (var mesh in jointFaceId.Value)
                {
                    foreach(var p in mesh.Mesh.Vertices)
                    {
                        // A vertex shared by several faces gathers the IDs of all of them, joint
                        // and free alike.
                        vertex2FaceIDs.Add(p, jointFaceId.Key);
                    }
                }
            }

            foreach(var freeFaceId in freeFaceID2Meshes)
            {
                foreach (var mesh in freeFaceId.Value)
                {
                    foreach(var p in mesh.Mesh.Vertices)
                    {
                        vertex2FaceIDs.Add(p, freeFaceId.Key);
                    }
                }
            }

            // remove the vertices which have only 2 joint faces
            blockVertex2FaceIDs = new KeyedHashset<Point3D, string>();
            foreach (var v2fId in vertex2FaceIDs)
            {
                int numJointFaces = 0;
                bool isExcavationVertex = false;
                foreach (var faceId in v2fId.Value)
                {
                    // Every ID other than the two excavation IDs counts as a joint face, including
                    // "INFILL_FACE".
                    if (faceId != "EXCAVATION_FACE" && faceId != "EXCAVATION_UNDERGROUND_FACE")
                        numJointFaces++;
                    else
                        isExcavationVertex = true;
                }
                
                // Example: a vertex on J1 and J2 only is dropped, on J1, J2 and J3 is kept, on
                // "EXCAVATION_FACE" and J1 is kept, and on "EXCAVATION_FACE" alone is dropped.
                if(numJointFaces > 2 || (isExcavationVertex && numJointFaces >= 1))
                    blockVertex2FaceIDs.Add(v2fId.Key, v2fId.Value);
            }

            // An empty result counts as failure, with the output left as an empty map rather than
            // null.
            if (blockVertex2FaceIDs.Count == 0)
            {
                log = "No vertices in block definition";
                return false;
            }

            return true;
        }

        /// <summary>
        /// Chooses which Boundary check IsConnected runs; the attribute gives a display text and a
        /// file label for each value.
        /// </summary>
        public enum EConnectivityType
        {
            [DescriptionWithFileLabel("Connectivity Face", "ConnectivityFace")]
            ConnectivityFace,
            [DescriptionWithFileLabel("Connectivity Edge", "ConnectivityEdge")]
            ConnectivityEdge,
            [DescriptionWithFileLabel("Connectivity Vertex", "ConnectivityVertex")]
            ConnectivityVertex
        }
    }
    /// <summary>
    /// Names one joint-face mesh by its block ID, joint face ID and material mesh ID.
    /// </summary>
    public class BlockJointID
    {
        public string BlockID;
        public string JointID;
        public string MaterialMeshID;
        public BlockJointID(string blockID, string jointID, string matMeshID)
        {
            BlockID = blockID;
            JointID = jointID;
            MaterialMeshID = matMeshID;
        }
    }

    /// <summary>
    /// As FindFaceAdjacentBlockJoints fills it, the base fields describe the neighbour's mesh and
    /// AdjacentMaterialMeshID the mesh on the keyed block that touches it.
    /// </summary>
    public class AdjacentBlockJointID : BlockJointID
    {
        public string AdjacentMaterialMeshID;
        public AdjacentBlockJointID(BlockJointID blockJointID, string otherMatMeshID) : base(blockJointID.BlockID, blockJointID.JointID, blockJointID.MaterialMeshID)
        {
            AdjacentMaterialMeshID = otherMatMeshID;
        }
    }
    public static class Socket
    {
        /// <summary>
        /// Check if the material mesh have block connected on the other side.
        /// </summary>
        /// <param name="adjacentBlocks"></param>
        /// <param name="allBlockIds"></param>
        /// <param name="blockId"></param>
        /// <param name="materialMeshId"></param>
        /// <returns></returns>
        public static bool IsMaterialMeshOnSocket(KeyedHashset<string, AdjacentBlockJointID> adjacentBlocks, HashSet<string> allBlockIds, string blockId, string materialMeshId)
        {
            // With no adjacency map, every mesh is treated as on a socket.
            if (adjacentBlocks is null)
                return true;

            //First find if input block is in the adjacentBlocks BlockIDs List.
            if (adjacentBlocks.TryGetValue(blockId, out var blockJoints))
            {
                // Returns false as soon as the mesh touches a block in allBlockIds; a block with
                // no records, or touches only with blocks outside the set, gives true. Example:
                // mesh m1 of A touching B, with B in the set, gives false.
                foreach (var blockJoint in blockJoints)
                {
                    // Check if the material mesh was checked adjacent to an other material mesh.
                    if (blockJoint.AdjacentMaterialMeshID == materialMeshId)
                    {
                        if (allBlockIds.Contains(blockJoint.BlockID))
                            return false;
                    }
                }
            }

            return true;
        }
    }
    public class BoundingBox
    {
        public BoundingBox()
        {

        }

        /// <summary>
        /// Builds a box mesh of the oriented box's size, moves it into the box's placement, then
        /// scales it about the mean of its vertices.
        /// </summary>
        public static Mesh GetBoxMeshFromOrientedBoundingBox(OrientedBoundingBox orientedBoundingBox, double scaleFactor = 1)
        {
            if (orientedBoundingBox == null)
                return null;

            var obbSize = orientedBoundingBox?.Size as Size3D;
            if (obbSize == (Point3D)null)
                return null;

            var boxMesh = Mesh.CreateBox(obbSize.X, obbSize.Y, obbSize.Z, Mesh.natureType.Smooth);
            boxMesh.TransformBy(orientedBoundingBox.Transformation);
            // Center is the average of all mesh vertices; scaleFactor 1 leaves the box as is, 1.1
            // enlarges it by ten percent about that point.
            var center = new Point3D(boxMesh.Vertices.Select((v) => v.X).Average(), boxMesh.Vertices.Select((v) => v.Y).Average(), boxMesh.Vertices.Select((v) => v.Z).Average());
            boxMesh.Scale(center,scaleFactor);

            return boxMesh;
        }

        /// <summary>
        /// Makes an axis-aligned box from the min corner along X and Y, with sizes taken as
        /// coordinate differences. Example: min (0,0,0), max (2,3,1) gives sizes 2, 3, 1.
        /// </summary>
        public static bool GetBoundingBox(Point3D boxMin, Point3D boxMax, out OrientedBoundingBox obb)
        {
            obb = null;
            if (boxMin == (Point3D)null || boxMax == (Point3D)null)
                return false;

            // Identical corners are rejected, since they give zero distance.
            if (boxMin.DistanceTo(boxMax) <= 0)
                return false;


            //Set BoundingBox
            obb = new OrientedBoundingBox(boxMin, devDept.Geometry.Vector3D.AxisX, devDept.Geometry.Vector3D.AxisY, boxMax.X-boxMin.X, boxMax.Y-boxMin.Y, boxMax.Z-boxMin.Z);

            return true;
        }

        /// <summary>
        /// Takes the vertical range from the optional global bounds or from the points, and fits
        /// the footprint with a minimum-area rectangle of the points' X and Y.
        /// </summary>
        public static bool GetOrientedBoundingBoxZAxisAligned(Point3D[] points, out OrientedBoundingBox obb, double globalZMin = double.MinValue, double globalZMax = double.MaxValue)
        {
            obb = null;
            if (points == null)
                return false;

            // double.MinValue marks "not given"; without a global bound, Min on an empty array
            // throws.
            var zMin = globalZMin != double.MinValue ? globalZMin : points.Min((p) => p.Z);
            // zExtent holds the box height, not a top coordinate: the top (given or from the points)
            // minus zMin. For example, points spanning Z 2 to 7 with no global bounds give zMin 2
            // and a height of 5.
            var zExtent = (globalZMax != double.MaxValue ? globalZMax : points.Max((p) => p.Z)) - zMin;
            if (zExtent <= 0)
                return false;

            MinimumAreaBoxCLI.MAB2 boxSolver = new MinimumAreaBoxCLI.MAB2();

            // The solver takes the points as one interleaved array: X0, Y0, X1, Y1 and so on.
            double[] pointsAsDoubles = new double[points.Count() * 2];
            for (int i = 0; i < points.Count(); i++)
            {
                pointsAsDoubles[2 * i] = points[i].X;
                pointsAsDoubles[2 * i + 1] = points[i].Y;
            }

            double[] c = new double[2];
            double[] uVec = new double[4];
            double[] extent = new double[2];
            double[] angle = new double[1];

            // Outputs come back in the preallocated arrays: centre c, the two box axes in uVec
            // (first axis then second), extent and angle, of which angle is not used.
            boxSolver.ComputeMinimumAreaBoxFromPoints(points.Count(), pointsAsDoubles, c, uVec, extent, angle);

            // The solver is released once its outputs are copied into the arrays.
            boxSolver.Dispose();

            // extent is treated as half lengths, so each side length is twice the value.
            var xSize = 2.0 * extent[0];
            var ySize = 2.0 * extent[1];
            Vector3D boxExtent = new Vector3D(xSize, ySize, zExtent);

            if (boxExtent.Length <= 0)
                return false;

            // Lower corner is the centre minus half of each side along its axis. Example: centre
            // (5,5), axes (1,0) and (0,1), extents 2 and 1 give sizes 4 and 2 and corner (3,4).
            var xyLocalCoordinate = (new Point2D(c[0], c[1]) - 0.5 * xSize * (new Point2D(uVec[0], uVec[1])) - 0.5 * ySize * (new Point2D(uVec[2], uVec[3])));
            // The corner sits at zMin, so the box rises from there by zExtent with its axes kept
            // horizontal.
            var xyLowerCorner = new Point3D(xyLocalCoordinate.X, xyLocalCoordinate.Y, zMin);
            obb = new OrientedBoundingBox(xyLowerCorner,
                new Vector3D(uVec[0], uVec[1], 0), new Vector3D(uVec[2], uVec[3], 0),
                xSize, ySize, zExtent);
            return true;
        }
    }
}
