/*
 * Tests RTreeUtility on small fixed meshes and point sets. Each test builds a tree with BuildTree
 * and then queries it: classifying points as near a vertex, edge or face and snapping them onto
 * it, finding points within tolerance and dropping near-duplicates, and listing the coplanar
 * triangles that overlap a mesh.
 */
using System.Linq;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using EntityOperators;
using Xunit;

namespace BlockEngineGeometry.Tests
{
    public class RTreeUtilityTests
    {
        /// <summary>
        /// Unit square in the z = 0 plane, split along the diagonal from vertex 0 to vertex 2 into
        /// two triangles.
        /// </summary>
        static readonly Point3D[] SquarePts = { new Point3D(0, 0, 0), new Point3D(1, 0, 0), new Point3D(1, 1, 0), new Point3D(0, 1, 0) };
        static readonly IndexTriangle[] SquareMts = { new IndexTriangle(0, 1, 2), new IndexTriangle(0, 2, 3) };

        [Fact]
        public void CheckCoincidentGeometryTypeTellsVertexEdgeAndFace()
        {
            var tree = RTreeUtility.BuildTree(new Mesh(SquarePts, SquareMts));
            CoincidentGeometryType Check(Point3D p) => RTreeUtility.CheckCoincidentGeometryType(p, tree, SquarePts, SquareMts, true);

            // Every match moves the given point onto the feature it hit, which is why the next
            // assertion compares the point itself.
            var nearVertex = new Point3D(1, 1, 4e-7);
            Assert.Equal(CoincidentGeometryType.Vertex, Check(nearVertex));
            Assert.Equal(SquarePts[2], nearVertex);
            var nearEdge = new Point3D(0.5, 0, 5e-7);
            Assert.Equal(CoincidentGeometryType.Edge, Check(nearEdge));
            Assert.Equal(new Point3D(0.5, 0, 0), nearEdge);
            // (0.3, 0.3) lies on the shared diagonal, so it counts as an edge even though it is
            // inside the square.
            Assert.Equal(CoincidentGeometryType.Edge, Check(new Point3D(0.3, 0.3, 0)));
            var onFace = new Point3D(0.7, 0.2, -5e-7);
            Assert.Equal(CoincidentGeometryType.Face, Check(onFace));
            Assert.Equal(new Point3D(0.7, 0.2, 0), onFace);
            // One unit above the plane, well beyond the tolerance.
            Assert.Equal(CoincidentGeometryType.None, Check(new Point3D(0.5, 0.5, 1)));
        }

        [Fact]
        public void FindPointFindsEveryPointOfALargeTreeWithinTolerance()
        {
            // A 6 × 6 × 6 grid at integer coordinates; for example, i = 43 gives (1, 1, 1).
            var grid = Enumerable.Range(0, 216).Select(i => new Point3D(i % 6, i / 6 % 6, i / 36)).ToList();
            var tree = RTreeUtility.BuildTree(grid);
            var shift = new Vector3D(4e-7, -4e-7, 0);
            for (int i = 0; i < grid.Count; i++)
                Assert.Equal(i, RTreeUtility.FindPoint(tree, grid[i] + shift, grid));
            // 500 times the shift is an offset of (2e-4, -2e-4), beyond the tolerance that the
            // 4e-7 shift stays within.
            Assert.Equal(-1, RTreeUtility.FindPoint(tree, grid[7] + 500 * shift, grid));
            // The cell centre is about 0.87 from every grid point.
            Assert.Equal(-1, RTreeUtility.FindPoint(tree, new Point3D(0.5, 0.5, 0.5), grid));

            // Unique: a point within tolerance of one kept before it is dropped, after a drop too.
            RTreeUtility.BuildTree(new[] { grid[0], grid[0] + shift, grid[1], grid[1] + shift }, out var distinct, true);
            Assert.Equal(new[] { grid[0], grid[1] }, distinct);
        }

        [Fact]
        public void OverlappingMTsFindsCoplanarOverlapsOnly()
        {
            // Inside the square's first triangle; the same lifted off the plane; one sharing only an edge.
            var pts = new[] { new Point3D(0.2, 0.1, 0), new Point3D(0.9, 0.1, 0), new Point3D(0.9, 0.5, 0), new Point3D(0.2, 0.1, 0.5),
                new Point3D(0.9, 0.1, 0.5), new Point3D(0.9, 0.5, 0.5), new Point3D(1, 0, 0), new Point3D(2, 0, 0), new Point3D(1, 1, 0) };
            var mts = new[] { new IndexTriangle(0, 1, 2), new IndexTriangle(3, 4, 5), new IndexTriangle(6, 7, 8) };

            // The first result lists triangle 0, which lies inside the square's first triangle.
            // The lifted triangle is left out because it is off the plane, and triangle 2 is left
            // out because it touches only along x = 1.
            var found = RTreeUtility.OverlappingMTs(SquarePts, SquareMts, RTreeUtility.BuildTree(mts, pts), pts, mts, RTreeUtility.POINT_DISTANCE);
            Assert.Equal(new[] { 0, 1 }, found.Select(f => f.Data));
            Assert.Equal(new[] { 0 }, found[0].Index);
            Assert.Empty(found[1].Index);
        }
    }
}
