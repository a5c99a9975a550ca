/*
 * Pairs a mesh with a material ID and its own mesh ID.
 */
using BlockEngineGeometry;
using devDept.Eyeshot.Entities;
using System;

namespace BlockGenerator
{
    public class MaterialMesh : IMeshFace
    {

        public MaterialMesh(string materialID, Mesh mesh)
        {
            MeshID = Guid.NewGuid().ToString();
            MaterialID = materialID;
            Mesh = mesh;
        }

        /// <summary>
        /// A null or empty meshID falls back to a new GUID, so MeshID is never empty.
        /// </summary>
        public MaterialMesh(string meshID, string materialID, Mesh mesh)
        {
            MeshID = string.IsNullOrEmpty(meshID) ? Guid.NewGuid().ToString() : meshID;
            MaterialID = materialID;
            Mesh = mesh;
        }

        //identity
        public string MeshID { get; private set; }
        public string MaterialID { get; private set; }
        public Mesh Mesh { get; protected set; }
    }
}
