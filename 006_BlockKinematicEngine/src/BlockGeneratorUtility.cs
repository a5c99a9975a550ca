/*
 * Converts MaterialMesh records into BlockFace objects, singly, as lists, or keyed by joint ID. It
 * also assembles a block's joint and free face meshes into one BlockSurface3D. Conversion keeps
 * the mesh ID, material ID and mesh of each record.
 */
using BlockGenerator;
using EntityOperators.Map;
using KinematicEngine;
using System.Collections.Generic;
using System.Linq;

namespace BlockKinematicEngine
{
    static class BlockGeneratorUtility
    {
        public static BlockFace ConvertMaterialMesh(MaterialMesh materialMesh)
        {
            return new BlockFace(materialMesh.MeshID, materialMesh.MaterialID, materialMesh.Mesh);
        }

        public static List<BlockFace> ConvertMaterialMeshList(this List<MaterialMesh> materialMeshList)
        {
            return materialMeshList.Select(m => ConvertMaterialMesh(m)).ToList();
        }

        public static KeyedList<string, BlockFace> ConvertMaterialMeshKeyedList(KeyedList<string, MaterialMesh> jointID2MaterialMeshes)
        {
            // The new keyed list is created with the source's Count, and each entry keeps its key
            // and gets a converted copy of its list.
            KeyedList<string, BlockFace> jointID2BlockFaces = new KeyedList<string, BlockFace>(jointID2MaterialMeshes.Count);
            foreach (KeyValuePair<string, List<MaterialMesh>> kvp in jointID2MaterialMeshes)
            {
                jointID2BlockFaces.Add(kvp.Key, ConvertMaterialMeshList(kvp.Value));
            }
            return jointID2BlockFaces;
        }

        /// <summary>
        /// Builds two parallel lists in which entry i of the IDs names mesh i; a face with three
        /// meshes adds its ID three times. Joint faces come before free faces.
        /// </summary>
        public static BlockSurface3D GetBlockSurface(this BlockDefinition blockDefinition)
        {
            List<string> bsFaceIds = new List<string>();
            List<devDept.Eyeshot.Entities.Mesh> bsMeshes = new List<devDept.Eyeshot.Entities.Mesh>();

            foreach (var kvp in blockDefinition.JointFaceID2Meshes)
            {
                bsFaceIds.AddRange(Enumerable.Repeat(kvp.Key, kvp.Value.Count));
                bsMeshes.AddRange(kvp.Value.Select(mat_mesh => mat_mesh.Mesh));
            }

            foreach (var kvp in blockDefinition.FreeFaceID2Meshes)
            {
                bsFaceIds.AddRange(Enumerable.Repeat(kvp.Key, kvp.Value.Count));
                bsMeshes.AddRange(kvp.Value.Select(mat_mesh => mat_mesh.Mesh));
            }

            return new BlockSurface3D(bsMeshes, bsFaceIds);
        }

    }
}
