using System.IO;
using System.Linq;
using devDept.Eyeshot.Entities;
using RFC;
using RFC.IO;
using Xunit;
using static Tests.Framework.MeshFixtures;

namespace Tests.Framework
{
    public class GraphFileTests
    {
        class Project : CAD3DProject
        {
            public Project() : base("model.proj", true, new ImmediateLongActionHandler(), "Model")
            {
                _geomGraph = new CAD3DGraph(this);
                addStage(new Stage("Stage 1"));
            }

            public override FunctionLibrary GetFunctionLibrary() => null;
        }

        /// <summary>
        /// A volume and the piece a divide-all made of it, written to the graph file and the archive's geometry
        /// database and read into another project, come back with their names, roles, links and meshes.
        /// </summary>
        [Fact]
        public void AGraphWrittenToAnArchiveIsReadBackWithItsLinksAndMeshes()
        {
            var source = new Project();
            var volume = source.GeomGraph.addPrimitive(null, Box(0, 0, 0, 2, 1, 1), "Rock", CAD3DGraph.GEOLOGY_ROLE, null, false, false);
            Assert.NotNull(source.GeomGraph.addGeomProcOperationNode(new DivideAllOperationNode("divide", "Divide", null, null, source.GeomGraph, null, null), null, null));

            string path = Path.Combine(Path.GetTempPath(), System.Guid.NewGuid() + ".zip");
            try
            {
                Archiver.save_transaction_with_backup(path, archive =>
                {
                    var writer = new NodeWriter(source);
                    string graphFile = Path.GetTempFileName();
                    writer.SaveGeometryNodes(graphFile);
                    writer.save_geometries_in_database(archive.database);
                    archive.create_file_from_file("geometry", graphFile);
                    File.Delete(graphFile);
                });

                var target = new Project();
                using (var archive = Archiver.open_at(path, false))
                using (var stream = archive.deserialize("geometry"))
                {
                    var reader = new NodeReader(target) { geometry_database = archive.database };
                    Assert.True(reader.ReadGeometryNodes(stream, out string error, false), error);
                }

                var rock = target.GeomGraph.GeometryNodes.Single(n => n.Name == "Rock");
                var piece = target.GeomGraph.GeometryNodes.Single(n => n.Name == "Rock 1");
                Assert.Same(rock, piece.ParentOperation.Parents.Single());
                Assert.Equal(CAD3DGraph.GEOLOGY_ROLE, piece.Role);
                Assert.Equal(12, ((Mesh)rock.CleanEntity).Triangles.Length);
                Assert.Equal(((Mesh)volume.CleanEntity).Vertices.Length, ((Mesh)rock.CleanEntity).Vertices.Length);
                Assert.Equal(3, target.GeomGraph.Nodes.Count());
            }
            finally
            {
                File.Delete(path);
            }
        }
    }
}
