/*
 * Checks the inside-volume query and the closest-point query on the fixture meshes. Inside runs
 * the whole chain in order: convert the mesh to an IsInsideVolumeCheck, build query data from the
 * points, run it, then collect the indices on the INSIDE side. It asserts at each step, so a
 * failure points to the step that broke.
 */
using System.Collections.Generic;
using System.Linq;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using IGLUtil;
using Xunit;
using static CM2Util.Boolean;
using static Tests.Framework.MeshFixtures;

namespace Tests.Framework
{
    public class WindingNumberTests
    {
        static List<int> Inside(Mesh vol, params Point3D[] pts)
        {
            IsInsideVolumeCheck wn = null;
            Assert.True(vol.Convert(ref wn));
            Assert.True(pts.CreateQueryData(out var qd));
            Assert.True(wn.Run(qd));
            Assert.True(wn.QueryPointsOf(WindingNumberBase.Side.INSIDE, out var inside));
            return inside;
        }

        [Fact]
        public void PointsInsideOutsideAndNearTheFacesOfABox()
        {
            var box = Box(0, 0, 0, 2, 3, 4);
            var pts = new[]
            {
                new Point3D(1, 1.5, 2), new Point3D(1, 1.5, 1e-7), new Point3D(1.9999999, 0.1, 3.9), new Point3D(0.5, 1e-7, 1e-7),
                new Point3D(1, 1.5, -1e-7), new Point3D(2.0000001, 1, 1), new Point3D(5, 5, 5), new Point3D(-1, 1.5, 2),
            };
            // Points 1e-7 inside a face or edge count as inside and points 1e-7 outside count as
            // outside. The inside indices are the centre and the three points just within the
            // faces.
            Assert.Equal(new[] { 0, 1, 2, 3 }, Inside(box, pts));
            // The check holds whichever way the volume faces.
            box.Triangles = box.Triangles.Select(t => new IndexTriangle(t.V1, t.V3, t.V2)).ToArray();
            Assert.Equal(new[] { 0, 1, 2, 3 }, Inside(box, pts));
        }

        [Fact]
        public void PointsInTheNotchOfANonConvexVolumeAreOutside()
        {
            var l = LPrism(0, 1);
            var pts = new[]
            {
                new Point3D(0.5, 0.5, 0.5), new Point3D(1.5, 0.5, 0.5), new Point3D(0.5, 1.5, 0.5), new Point3D(1.0000001, 1.5, 0.5),
                new Point3D(1.5, 1.5, 0.5), new Point3D(0.9999999, 1.5, 0.5), new Point3D(1.5, 1.0000001, 0.5), new Point3D(1.2, 1.2, 0.5),
            };
            // Indices 0, 1 and 2 lie in the prism's arms, and 5 is just inside the notch wall x =
            // 1. The other points sit in the notch over (1,1), including two that are 1e-7 past
            // its walls, and all are outside.
            Assert.Equal(new[] { 0, 1, 2, 5 }, Inside(l, pts));
        }

        [Fact]
        public void ClosestPointsOnAFaceAnEdgeAndACorner()
        {
            // The expected closest points are the top face for (1,0.5,3), the edge x = 2, z = 2
            // for (3,1,3), and the origin corner for (−1,−1,−1). For the interior point (1,1,1.5)
            // it is the top face, which is 0.5 away while every other face is at least 1 away.
            Assert.True(ClosestPointsUtility.FindClosestPoints(Box(0, 0, 0, 2, 2, 2),
                new[] { new Point3D(1, 0.5, 3), new Point3D(3, 1, 3), new Point3D(-1, -1, -1), new Point3D(1, 1, 1.5) }, out var c));
            // Rounding to 12 places removes floating-point noise so that exact Point3D equality
            // can be compared.
            Assert.Equal(new[] { new Point3D(1, 0.5, 2), new Point3D(2, 1, 2), new Point3D(0, 0, 0), new Point3D(1, 1, 2) },
                c.Select(p => new Point3D(System.Math.Round(p.X, 12), System.Math.Round(p.Y, 12), System.Math.Round(p.Z, 12))));
        }
    }
}
