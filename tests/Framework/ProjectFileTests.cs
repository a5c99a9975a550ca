using System.Collections.Generic;
using System.IO;
using System.Linq;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using JointBlock_Model;
using JointBlock_Model.Model;
using RFC;
using RFC.IO;
using SolveTor;
using Xunit;
using static Tests.Framework.MeshFixtures;

namespace Tests.Framework
{
    public class ProjectFileTests
    {
        /// <summary>Writes the element into a project document and gives the root element read back from it.</summary>
        static XObjectElement WrittenAndRead(XObjectElement element)
        {
            var stream = new MemoryStream();
            new XDocumentWithMetadata().Save(stream, element);
            stream.Position = 0;
            return new XDocumentWithMetadata().Load(stream, out _);
        }

        /// <summary>The joint water-pressure method, written by its file label, comes back as the same member.</summary>
        [Fact]
        public void AnEnumWrittenByItsFileLabelIsReadBack()
        {
            var settings = new GroundwaterSettings(new Units()) { jointWaterPressureMethod = GroundwaterSettings.JointWaterPressureMethod.WATER_SURFACES };
            var xDoc = new XDocumentWithMetadata();
            var element = WrittenAndRead(settings.toXML(new XObjectElement("GroundwaterSettings", typeof(GroundwaterSettings)), xDoc));

            var read = new GroundwaterSettings(new Units());
            read.fromXML(element, xDoc);
            Assert.Equal(GroundwaterSettings.JointWaterPressureMethod.WATER_SURFACES, read.jointWaterPressureMethod);
        }

        /// <summary>
        /// A volume and a joint surface, saved as the program saves a project's graph (003's node writer into the
        /// archive) and read by 003's node reader into another project, come back as the same kinds with their meshes.
        /// </summary>
        [Fact]
        public void AGraphWithAVolumeAndAJointSurfaceIsSavedAndReadBack()
        {
            var source = new GraphProject("Stage 1");
            source.GeomGraph.addPrimitive(null, Box(0, 0, 0, 2, 1, 1), "Rock", CAD3DGraph.GEOLOGY_ROLE, null, false, false);
            source.GeomGraph.addExistingNode(new JointSurfaceGeometryNode("joint", "Joint", Box(0, 0, 0.4, 2, 1, 0.6), source.GeomGraph, false));

            var target = new GraphProject("Stage 1");
            GraphFixtures.SaveAndRead(new SolveTorNodeWriter(source), new SolveTorNodeReader(target));

            var rock = Assert.IsType<PrimitiveGeomNode>(target.GeomGraph.Nodes.Single(n => n.Name == "Rock"));
            var joint = Assert.IsType<JointSurfaceGeometryNode>(target.GeomGraph.Nodes.Single(n => n.Name == "Joint"));
            Assert.Equal(CAD3DGraph.GEOLOGY_ROLE, rock.Role);
            Assert.Equal(12, ((Mesh)rock.CleanEntity).Triangles.Length);
            Assert.Equal(12, ((Mesh)joint.CleanEntity).Triangles.Length);
        }

        /// <summary>
        /// A load placed by the wizard, a bolt pattern and a single bolt on a volume's face, saved through 003's
        /// node writer and read by its reader: the load and the pattern keep their wizard parameters, the pattern
        /// its settings, the single bolt has none (so it stays a single bolt) and its bolt can be laid again.
        /// </summary>
        [Fact]
        public void LoadsAndBoltsAreReadBackWithTheirSettings()
        {
            var source = new GraphProject("Stage 1");
            var graph = source.GeomGraph;
            var rock = graph.addPrimitive(null, Box(0, 0, 0, 2, 1, 1), "Rock", CAD3DGraph.GEOLOGY_ROLE, null, false, false);
            var rocks = new List<GeometryNode> { rock };
            var face = new List<EntityPiece> { new EntityPiece(rock, rock.CleanEntity, EntityLevel.Face, new List<int> { 0 }) };
            var heads = new List<Point3D> { new Point3D(0.5, 0.5, 0), new Point3D(1.5, 0.5, 0) };
            var settings = new BoltApplicationProperties { IsPattern = true, HorizontalSpacing = 0.75, PrimaryPath = new LinearPath(heads) };
            var operations = new OperationNode[]
            {
                new LoadOperationNode("load", "Load", rocks, face, null, null, graph, params_: new BCApplicationWizardParameters
                    { mode = BCGeometryApplicationMode.COORDINATES, view = BCGeometryApplicationDirection.XZ, polyline = { points = { new BCPoint(0, 0, 0, 5), new BCPoint(2, 0, 0, 7) } } }),
                new JointBlockBoltOperationNode("pattern", "<bolt pattern>", rocks, face, heads, new Dictionary<int, int> { { 0, 0 }, { 1, 0 } }, null, settings, null, graph,
                    params_: new BCApplicationWizardParameters { mode = BCGeometryApplicationMode.ONLY_SELECTION }),
                new JointBlockBoltOperationNode("bolt", "<bolt>", rocks, face, heads.Take(1).ToList(), new Dictionary<int, int> { { 0, 0 } }, null, new BoltApplicationProperties(), null, graph),
            };
            foreach (var operation in operations)
            {
                Assert.True(operation.perform());
                graph.addExistingNode(operation);
            }

            var target = new GraphProject("Stage 1");
            GraphFixtures.SaveAndRead(new SolveTorNodeWriter(source), new SolveTorNodeReader(target));

            var read = target.GeomGraph.Nodes.ToDictionary(n => n.UID);
            var load = ((LoadOperationNode)read["load"]).bc_application_parameters;
            Assert.Equal((BCGeometryApplicationMode.COORDINATES, BCGeometryApplicationDirection.XZ), (load.mode, load.view));
            Assert.Equal(new[] { (2.0, 7.0) }, load.points.Skip(1).Select(p => (p.X, p.CommonValue)));
            var pattern = (BoltOperationNode)read["pattern"];
            Assert.Equal(BCGeometryApplicationMode.ONLY_SELECTION, pattern.bc_application_parameters.mode);
            Assert.True(pattern.BoltAppProps.IsPattern);
            Assert.Equal(0.75, pattern.BoltAppProps.HorizontalSpacing);
            Assert.Equal(heads, pattern.BoltAppProps.PrimaryPath.Vertices);
            EntityPiece piece = Assert.Single(pattern.SubEntityPieces);
            Assert.Equal((read[rock.UID], EntityLevel.Face), (piece.Node, piece.EntityLevel));
            var bolt = (BoltOperationNode)read["bolt"];
            Assert.Null(bolt.bc_application_parameters);
            bolt.UpdateLocationInfo(heads.Skip(1).ToList(), new Dictionary<int, int> { { 0, 0 } });
            Assert.Equal(heads.Skip(1), ((BoltGeometryNode)bolt.Children.Single()).StartLocations);
        }

        /// <summary>
        /// A bolt pattern over two faces, laid 1 + 0 and added as 003's AlroRioGraph adds it (attached to the volume, performed, then it and
        /// its bolt nodes added to the node list), is held once; 003's node writer writes it so that its reader opens it with each node
        /// once, and re-laid after the open, each face gets its bolt; taking the pattern out of the graph takes its bolt nodes with it.
        /// </summary>
        [Fact]
        public void ABoltPatternAddedAsTheProgramAddsItIsHeldOnceAndOpens()
        {
            var source = new GraphProject("Stage 1");
            var graph = (PlainGraph)source.GeomGraph;
            var rock = graph.addPrimitive(null, Box(0, 0, 0, 2, 1, 1), "Rock", CAD3DGraph.GEOLOGY_ROLE, null, false, false);
            var faces = new[] { 0, 2 }.Select(i => new EntityPiece(rock, rock.CleanEntity, EntityLevel.Face, new List<int> { i })).ToList();
            var pattern = new JointBlockBoltOperationNode("pattern", "<bolt pattern>", new List<GeometryNode> { rock }, faces, new List<Point3D> { new Point3D(0.5, 0.5, 0) },
                new Dictionary<int, int> { { 0, 0 } }, null, new BoltApplicationProperties(), null, graph);
            Assert.True(pattern.perform());
            graph.AddToNodes(pattern);
            foreach (var child in pattern.Children)
                graph.AddToNodes(child);
            Assert.Equal(4, graph.Nodes.Count);

            var target = new GraphProject("Stage 1");
            GraphFixtures.SaveAndRead(new SolveTorNodeWriter(source), new SolveTorNodeReader(target));
            Assert.Equal(4, target.GeomGraph.Nodes.Count);
            var read = (BoltOperationNode)target.GeomGraph.Nodes.Single(n => n.UID == "pattern");
            read.UpdateLocationInfo(new List<Point3D> { new Point3D(0.5, 0.5, 0), new Point3D(0.5, 0.5, 1) }, new Dictionary<int, int> { { 0, 0 }, { 1, 1 } });
            Assert.Equal(new[] { 1, 1 }, read.Children.Cast<BoltGeometryNode>().Select(b => b.StartLocations.Count));

            Assert.True(graph.removeSubTreeFromGraph(pattern));
            Assert.Same(rock, Assert.Single(graph.Nodes));
        }
    }
}
