using System.Linq;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using RFC;
using Tests.Framework;
using Xunit;

namespace SolveTor.Tests
{
    /// <summary>The Geometry menu's tunnel: a profile's path (PathGeomAction) and the solid the profile sweeps along it (ReprofileGeomAction).</summary>
    public class TunnelTests
    {
        /// <summary>
        /// A 4 × 3 profile in the excavation role across the X axis at x = 10 (as TunnelProfileAction places one; its parameters
        /// class doesn't load under Mono), and a 20 long path from there along the axis: the reprofile below the profile is the
        /// closed 4 × 3 × 20 volume, in the profile's role and material; undo takes it out and redo puts the same node back.
        /// </summary>
        [Fact]
        public void AProfileSweptAlongItsPathIsAnExcavationVolumeBelowIt()
        {
            var project = new GraphProject("Stage 1");
            CAD3DGraph graph = project.GeomGraph;
            var excavation = new TestProperty("Excavation");
            var ring = new LinearPath(new[] { new Point3D(10, -2, 0), new Point3D(10, 2, 0), new Point3D(10, 2, 3), new Point3D(10, -2, 3), new Point3D(10, -2, 0) });
            GeometryNode profile = graph.addPrimitive(ring, null, "Tunnel", CAD3DGraph.EXCAVATION_ROLE, excavation, true, false);

            Assert.True(new PathGeomAction(graph, profile, new LinearPath(new[] { new Point3D(10, 0, 0), new Point3D(30, 0, 0) }), "Path").Do());
            var path = (LinearPath)profile.Children.OfType<PathNode>().Single().CleanEntity;
            var reprofile = new ReprofileGeomAction(graph, profile, Geometer.Sweep((Curve)profile.CleanEntity, path.Vertices));
            Assert.True(reprofile.Do());
            ReprofileNode solid = profile.Children.OfType<ReprofileNode>().Single();
            Assert.Equal(CAD3DGraph.EXCAVATION_ROLE, solid.Role);
            Assert.Same(excavation, solid.AppliedProperties[project.Stages[0]]);
            Assert.True(Geometer.IsVolume(solid.CleanEntity));
            Assert.Equal(4 * 3 * 20, MeshFixtures.Volume((Mesh)solid.CleanEntity), 6);
            Assert.Equal(30, ((Mesh)solid.CleanEntity).Vertices.Max(p => p.X), 9);

            Assert.True(reprofile.Undo());
            Assert.False(graph.Contains(solid));
            Assert.True(reprofile.Do());
            Assert.Same(solid, profile.Children.OfType<ReprofileNode>().Single());
        }

        /// <summary>TunnelProfileAction places a profile (drawn in the XZ plane, for a path along +Y) across a path along −Y half turned
        /// about the vertical: upright, its right-hand side to −X.</summary>
        [Fact]
        public void AProfileAlongMinusYIsHalfTurnedAboutTheVertical()
        {
            var profile = new LinearPath(new[] { new Point3D(1, 0, 0), new Point3D(3, 0, 0), new Point3D(3, 0, 2) });
            var direction = new LinearDirection { DirectionType = LinearDirectionType.CUSTOM_VECTOR, X = 0, Y = -1, Z = 0 };
            var placed = (LinearPath)TunnelProfileAction.OrientEntity(profile, direction, Point3D.Origin, Point3D.Origin);
            Assert.Equal(new[] { -1.0, -3, -3 }, placed.Vertices.Select(p => System.Math.Round(p.X, 9)));
            Assert.Equal(new[] { 0.0, 0, 2 }, placed.Vertices.Select(p => System.Math.Round(p.Z, 9)));
        }

        /// <summary>
        /// Divide Volumes: a tunnel's reprofile through a 10 m rock cube divides it into the rock around the tunnel and the rock
        /// inside it, the only volume leaves left (each a geology piece holding the rock's material); the inner one keeps the
        /// excavation given to it when derived nodes take their properties again, and the pieces, the divide, the tunnel's path
        /// and reprofile come back from the project file as they were. Read from the file before the divide (an excavation-role
        /// node comes back as "Geology"), the reprofile still divides the rock.
        /// </summary>
        [Fact]
        public void ATunnelDividesTheRockItCrossesAndThePiecesAreSavedAsTheyAre()
        {
            var project = new GraphProject("Stage 1");
            CAD3DGraph graph = project.GeomGraph;
            var rock = new TestProperty("Rock");
            var excavation = new TestProperty("Excavation");
            graph.addPrimitive(null, MeshFixtures.Box(0, 0, 0, 10, 10, 10), "Rock", CAD3DGraph.GEOLOGY_ROLE, rock, false, false);
            var ring = new LinearPath(new[] { new Point3D(-1, 4, 4), new Point3D(-1, 6, 4), new Point3D(-1, 6, 6), new Point3D(-1, 4, 6), new Point3D(-1, 4, 4) });
            GeometryNode profile = graph.addPrimitive(ring, null, "Tunnel", CAD3DGraph.EXCAVATION_ROLE, excavation, true, false);
            var axis = new[] { new Point3D(-1, 4, 4), new Point3D(11, 4, 4) };
            graph.addPath(profile, new LinearPath(axis), "Path");
            graph.addReprofile(profile, Geometer.Sweep((Curve)profile.CleanEntity, axis));
            GraphProject Read()
            {
                var read = new GraphProject();
                read.addStage(project.Stages[0]);
                read.AddPropertyData(rock);
                read.AddPropertyData(excavation);
                GraphFixtures.SaveAndRead(new SolveTorNodeWriter(project), new SolveTorNodeReader(read));
                return read;
            }
            double[] Volumes(CAD3DGraph g) => g.getExternalVolumeLeaves().Select(v => System.Math.Round(MeshFixtures.Volume((Mesh)v.CleanEntity), 6)).OrderBy(v => v).ToArray();
            var undivided = Read();
            Assert.True(new PartitionExternalAction(undivided.GeomGraph).Do());
            Assert.Equal(new[] { 40.0, 960.0 }, Volumes(undivided.GeomGraph));

            Assert.True(new PartitionExternalAction(graph).Do());
            Assert.Equal(new[] { 40.0, 960.0 }, Volumes(graph));
            GeometryNode inner = graph.getExternalVolumeLeaves().Single(v => MeshFixtures.Volume((Mesh)v.CleanEntity) < 100);
            Assert.Same(rock, inner.AppliedProperties[project.Stages[0]]);
            inner.ApplyProperty(project.Stages[0], excavation);
            project.TryInheritForAllDerivedNodes();
            Assert.Same(excavation, inner.AppliedProperties[project.Stages[0]]);

            var target = Read();
            Assert.Equal(new[] { 40.0, 960.0 }, Volumes(target.GeomGraph));
            Assert.Same(excavation, target.GeomGraph.Nodes.OfType<GeometryNode>().Single(n => n.UID == inner.UID).AppliedProperties[project.Stages[0]]);
            GeometryNode readProfile = target.GeomGraph.Nodes.OfType<GeometryNode>().Single(n => n.UID == profile.UID);
            Assert.Equal(2, readProfile.Children.Count(c => c is PathNode || c is ReprofileNode));
        }
    }
}
