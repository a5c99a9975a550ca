/*
 * Round-trips bolt results and water-pressure results through an in-memory serial hierarchical
 * document and checks each value on the way back. SaveAndLoad is shared by both tests. The caller
 * writes under a ROOT element, the save is ended, the stream is rewound, and a fresh document
 * loads the same root.
 */
using System.IO;
using System.Linq;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using KinematicEngine;
using KinematicEngine.ExternalForces;
using KinematicEngine.FileIO;
using RFC;
using Xunit;

namespace Tests.Framework
{
    /// <summary>The per-stage bolt and water results files, as ResultsForAStage writes and reads them.</summary>
    public class ResultsFileIOTests
    {
        /// <summary>
        /// write receives the root element of a save in progress. endSave runs before the stream is
        /// rewound and read by a new document.
        /// </summary>
        static SerialHierarchicalObjectElement SaveAndLoad(System.Action<SerialHierarchicalObjectElement> write)
        {
            var stream = new MemoryStream();
            var document = new SerialHierarchicalDocumentWithMetadata();
            write(document.beginSave(stream, "ROOT", out _));
            document.endSave();
            stream.Position = 0;
            return new SerialHierarchicalDocumentWithMetadata().beginLoad(stream, "ROOT", out _);
        }

        [Fact]
        public void BoltResultsReadBackAsWritten()
        {
            // Two blocks with a negative, a zero and a fractional component, so that each axis and
            // the block order are checked.
            var written = new BoltResultsV2(new[] { new BlockBoltResults("b1", new Vector3D(1, -2, 3.5)), new BlockBoltResults("b2", new Vector3D(0, 0, 0.25)) });

            var read = BoltResultsFileIO.ReadBoltResultsTwo(SaveAndLoad(root => BoltResultsFileIO.WriteBoltResultsTwo(written, root)));

            Assert.Equal(new[] { "b1", "b2" }, read.Blocks.Select(b => b.blockID));
            // The forces are flattened to x, y, z per block, so the six numbers also check that
            // blocks keep their written order.
            Assert.Equal(new[] { 1, -2, 3.5, 0, 0, 0.25 }, read.Blocks.SelectMany(b => new[] { b.totalBoltForce.X, b.totalBoltForce.Y, b.totalBoltForce.Z }));
            // A null result written and read back comes back as null, not as an empty result.
            Assert.Null(BoltResultsFileIO.ReadBoltResultsTwo(SaveAndLoad(root => BoltResultsFileIO.WriteBoltResultsTwo(null, root))));
        }

        [Fact]
        public void WaterPressureResultsReadBackAsWritten()
        {
            var face = new FaceWaterPressureContour("joint7");
            var mesh = new Mesh(new[] { new Point3D(0, 0, 0), new Point3D(1, 0, 0), new Point3D(0, 1, 2) }, new[] { new IndexTriangle(0, 1, 2) });
            // The block b1 holds one joint face with a single-triangle mesh, whose three vertices
            // carry pressures 10, 20 and 30.5.
            face.AddMeshWaterPressureData("m0", new MeshWaterPressureContourData(mesh, new[] { 10, 20, 30.5 }));
            var builder = new BlockWaterPressureContour.Builder("b1");
            builder.AddJointPressure(face);
            var written = new WaterPressureResults();
            written.AddFaceWaterPressureData(builder.Build());

            var read = WaterPressureResultsFileIO.ReadWaterPressureResults(SaveAndLoad(root => WaterPressureResultsFileIO.WriteWaterPressureResults(written, root)));

            // An unknown block ID makes the lookup return false rather than throw.
            Assert.False(read.TryGetBlockWaterPressureData("b2", out _));
            Assert.True(read.TryGetBlockWaterPressureData("b1", out var block));
            var readFace = Assert.Single(block.Faces);
            Assert.Equal("joint7", readFace.FaceID);
            var data = readFace.MeshID2Data["m0"];
            Assert.Equal(new[] { 10, 20, 30.5 }, data.VertexPressures);
            // Vertices and triangle indices must come back in their written order, not just as the
            // same set.
            Assert.Equal(new double[] { 0, 0, 0, 1, 0, 0, 0, 1, 2 }, data.Mesh.Vertices.SelectMany(v => new[] { v.X, v.Y, v.Z }));
            Assert.Equal(new[] { 0, 1, 2 }, data.Mesh.Triangles.SelectMany(t => new[] { t.V1, t.V2, t.V3 }));
        }
    }
}
