using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using JointBlock_Model.Model;
using RFC;
using Xunit;

namespace JointBlockModel.Tests
{
    public class LoadInterpolationTests
    {
        /// <summary>Values of the plane f = 10 x + 20 y (+ 20 z) at the points, so any triangulation interpolates f exactly.</summary>
        static Dictionary<Point3D, double> Linear(params Point3D[] pts)
        {
            var d = new Dictionary<Point3D, double>();
            foreach (var p in pts) d[p] = 10 * p.X + 20 * p.Y + 20 * p.Z;
            return d;
        }

        [Fact]
        public void TinInterpolatesInsideAndRefusesOutside()
        {
            var tin = new BCInterpolator(Linear(new Point3D(0, 0, 0), new Point3D(2, 0, 0), new Point3D(0, 2, 0), new Point3D(2, 2, 0), new Point3D(1, 1, 0)));
            Assert.True(tin.Interpolate_TINTriangulation(new Point3D(0.5, 1.5, 0), out double v));
            Assert.Equal(35, v, 9);
            Assert.True(tin.Interpolate_TINTriangulation(new Point3D(1.5, 0, 0), out v));
            Assert.Equal(15, v, 9);
            Assert.False(tin.Interpolate_TINTriangulation(new Point3D(3, 1, 0), out v));
            // Inside the points' box but off their one triangle: no value.
            tin = new BCInterpolator(Linear(new Point3D(0, 0, 0), new Point3D(2, 0, 0), new Point3D(0, 2, 0)));
            Assert.False(tin.Interpolate_TINTriangulation(new Point3D(1.8, 1.8, 0), out v));
        }

        [Fact]
        public void VerticalNetworkIsTurnedFlatBeforeTriangulating()
        {
            var tin = new BCInterpolator(Linear(new Point3D(0, 0, 0), new Point3D(1, 0, 0), new Point3D(0, 0, 1), new Point3D(1, 0, 1)));
            Assert.True(tin.Interpolate_TINTriangulation(new Point3D(0.25, 0, 0.5), out double v));
            Assert.Equal(12.5, v, 6);
            // A vertical plane at 30° to the axes, whose fitted normal's Z is only nearly zero, is turned flat too.
            Point3D At(double t, double z) => new Point3D(10 + System.Math.Cos(System.Math.PI / 6) * t, 20 + System.Math.Sin(System.Math.PI / 6) * t, z);
            tin = new BCInterpolator(Linear(At(0.1, 0.3), At(0.7, 1.7), At(1.3, 0.9), At(2.9, 2.2), At(1.9, 0.1)));
            Assert.True(tin.Interpolate_TINTriangulation(At(1, 1), out v));
            Assert.Equal(10 * At(1, 1).X + 20 * At(1, 1).Y + 20, v, 6);
        }

        /// <summary>
        /// A horizontal face at z = 0 under a square load plane at z = 5 whose corner magnitudes
        /// rise as 10 x + 20 y: each face vertex is carried up to the load plane and takes the
        /// interpolated magnitude there; a vertex whose line misses the load region gets -1.
        /// </summary>
        [Fact]
        public void NonUniformLoadIsCarriedOntoFaceVertices()
        {
            var plane = new[] { new Point3D(0, 0, 5), new Point3D(1, 0, 5), new Point3D(1, 1, 5), new Point3D(0, 1, 5), new Point3D(0, 0, 5) };
            var wizard = new BCApplicationWizardParameters { BlankEntity = new Region(new[] { new LinearPath(plane) }, new Plane(new Point3D(0, 0, 5), Vector3D.AxisZ)), search_direction = Vector3D.AxisZ };
            var loads = new ObservableCollection<LoadPoint>();
            foreach (var p in plane) loads.Add(new LoadPoint(p, 10 * p.X + 20 * p.Y));
            var face = new Mesh(new[] { new Point3D(0, 0, 0), new Point3D(1, 0, 0), new Point3D(0.5, 0.5, 0), new Point3D(0, 1, 0), new Point3D(3, 3, 0) },
                new[] { new IndexTriangle(0, 1, 2), new IndexTriangle(0, 2, 3), new IndexTriangle(2, 1, 4) });
            var result = new Dictionary<Point3D, double>();

            LoadUtility.Interpolate(new List<EntityPiece> { new EntityPiece(null, face, EntityLevel.Face, new List<int> { 0, 1, 2 }) }, loads, wizard, ref result);

            Assert.Equal(5, result.Count);
            Assert.Equal(0, result[new Point3D(0, 0, 0)], 9);
            Assert.Equal(10, result[new Point3D(1, 0, 0)], 9);
            Assert.Equal(15, result[new Point3D(0.5, 0.5, 0)], 9);
            Assert.Equal(20, result[new Point3D(0, 1, 0)], 9);
            Assert.Equal(-1, result[new Point3D(3, 3, 0)]);
        }
    }

    public class GraphUndoTests
    {
        class StagedProject : IStagedProject
        {
            public IReadOnlyObservableCollection<Stage> Stages { get; } = new ReadOnlyObservableList<Stage>(new ObservableCollection<Stage> { new Stage("Stage 1") });
            public Units GetUnits() => null;
            public PropertyData DummyPropOb() => null;
            public PropertyData ExcavatedMaterialOb() => null;
        }

        /// <summary>
        /// Deleting a geology volume takes the trim operation attached to it and the trimmed node
        /// below with it; undo puts the three back linked as before, redo takes them out again.
        /// </summary>
        [Fact]
        public void NodeDeletionIsDoneUndoneAndRedone()
        {
            var graph = new CAD3DGraph(new StagedProject());
            var volume = new GeometryNode("v", "Volume", Mesh.CreateBox(1, 1, 1, Mesh.natureType.Plain), graph, false, false) { Role = CAD3DGraph.GEOLOGY_ROLE };
            graph.addExistingNode(volume);
            var op = new JointsTrimOperationNode("op", "Trim", graph, null, null, null);
            var trimmed = new GeometryNode("t", "Trimmed", Mesh.CreateBox(1, 1, 0.5, Mesh.natureType.Plain), graph, false, false);
            op.SetOperationNodeParentsAndChildren(trimmed, volume);
            Assert.Equal(3, new List<CAD3DNode>(graph.Nodes).Count);

            var action = new JointBlock_Model.Actions.DeleteMultipleNodesAction(graph, new List<CAD3DNode> { volume });
            var manager = new UndoRedoManager();
            Assert.True(action.Affects["Results"]);
            Assert.False(action.Affects[JointAffects.AFFECTS_JOINT_TRACES]);

            Assert.True(manager.DoAction(action));
            Assert.Empty(graph.Nodes);
            Assert.True(manager.UndoAction());
            Assert.True(graph.Contains(volume) && graph.Contains(op) && graph.Contains(trimmed));
            Assert.Same(op, volume.Children[0]);
            Assert.Same(op, trimmed.ParentOperation);
            Assert.True(manager.RedoAction());
            Assert.Empty(graph.Nodes);
            Assert.Single(manager.UndoStack);
        }

        /// <summary>
        /// Deleting a joint set's trimmed node (Edit > Delete, or 003's pre-action on an external change) takes the trim operation
        /// it leaves empty with it, so the set is a model leaf again (Trim and Create Joint Traces take it); undo puts both back.
        /// </summary>
        [Fact]
        public void DeletingATrimmedSetTakesItsEmptiedOperationWithIt()
        {
            var graph = new CAD3DGraph(new StagedProject());
            var set = new GeometryNode("s", "Set", Mesh.CreateBox(1, 1, 0.1, Mesh.natureType.Plain), graph, false, false) { Role = CAD3DGraph.JOINTSURFACE_ROLE };
            graph.addExistingNode(set);
            var op = new JointsTrimOperationNode("op", "<trim joints>", graph, null, null, null);
            var trimmed = new GeometryNode("t", "Set_trimmed", Mesh.CreateBox(1, 1, 0.1, Mesh.natureType.Plain), graph, false, false);
            op.SetOperationNodeParentsAndChildren(trimmed, set);

            var action = new JointBlock_Model.Actions.DeleteMultipleNodesAction(graph, new List<CAD3DNode> { trimmed });
            Assert.True(action.Do());
            Assert.Same(set, Assert.Single(graph.getModelLeaves()));
            Assert.Empty(graph.Nodes.OfType<OperationNode>());
            Assert.True(action.Undo());
            Assert.Same(trimmed, Assert.Single(graph.getModelLeaves()));
            Assert.Same(op, Assert.Single(set.Children));
            Assert.Same(op, trimmed.ParentOperation);
        }
    }
}
