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

        /// <summary>
        /// Divide Volumes: a tunnel's reprofile through a 10 m rock cube divides it into the rock around the tunnel and the rock
        /// inside it (each a geology piece holding the rock's material, so the inner one can be given the excavation from a stage on).
        /// </summary>
        [Fact]
        public void ATunnelDividesTheRockItCrosses()
        {
            var project = new GraphProject("Stage 1");
            CAD3DGraph graph = project.GeomGraph;
            var rock = new TestProperty("Rock");
            graph.addPrimitive(null, MeshFixtures.Box(0, 0, 0, 10, 10, 10), "Rock", CAD3DGraph.GEOLOGY_ROLE, rock, false, false);
            var ring = new LinearPath(new[] { new Point3D(-1, 4, 4), new Point3D(-1, 6, 4), new Point3D(-1, 6, 6), new Point3D(-1, 4, 6), new Point3D(-1, 4, 4) });
            GeometryNode profile = graph.addPrimitive(ring, null, "Tunnel", CAD3DGraph.EXCAVATION_ROLE, new TestProperty("Excavation"), true, false);
            graph.addReprofile(profile, Geometer.Sweep((Curve)profile.CleanEntity, new[] { new Point3D(-1, 4, 4), new Point3D(11, 4, 4) }));

            Assert.True(new PartitionExternalAction(graph).Do());

            var pieces = graph.getExternalVolumeLeaves().Where(g => g.Role == CAD3DGraph.GEOLOGY_ROLE).ToList();
            Assert.Equal(new[] { 40.0, 960.0 }, pieces.Select(g => System.Math.Round(MeshFixtures.Volume((Mesh)g.CleanEntity), 6)).OrderBy(v => v));
            Assert.All(pieces, g => Assert.Same(rock, g.AppliedProperties[project.Stages[0]]));
        }
    }
}
