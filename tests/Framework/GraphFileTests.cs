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
        /// <summary>
        /// A volume and the piece a divide-all made of it, written to the graph file and the archive's geometry
        /// database and read into another project, come back with their names, roles, links and meshes.
        /// </summary>
        [Fact]
        public void AGraphWrittenToAnArchiveIsReadBackWithItsLinksAndMeshes()
        {
            var source = new GraphProject("Stage 1");
            var volume = source.GeomGraph.addPrimitive(null, Box(0, 0, 0, 2, 1, 1), "Rock", CAD3DGraph.GEOLOGY_ROLE, null, false, false);
            Assert.NotNull(source.GeomGraph.addGeomProcOperationNode(new DivideAllOperationNode("divide", "Divide", null, null, source.GeomGraph, null, null), null, null));

            var target = new GraphProject("Stage 1");
            GraphFixtures.SaveAndRead(new NodeWriter(source), new NodeReader(target));

            var rock = target.GeomGraph.GeometryNodes.Single(n => n.Name == "Rock");
            var piece = target.GeomGraph.GeometryNodes.Single(n => n.Name == "Rock 1");
            Assert.Same(rock, piece.ParentOperation.Parents.Single());
            Assert.Equal(CAD3DGraph.GEOLOGY_ROLE, piece.Role);
            Assert.Equal(12, ((Mesh)rock.CleanEntity).Triangles.Length);
            Assert.Equal(((Mesh)volume.CleanEntity).Vertices.Length, ((Mesh)rock.CleanEntity).Vertices.Length);
            Assert.Equal(3, target.GeomGraph.Nodes.Count());
        }
    }
}
