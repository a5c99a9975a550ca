using System.Collections.Generic;
using System.Linq;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using JointBlock_Model;
using JointBlock_Model.Model;
using JointGenerator;
using RFC;
using RFC.IO;
using Tests.Framework;
using Xunit;

namespace JointBlockModel.Tests
{
    public class JointAndBoltNodeTests
    {
        /// <summary>A property of no kind of its own (004's property classes don't load under Mono).</summary>
        class Property : PropertyData
        {
            public Property() : base("Test", null) { }
        }

        /// <summary>Writes the joint sets as 003's SolveTorNodeWriter does: their common geometry data under their file label.</summary>
        class Writer : NodeWriter
        {
            public Writer(RFC.Project project) : base(project) { }

            protected override bool WriteNode(string nodeType, CAD3DNode node)
            {
                CreateCommonGeometryNodeData((GeometryNode)node);
                return true;
            }
        }

        /// <summary>Reads the joint sets as 003's SolveTorNodeReader does: made to be initialized later, the entities read left aside.</summary>
        class Reader : NodeReader
        {
            public Reader(RFC.Project project) : base(project) { }

            protected override bool ReadNode(string nodeType, out CAD3DNode newn, out bool skipNode, out List<string> parents, out List<string> children, GeometryNodesReadArgs readArgs)
            {
                skipNode = false;
                LoadCommonGeometryNodeData(out string uid, out string name, out _, out parents, out children, out Entity _, out Entity _,
                    out LabelModel _, out _, out _, out _, out _);
                newn = nodeType == MeasuredJointsNode.NodeFileLabel
                    ? new MeasuredJointsNode(uid, name, cad_project.GeomGraph, true, null, new Vector3D())
                    : (CAD3DNode)new SyntheticJointsNode(uid, name, null, cad_project.GeomGraph, true, null);
                return true;
            }
        }

        static List<Entity> Discs(params double[] xs) =>
            xs.Select(x => (Entity)new JointMesher(8, 0).CreateJointMesh(new JointDefinition(60, 90, 2, new Point3D(x, 0, 0)))).ToList();

        /// <summary>
        /// A measured and a synthetic joint set saved with their discs are read back holding the same
        /// discs, so Compute's joint map finds their joints after a project is opened.
        /// </summary>
        [Fact]
        public void JointSetsHoldTheirDiscsAfterRead()
        {
            var source = new GraphProject("Stage 1");
            var measured = new MeasuredJointsNode("m", "Measured Joints", source.GeomGraph, false, null, new Vector3D());
            var synthetic = new SyntheticJointsNode("s", "Synthetic Joint Set", null, source.GeomGraph, false, null);
            measured.setCleanEntityList(Discs(0, 3));
            synthetic.setCleanEntityList(Discs(0, 2, 4));
            source.GeomGraph.addExistingNode(measured);
            source.GeomGraph.addExistingNode(synthetic);

            var target = new GraphProject("Stage 1");
            GraphFixtures.SaveAndRead(new Writer(source), new Reader(target));

            foreach (GeometryNode original in new GeometryNode[] { measured, synthetic })
            {
                var read = target.GeomGraph.GeometryNodes.Single(n => n.UID == original.UID);
                Assert.IsType(original.GetType(), read);
                Assert.Equal(original.CleanEntities.Count, read.CleanEntities.Count);
                Assert.Equal(original.CleanEntities.Cast<Mesh>().SelectMany(m => m.Vertices), read.CleanEntities.Cast<Mesh>().SelectMany(m => m.Vertices));
                Assert.Equal(read.CleanEntities.Count, read.OriginalEntities.Count);
            }
        }

        /// <summary>
        /// A bolt pattern's operation makes one bolt node per face piece, taken by AlroRioGraph as
        /// derived geometry nodes; the bolts keep the bolt property when derived nodes take again the
        /// properties of the volume below (every post-action that affects results).
        /// </summary>
        [Fact]
        public void BoltNodesAreDerivedNodesThatKeepTheBoltProperty()
        {
            var project = new GraphProject("Stage 1");
            var graph = project.GeomGraph;
            var rock = new GeometryNode("v", "Rock", Mesh.CreateBox(1, 1, 1, Mesh.natureType.Plain), graph, false, false) { Role = CAD3DGraph.GEOLOGY_ROLE };
            rock.ApplyPropertyForAllStages(new Property());
            graph.addExistingNode(rock);
            var bolt = new Property();
            var pieces = new List<EntityPiece> { new EntityPiece(rock, rock.CleanEntity, EntityLevel.Face, new List<int> { 0 }), new EntityPiece(rock, rock.CleanEntity, EntityLevel.Face, new List<int> { 2 }) };
            var operation = new JointBlockBoltOperationNode("b", "<bolt pattern>", new List<GeometryNode> { rock }, pieces,
                new List<Point3D> { new Point3D(0.5, 0.5, 0), new Point3D(0.5, 0, 0.5) }, new Dictionary<int, int> { { 0, 0 }, { 1, 1 } }, bolt, new BoltApplicationProperties(), null, graph);

            Assert.True(operation.perform());
            var bolts = new List<DerivedGeometryNode>();
            foreach (DerivedGeometryNode child in operation.Children)
                bolts.Add(child);
            Assert.Equal(2, bolts.Count);
            graph.addExistingNode(operation);

            project.TryInheritForAllDerivedNodes();
            Assert.All(bolts, b => Assert.Same(bolt, b.AppliedProperties[project.Stages[0]]));
        }
    }
}
