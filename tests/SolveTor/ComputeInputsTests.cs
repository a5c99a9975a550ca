using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using JointBlock_Model;
using JointBlock_Model.Model;
using KinematicEngine.Data;
using KinematicEngine.ExternalForces.Supports;
using JointGenerator;
using RFC;
using RFC.Bolts;
using RFC.UserDefSupport;
using Tests.Framework;
using Xunit;

namespace SolveTor.Tests
{
    /// <summary>What Compute takes from the graph as engine inputs (the parts of that path that load under Mono).</summary>
    public class ComputeInputsTests
    {
        /// <summary>
        /// A 4 × 4 × 4 rock box with a support pressure applied as the load wizard applies it: a 2 × 2 prism
        /// through the box's top face imprints it, and the operation gets the box, the imprint and the shape as
        /// parents, with the imprint's faces inside the shape as pieces.
        /// </summary>
        static (CAD3DGraph graph, GeometryNode box, SupportPressureOperationNode pressure) PressedBox()
        {
            var graph = new GraphProject().GeomGraph;
            var box = graph.addPrimitive(null, Mesh.CreateBox(4, 4, 4, Mesh.natureType.Plain), "Rock", CAD3DGraph.GEOLOGY_ROLE, null, false, false);
            var prism = Mesh.CreateBox(2, 2, 2, Mesh.natureType.Plain);
            prism.Translate(1, 1, 3);
            var shape = graph.addPrimitive(null, prism, "Shape", CAD3DGraph.CONSTRUCTION_ROLE, null, false, false);
            List<int> inside = null;
            var imprint = AuxiliaryImprinter.DoImprint(graph, shape, box, ref inside).Item1;
            var faces = imprint.Sub.GetFaceEntityPieces();
            var pressure = new SupportPressureOperationNode("sp", "<support pressure>", new List<GeometryNode> { box, imprint, shape },
                inside.Select(f => faces[f]).ToList(), null, null, graph);
            return (graph, box, pressure);
        }

        [Fact]
        public void AVolumeWithASupportPressureStaysAVolumeOfTheModel()
        {
            var (graph, box, _) = PressedBox();
            Assert.Same(box, Assert.Single(graph.getExternalVolumeLeaves()));
        }

        /// <summary>
        /// 10 kPa on the 2 × 2 square picked on the top face: the engine pushes the box's 4 × 4 top face
        /// down with 10 · 4 = 40 kN, the pressure on the square alone.
        /// </summary>
        [Fact]
        public void ASupportPressureActsOnThePickedFaceOnly()
        {
            var (_, _, pressure) = PressedBox();
            var top = new Mesh(new[] { new Point3D(0, 0, 4), new Point3D(4, 0, 4), new Point3D(4, 4, 4), new Point3D(0, 4, 4) },
                new[] { new IndexTriangle(0, 1, 2), new IndexTriangle(0, 2, 3) });
            var force = new Vector3D(0, 0, 0);
            foreach (var piece in pressure.AppliedGeometry)
            {
                var mesh = (Mesh)piece.Item1;
                var input = new SupportPressure(mesh, mesh.Vertices.Select(v => 10.0).ToList(), eForceApplication.Passive);
                force += new SupportPressureSurfaceCompute(input.Mesh.Triangles, input.Mesh.Vertices, input.Tractions, input.ForceApplicationType).ComputeLoadForceVector(top);
            }
            Assert.Equal(0, force.X, 9);
            Assert.Equal(0, force.Y, 9);
            Assert.Equal(-40, force.Z, 9);
        }

        /// <summary>
        /// The bolt of StagedBlockAnalysisTests (square to the 30° joint, crossing it 5.65 m from its head), imported from a
        /// table, with a user-defined bolt property whose support function holds 100 kN at any distance from the collar:
        /// the block's factor of safety is (W cos 30° + 100) tan 35° / (W sin 30°). A bolt whose property the stage lacks is not passed.
        /// </summary>
        [Fact]
        public void ImportedBoltsWithAUserDefinedPropertyReachTheEngine()
        {
            new JointMesher(8, 0).GetMeasuredJointInfoCollection(new[] { (30, 90, 4.5), (90, 90, 4.5), (0, 0, 1) }
                .Select(j => new JointDefinition(j.Item1, j.Item2, 20, new Point3D(j.Item3, 4.5, j.Item1 == 0 ? 1 : 4.5))), out var joints);
            double rad = Math.PI / 180;
            Point3D head = new Point3D(8, 4.5, 9), end = head - 6.5 * new Vector3D(Math.Sin(30 * rad), 0, Math.Cos(30 * rad));
            var imported = new ImportedBoltGeometryNode("csv", "Imported", null, new[] { new ImportedBoltGeometryData(head.X, head.Y, head.Z, end.X, end.Y, end.Z) }, null);
            var function = new UserDefinedSupport { Points = { new UserDefSupportPoints { Displacement = 0, Force = 100 }, new UserDefSupportPoints { Displacement = 10, Force = 100 } } };
            var input = StagedBlockAnalysisTests.Stage("1", joints);
            input.BoltProperties.Add(StagedBlockAnalysis.GetBoltProperty("bolt", false, new BlockJointUserDefinedBolt { UserDefSupportID = function.UUID }, new[] { function }));

            input.AddBolts("other", imported);
            input.AddBolts("bolt", imported);

            Assert.Single(input.Bolts);
            var stage = new StagedBlockAnalysis { DesignFS = 1.5 }.Run(BlockGenerator.Tests.BlockGeneratorTests.CubeInCavity(), joints, new[] { input })["1"];
            var id = stage.Blocks.BlockDefs.Single(b => b.Subvolumes[0].Centroid.X > 4.5 && b.Subvolumes[0].Centroid.Z > 4.5).BlockID;
            double weight = 26 * 9 * (4.5 * 4.5 + Math.Tan(30 * rad) * 4.5 * 4.5 / 2);
            Assert.Equal((weight * Math.Cos(30 * rad) + 100) * Math.Tan(35 * rad) / (weight * Math.Sin(30 * rad)), stage.UnitBlocks.Blocks.Single(b => b.BlockID == id).FactorOfSafety, 6);
        }
    }
}
