/*
 * Saves and restores per-block water pressure contours through a hierarchical serial element.
 * Writing nests one child object per block, per face and per mesh, and WriteMesh fills each mesh
 * child. Reading walks the same nesting, rebuilds each block with its Builder, and uses ReadMesh
 * to undo WriteMesh. Every value is read back in the order it was written, so a change to one side
 * must be mirrored on the other.
 */
using System.Collections.Generic;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using KinematicEngine.ExternalForces;
using RFC;

namespace KinematicEngine.FileIO
{
    /// <summary>
    /// Reads and writes WaterPressureResults: a flag (false for no results), the block count, then per block a
    /// child "block{i}" (block ID, face count), per face a child "face{j}" (face ID, mesh count), per mesh a child
    /// "mesh{k}" (mesh ID, vertex count, X Y Z and pressure per vertex, triangle count, V1 V2 V3 per triangle).
    /// </summary>
    public static class WaterPressureResultsFileIO
    {
        /// <summary>
        /// A child's label is one of these prefixes plus a zero-based index that restarts under
        /// each parent, so the second mesh of any face is "mesh1".
        /// </summary>
        private const string BLOCK_LABEL = "block";
        private const string FACE_LABEL = "face";
        private const string MESH_LABEL = "mesh";

        public static void WriteWaterPressureResults(WaterPressureResults waterPressureResults, SerialHierarchicalObjectElement sho)
        {
            sho.Write(waterPressureResults != null);
            if (waterPressureResults == null)
                return;
            sho.Write(waterPressureResults.Blocks.Count);
            // Blocks are enumerated as dictionary values, so i numbers them for the labels. The
            // block ID is written inside each child, so the reader does not depend on that order.
            int i = 0;
            foreach (var block in waterPressureResults.Blocks.Values)
            {
                var blockObj = sho.beginWriteNewObject(BLOCK_LABEL + i++);
                blockObj.Write(block.BlockID);
                blockObj.Write(block.Faces.Count);
                for (int j = 0; j < block.Faces.Count; j++)
                {
                    var face = block.Faces[j];
                    var faceObj = blockObj.beginWriteNewObject(FACE_LABEL + j);
                    faceObj.Write(face.FaceID);
                    faceObj.Write(face.MeshID2Data.Count);
                    int k = 0;
                    foreach (var kv in face.MeshID2Data)
                    {
                        // WriteMesh writes the mesh ID first, which matches the reader taking the
                        // ID before it hands meshObj to ReadMesh.
                        WriteMesh(kv.Key, kv.Value, faceObj.beginWriteNewObject(MESH_LABEL + k++));
                        // Each child is closed on the element that opened it, and only after the
                        // child's contents are written; faces and blocks follow the same pairing.
                        faceObj.endWriteNewObject();
                    }
                    blockObj.endWriteNewObject();
                }
                sho.endWriteNewObject();
            }
        }

        private static void WriteMesh(string meshID, MeshWaterPressureContourData data, SerialHierarchicalObjectElement sho)
        {
            sho.Write(meshID);
            sho.Write(data.Mesh.Vertices.Length);
            for (int v = 0; v < data.Mesh.Vertices.Length; v++)
            {
                sho.Write(data.Mesh.Vertices[v].X);
                sho.Write(data.Mesh.Vertices[v].Y);
                sho.Write(data.Mesh.Vertices[v].Z);
                // The pressure follows each vertex's coordinates. VertexPressures is indexed by
                // vertex and needs at least as many entries as the mesh has vertices.
                sho.Write(data.VertexPressures[v]);
            }
            sho.Write(data.Mesh.Triangles.Length);
            foreach (var t in data.Mesh.Triangles)
            {
                sho.Write(t.V1);
                sho.Write(t.V2);
                sho.Write(t.V3);
            }
        }

        /// <summary>Reads what WriteWaterPressureResults wrote; null when no results were written.</summary>
        public static WaterPressureResults ReadWaterPressureResults(SerialHierarchicalObjectElement sho)
        {
            if (!sho.ReadBoolean())
                return null;
            var results = new WaterPressureResults();
            int numBlocks = sho.ReadInt32();
            for (int i = 0; i < numBlocks; i++)
            {
                var blockObj = sho.ReadObjectElement(BLOCK_LABEL + i);
                // The block ID comes first in the child. Faces are collected in the builder, and
                // the block is built only after all of them are read.
                var builder = new BlockWaterPressureContour.Builder(blockObj.ReadString());
                int numFaces = blockObj.ReadInt32();
                for (int j = 0; j < numFaces; j++)
                {
                    var faceObj = blockObj.ReadObjectElement(FACE_LABEL + j);
                    var face = new FaceWaterPressureContour(faceObj.ReadString());
                    int numMeshes = faceObj.ReadInt32();
                    for (int k = 0; k < numMeshes; k++)
                    {
                        var meshObj = faceObj.ReadObjectElement(MESH_LABEL + k);
                        // C# evaluates arguments left to right, so the mesh ID string is consumed
                        // before ReadMesh starts at the vertex count.
                        face.AddMeshWaterPressureData(meshObj.ReadString(), ReadMesh(meshObj));
                    }
                    builder.AddJointPressure(face);
                }
                results.AddFaceWaterPressureData(builder.Build());
            }
            return results;
        }

        private static MeshWaterPressureContourData ReadMesh(SerialHierarchicalObjectElement sho)
        {
            int numVertices = sho.ReadInt32();
            var vertices = new Point3D[numVertices];
            var pressures = new double[numVertices];
            for (int v = 0; v < numVertices; v++)
            {
                // Left-to-right evaluation keeps the three reads in the written X, Y, Z order, and
                // the pressure is read after them.
                vertices[v] = new Point3D(sho.ReadDouble(), sho.ReadDouble(), sho.ReadDouble());
                pressures[v] = sho.ReadDouble();
            }
            var triangles = new List<IndexTriangle>();
            int numTriangles = sho.ReadInt32();
            for (int t = 0; t < numTriangles; t++)
                triangles.Add(new IndexTriangle(sho.ReadInt32(), sho.ReadInt32(), sho.ReadInt32()));
            // Triangle indices are used as written, so they point into this mesh's vertex array.
            return new MeshWaterPressureContourData(new Mesh(vertices, triangles), pressures);
        }
    }
}
