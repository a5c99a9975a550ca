/*
 * Checks the volume-division pipeline the block generator uses, and the mesh helpers around it.
 * Divide merges the meshes into one coloured soup, intersects them, repairs the result, builds a
 * tetrahedral mesh and then reads off cell volumes and boundaries. The tests check cell counts and
 * volumes for a box cut by planes, discs that do not cut through, a box nested inside another,
 * face conformity between touching boxes, merging of cells under a volume threshold, and union and
 * difference of boxes.
 */
using System.Collections.Generic;
using System.Linq;
using CM2Util;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using EntityOperators.Map;
using Xunit;
using static Tests.Framework.MeshFixtures;

namespace Tests.Framework
{
    public class CellTests
    {
        /// <summary>The cells of the meshes' arrangement, as the block generator's volume division finds them.</summary>
        static CM2Util.Domain.Info Divide(params Mesh[] ms)
        {
            // The steps must run in this order, since each feeds the next: intersection output
            // goes into Repair, and Repair's triangles, points and colour map go into the
            // tetrahedral mesh that Domain.Info is built from.
            Misc.Concat(ms, out var ts, out var ps, out var idx2colr);
            List<IndexTriangle> ats = null; List<Point3D> aps = null; KeyedHashset<int, int> colr2idx = null; int pairs = 0, cut = 0;
            Assert.True(Intersect.RunHybrid(ts, ref ats, ps, ref aps, idx2colr, ref colr2idx, new IntersectSettings(), ref pairs, ref cut));
            var repair = new Repair(ats, aps, Misc.IdxToColour(colr2idx));
            Assert.True(repair.Run());
            var tm = new TetraMesh(repair.OMTs, repair.OPts, null, repair.Colr2Idx);
            Assert.True(tm.Run());
            return CM2Util.Domain.Info.Create(tm);
        }

        /// <summary>
        /// A 2 × 3 × 4 box (24 m³) and three orthogonal discs of radius 5 through its centre; each
        /// disc reaches past the box on every side.
        /// </summary>
        static Mesh[] BoxAndThreePlanes() => new[]
        {
            Box(0, 0, 0, 2, 3, 4),
            Disc(new Point3D(1, 1.5, 2), Vector3D.AxisX, 5), Disc(new Point3D(1, 1.5, 2), Vector3D.AxisY, 5), Disc(new Point3D(1, 1.5, 2), Vector3D.AxisZ, 5),
        };

        [Fact]
        public void ABoxCutByThreeOrthogonalPlanesGivesEightCells()
        {
            var di = Divide(BoxAndThreePlanes());

            // The three planes split the box into octants of 24 / 8 = 3 m³ each.
            Assert.Equal(Enumerable.Repeat(3.0, 8), di.D2Vol.Values.Select(v => System.Math.Round(v, 9)));
            // Colours follow input order, box 0 and discs 1–3, so every octant is bounded by the
            // box and all three planes.
            Assert.All(di.D2Bs.Values, b => Assert.Equal(new[] { 0, 1, 2, 3 }, b.Colr2GlobalMTs.Keys.OrderBy(c => c)));
            Assert.All(di.D2Bs.Values, b => Assert.Equal(3.0, b.Mesh.GetVolume(ref _cg), 9));
        }

        /// <summary>
        /// Shared scratch value for GetVolume's ref parameter; the tests never read it.
        /// </summary>
        static Point3D _cg = new Point3D();

        [Fact]
        public void DiscsThatDoNotCutThroughAddNoCell()
        {
            // The extra discs are small, so none of them divides a cell, and the eight 3 m³ cells
            // stay as they were.
            var di = Divide(BoxAndThreePlanes().Concat(new[]
            {
                Disc(new Point3D(0.5, 0.7, 1), new Vector3D(1, 2, 3), 0.4),
                Disc(new Point3D(2, 0.7, 1), new Vector3D(1, 1, 0), 0.5),
                Disc(new Point3D(1, 2.5, 3), new Vector3D(0, 1, 1), 1.2),
            }).ToArray());

            Assert.Equal(Enumerable.Repeat(3.0, 8), di.D2Vol.Values.Select(v => System.Math.Round(v, 9)));
        }

        [Fact]
        public void ACellHoldingAnotherKeepsOnlyItsOwnVolume()
        {
            var di = Divide(Box(0, 0, 0, 2, 3, 4), Box(0.5, 0.5, 0.5, 1.5, 1.5, 1.5));

            // The inner box holds 1 m³, which leaves 24 − 1 = 23 m³ for the outer cell.
            Assert.Equal(new[] { 1.0, 23.0 }, di.D2Vol.Values.Select(v => System.Math.Round(v, 9)).OrderBy(v => v));
            // The outer cell's boundary is made of both boxes' 12 triangles (24 in all), and its
            // mesh volume excludes the hole.
            Assert.Equal(23.0, di.D2Bs.Values.Single(b => b.Mesh.Triangles.Length == 24).Mesh.GetVolume(ref _cg), 9);
        }

        [Fact]
        public void BoxesMeetingInWholeFacesAreConformalAndOffsetOnesAreNot()
        {
            // The first pair shares the whole face at x = 1; the second is shifted 0.5 in y, so
            // the touching faces only partly overlap.
            Misc.Concat(new[] { Box(0, 0, 0, 1, 1, 1), Box(1, 0, 0, 2, 1, 1) }, out var ts, out var ps);
            Misc.Concat(new[] { Box(0, 0, 0, 1, 1, 1), Box(1, 0.5, 0, 2, 1.5, 1) }, out var ts2, out var ps2);

            Assert.True(Geometer.CheckConformity(ts, ps, out _));
            Assert.False(Geometer.CheckConformity(ts2, ps2, out var stats));
            Assert.True(stats.NonConformal > 0);
        }

        [Fact]
        public void CellsUnderTheVolumeThresholdMergeIntoTheirNeighbour()
        {
            // Planes at z = 0.1 and z = 2 cut the box into slices of 2·3·0.1 = 0.6, 2·3·1.9 = 11.4
            // and 12 m³.
            var di = Divide(Box(0, 0, 0, 2, 3, 4), Disc(new Point3D(1, 1.5, 0.1), Vector3D.AxisZ, 5), Disc(new Point3D(1, 1.5, 2), Vector3D.AxisZ, 5));
            Dictionary<int, ColouredMesh> p2m = null; KeyedHashset<int, int> d2cl = null;

            // Threshold 1.0 picks the 0.6 m³ cell as a pivot, and Collapse merges it into the 11.4
            // m³ neighbour, giving the two 12 m³ meshes checked below.
            var pivots = VolumeCollapsingMethods.PivotsByVolumeThreshold(di, 1.0);
            Assert.True(Boundary.Collapse(new HashSet<int>(pivots), di, ref p2m, ref d2cl, null));

            Assert.Equal(2, p2m.Count);
            Assert.Equal(new[] { 12.0, 12.0 }, p2m.Values.Select(m => System.Math.Round(m.GetVolume(ref _cg), 9)));
            // The merged cell combines two original domains and the untouched one keeps one.
            Assert.Equal(new[] { 1, 2 }, d2cl.Values.Select(c => c.Count).OrderBy(c => c));
        }

        [Fact]
        public void UnionAndDifferenceOfOverlappingBoxes()
        {
            Mesh a = Box(0, 0, 0, 2, 2, 2), b = Box(1, 1, 1, 3, 3, 3), far = Box(5, 5, 5, 6, 6, 6);

            // a and b each hold 8 m³ and overlap in a unit cube, so their union is 8 + 8 − 1 = 15
            // m³; far touches neither and stays a separate 1 m³ mesh.
            var union = CM2Util.Boolean.Union(new[] { a, b, far });
            // Removing the 1 m³ overlap leaves 8 − 1 = 7 m³ as a single mesh.
            var diff = CM2Util.Boolean.Difference(a, new[] { b });

            Assert.Equal(new[] { 1.0, 15.0 }, union.Select(m => System.Math.Round(m.GetVolume(ref _cg), 9)).OrderBy(v => v));
            Assert.Equal(7.0, diff.Single().GetVolume(ref _cg), 9);
        }
    }
}
