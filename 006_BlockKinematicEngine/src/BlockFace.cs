/*
 * Wraps an Eyeshot mesh with its mesh and material ids as an IMeshFace, replacing a null or empty
 * mesh id with a new GUID string so every face has one.
 */
using System;
using BlockGenerator;
using KinematicEngine.Data.Block;

namespace BlockKinematicEngine
{
    public class BlockFace : IMeshFace
    {
        public BlockFace(string meshID, string materialID, devDept.Eyeshot.Entities.Mesh mesh)
        {
            this.MeshID = string.IsNullOrEmpty(meshID) ? Guid.NewGuid().ToString() : meshID;
            this.MaterialID = materialID;
            this.Mesh = mesh;
        }

        public string MeshID { get; }

        public string MaterialID { get; }

        public devDept.Eyeshot.Entities.Mesh Mesh { get; }
    }
}
