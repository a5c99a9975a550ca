/*
 * Extends a block definition with the IDs of the blocks merged into it and a map from joint face
 * IDs to removed mesh IDs; both constructors pass the ordinary block data to BlockDefinition and
 * store these two extras.
 */
using EntityOperators.Map;
using System.Collections.Generic;

namespace BlockGenerator
{
    public class MegaBlockDefinition: BlockDefinition
    {
        public List<string> BlockIDsMerged;
        public KeyedList<string, string> JointFaceID2MeshIDsRemoved;
        public MegaBlockDefinition(string blockID, List<Subvolume> subvolumes, KeyedList<string, MaterialMesh> jointFaceID2Meshes,
            KeyedList<string, MaterialMesh> freeFaceID2Meshes, KeyedHashset<devDept.Geometry.Point3D, string> vertices2FaceIDs,
            List<string> blockIDsMerged, KeyedList<string, string> jointFaceID2MeshIDsRemoved,
            eError error = eError.ErrorBlockNone) 
            :base(blockID, subvolumes, jointFaceID2Meshes, freeFaceID2Meshes, vertices2FaceIDs, error)
        {
            BlockIDsMerged = blockIDsMerged;
            JointFaceID2MeshIDsRemoved = jointFaceID2MeshIDsRemoved;
        }
        /// <summary>
        /// Builds a merged definition from an existing one by passing its block ID, subvolumes,
        /// face meshes, vertices and error through to the base constructor.
        /// </summary>
        public MegaBlockDefinition(BlockDefinition blockDef, List<string> blockIDsMerged, KeyedList<string, string> jointFaceID2MeshIDsRemoved)
            :base(blockDef.BlockID, blockDef.Subvolumes, blockDef.JointFaceID2Meshes, blockDef.FreeFaceID2Meshes, blockDef.Vertices, blockDef.Error)
        {
            BlockIDsMerged = blockIDsMerged;
            JointFaceID2MeshIDsRemoved = jointFaceID2MeshIDsRemoved;
        }
    }
}
