/*
 * Checks that SurfaceCropper.SurfaceCropping clips joint discs to a 2 × 2 × 2 box and reports only
 * the discs that reach it, keyed by their input index.
 */
using System.Linq;
using devDept.Geometry;
using Tests.Framework;
using Xunit;

namespace JointGenerator.Tests
{
    public class SurfaceCropperTests
    {
        [Fact]
        public void DiscsAreCroppedToTheBox()
        {
            var box = MeshFixtures.Box(0, 0, 0, 2, 2, 2);
            var through = MeshFixtures.Disc(new Point3D(1, 1, 1), new Vector3D(0, 0, 1), 5);
            var outside = MeshFixtures.Disc(new Point3D(1, 1, 10), new Vector3D(0, 0, 1), 5);
            var halfIn = MeshFixtures.Disc(new Point3D(2, 1, 1), new Vector3D(0, 0, 1), 0.5);

            Assert.True(SurfaceCropper.SurfaceCropping(box, new[] { through, outside, halfIn }, out var inside));

            // The disc at z = 10 misses the box, so index 1 is absent.
            Assert.Equal(new[] { 0, 2 }, inside.Keys.OrderBy(k => k));
            var section = inside[0];
            // Radius 5 covers the whole 2 × 2 cross-section, so the clipped area is 4.
            Assert.Equal(4, MeshFixtures.Area(section.Triangles, section.Vertices), 6);
            Assert.All(section.Vertices, p => Assert.True(p.X > -1e-9 && p.X < 2 + 1e-9 && p.Y > -1e-9 && p.Y < 2 + 1e-9));
            var half = inside[2];
            // This disc is centred on the x = 2 face, so half of it lies inside.
            Assert.Equal(MeshFixtures.Area(halfIn.Triangles, halfIn.Vertices) / 2, MeshFixtures.Area(half.Triangles, half.Vertices), 6);
            Assert.All(half.Vertices, p => Assert.True(p.X < 2 + 1e-9));
        }
    }
}
