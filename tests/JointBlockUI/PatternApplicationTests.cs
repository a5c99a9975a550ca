/*
 * Lays a point pattern over mesh faces with PatternApplication. A two-point path sets the primary
 * direction, and CreatePattern spreads points one unit apart both ways. The result is read from
 * Pattern's vertices and from PointIndexToPieceIndex, which maps each point's index to the index
 * of the face it lies on. One test uses a single flat face, the other two faces meeting at a fold.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using RFC;
using Xunit;

namespace Tests.JointBlockUI
{
    public class PatternApplicationTests
    {
        /// <summary>A face as a mesh of two triangles over the quad a, b, c, d.</summary>
        static EntityPiece Face(Point3D a, Point3D b, Point3D c, Point3D d) =>
            new EntityPiece(null, new Mesh(new List<Point3D> { a, b, c, d }, new List<IndexTriangle> { new IndexTriangle(0, 1, 2), new IndexTriangle(0, 2, 3) }), EntityLevel.Face);

        /// <summary>
        /// Fails the test if the path is refused, so both tests start from a configured primary
        /// direction.
        /// </summary>
        static PatternApplication Laid(IList<EntityPiece> faces, Point3D from, Point3D to)
        {
            var applier = new PatternApplication(faces);
            Assert.NotNull(applier.ConfigurePrimary(new LinearPath(new[] { from, to }), out string error));
            Assert.Null(error);
            applier.CreatePattern(new PatternSpecification { HorizontalSpacing = 1, VerticalSpacing = 1 });
            return applier;
        }

        /// <summary>On a flat 4 x 4 face a path along x gives the grid at the spacing asked, every point on the face.</summary>
        [Fact]
        public void GridOnAFlatFace()
        {
            var face = Face(new Point3D(0, 0, 0), new Point3D(4, 0, 0), new Point3D(4, 4, 0), new Point3D(0, 4, 0));
            // The path lies 0.3 above the face, yet the points come out at z 0, on the face
            // itself.
            var applier = Laid(new[] { face }, new Point3D(0.5, 1.5, 0.3), new Point3D(3.5, 1.5, 0.3));

            // Sorting by rounded X, then Y, puts the points in the same x-major order as the
            // expected list built below.
            var points = applier.Pattern.Vertices.OrderBy(p => Math.Round(p.X, 6)).ThenBy(p => Math.Round(p.Y, 6)).ToList();
            var expected = (from x in new[] { 0.5, 1.5, 2.5, 3.5 } from y in new[] { 0.5, 1.5, 2.5, 3.5 } select new Point3D(x, y, 0)).ToList();
            Assert.Equal(expected.Count, points.Count);
            for (int i = 0; i < points.Count; i++)
                Assert.True(points[i].DistanceTo(expected[i]) < 1e-6, $"{points[i]} instead of {expected[i]}");
            Assert.Equal(16, applier.PointIndexToPieceIndex.Count);
            Assert.All(applier.PointIndexToPieceIndex.Values, v => Assert.Equal(0, v));
        }

        /// <summary>Rows cross the fold between two faces at the spacing measured on the faces, and each point keeps its face.</summary>
        [Fact]
        public void RowsFollowABentFace()
        {
            // e runs along the bent face, 30° up from +X, and F(u, y) is the point u along that
            // face from the fold at x = 2.
            var e = new Vector3D(Math.Cos(Math.PI / 6), 0, Math.Sin(Math.PI / 6));
            Point3D F(double u, double y) => new Point3D(2, y, 0) + e * u;
            var flat = Face(new Point3D(0, 0, 0), new Point3D(2, 0, 0), new Point3D(2, 3, 0), new Point3D(0, 3, 0));
            var bent = Face(F(0, 0), F(2.2, 0), F(2.2, 3), F(0, 3));
            var applier = Laid(new[] { flat, bent }, new Point3D(0.5, 0.5, 0), new Point3D(0.5, 2.5, 0));

            var points = applier.Pattern.Vertices.ToList();
            Assert.Equal(12, points.Count);
            foreach (double y in new[] { 0.5, 1.5, 2.5 })
            {
                // Measured along the surfaces from the path at x 0.5, the points at 2.5 and 3.5
                // fall 0.5 and 1.5 past the fold, on the bent face.
                foreach (var (expected, face) in new[] { (new Point3D(0.5, y, 0), 0), (new Point3D(1.5, y, 0), 0), (F(0.5, y), 1), (F(1.5, y), 1) })
                {
                    int i = points.FindIndex(p => p.DistanceTo(expected) < 0.01);
                    Assert.True(i >= 0, $"no point at {expected}");
                    // i indexes Pattern's vertices, so this also relies on PointIndexToPieceIndex
                    // using the same numbering.
                    Assert.Equal(face, applier.PointIndexToPieceIndex[i]);
                }
            }
        }
    }
}
