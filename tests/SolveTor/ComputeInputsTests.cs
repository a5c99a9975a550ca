using System.Collections.Generic;
using System.Linq;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using JointBlock_Model.Model;
using KinematicEngine.Data;
using KinematicEngine.ExternalForces.Supports;
using RFC;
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
    }
}
