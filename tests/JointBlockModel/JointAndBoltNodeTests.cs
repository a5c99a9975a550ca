using System.Collections.Generic;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using JointBlock_Model;
using RFC;
using Tests.Framework;
using Xunit;

namespace JointBlockModel.Tests
{
    public class JointAndBoltNodeTests
    {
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
            rock.ApplyPropertyForAllStages(new TestProperty());
            graph.addExistingNode(rock);
            var bolt = new TestProperty();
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
