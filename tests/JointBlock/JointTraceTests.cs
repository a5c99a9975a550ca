using System.Collections.Generic;
using System.Linq;
using BlockEngineGeometry;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using JointBlock;
using JointBlock_Model.Model;
using SolveTor;
using Tests.Framework;
using Xunit;
using static Tests.Framework.MeshFixtures;

namespace Tests.JointBlock
{
    public class JointTraceTests
    {
        /// <summary>
        /// One horizontal joint across a unit box: the Joints menu's traces (JointTraces.OnStages over 005's JointTraceHelper) are the
        /// box's outline at the joint's level at each stage holding the box (each stage's indices its own, in the one list), none at the
        /// stage where it is excavated. A JointTraceOperationNode made from them, as the project's AddJointTrace makes it, gives a
        /// trace node that 003's writer and reader read back with the same traces. (JointTraceData, hence AddJointTracesAction's
        /// stage data, can't load under Mono.)
        /// </summary>
        [Fact]
        public void AJointAcrossABoxLeavesItsOutlineAtTheStageHoldingTheBox()
        {
            var source = new GraphProject("Stage 1", "Stage 2", "Stage 3");
            var box = new VolumeGeometryObject("box", Box(0, 0, 0, 1, 1, 1), GeometryObject.eRole.ROLE_GEOLOGY, "rock", 1, null, null, null);

            var traces = JointTraces.OnStages(source.Stages, s => s != source.Stages[2] ? new List<VolumeGeometryObject> { box } : new List<VolumeGeometryObject>(),
                new List<Mesh> { Disc(new Point3D(0.5, 0.5, 0.5), Vector3D.AxisZ, 2) }, out var stageIndices);

            int n = traces.Count / 2;
            Assert.Equal(Enumerable.Range(0, n), stageIndices[source.Stages[0]]);
            Assert.Equal(Enumerable.Range(n, n), stageIndices[source.Stages[1]]);
            Assert.Empty(stageIndices[source.Stages[2]]);
            Assert.All(traces.SelectMany(t => t.Vertices), p => Assert.True(System.Math.Abs(p.Z - 0.5) < 1e-9
                && (p.X < 1e-9 || p.X > 1 - 1e-9 || p.Y < 1e-9 || p.Y > 1 - 1e-9), p.ToString()));
            Assert.Equal(8, traces.Sum(t => t.Length()), 6);

            // As SolveTorProject's JointProvider.AddJointTrace does (AlroRioGraph.addJointTrace).
            var operation = new JointTraceOperationNode("op", "<Create Joint Trace>", traces, source.GeomGraph);
            Assert.True(operation.perform() && source.GeomGraph.addExistingNode(operation));
            var target = new GraphProject("Stage 1", "Stage 2", "Stage 3");
            GraphFixtures.SaveAndRead(new SolveTorNodeWriter(source), new SolveTorNodeReader(target));

            var read = target.GeomGraph.Nodes.OfType<JointTraceNode>().Single();
            Assert.IsType<JointTraceOperationNode>(read.ParentOperation);
            Assert.Equal(traces.Sum(t => t.Length()), read.JointTraces.Sum(t => t.Length()), 9);
        }
    }
}
