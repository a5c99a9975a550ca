/*
 * Checks the bolt snapping helper. Scale factors above 100 are rejected with the parameter named.
 * Imported bolts are moved along their own direction onto a box surface indexed in an R-tree, and
 * a flag per bolt tells whether it was moved.
 */
using System;
using System.Collections.Generic;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using RFC.Bolts;
using Xunit;

namespace BlockKinematicEngine.Tests
{
    public class SnapBoltsHelperTests
    {
        [Fact]
        public void ScaleFactorAbove100IsRejected()
        {
            // 150 is above the 100 limit, so ScaleBolt throws before it produces any output.
            var e = Assert.Throws<ArgumentOutOfRangeException>(() =>
                SnapBoltsHelper.ScaleBolt(new Point3D(0, 0, 0), new Point3D(10, 0, 0), 150, out _, out _));
            Assert.Equal("scaleFactor", e.ParamName);
        }

        /// <summary>Snap Imported Bolts: a bolt whose line meets the surface within the tolerance starts there, keeping its length; another stays.</summary>
        [Fact]
        public void BoltsSnapAlongTheirDirectionOntoTheSurfaceWithinTheTolerance()
        {
            var surface = new SnapBoltsHelper.SnapBoltsRTree(Mesh.CreateBox(4, 4, 4, Mesh.natureType.Plain));
            // The first bolt runs from z 4.5 to z −5.5 (10 m) and starts 0.5 m above the box top
            // at z 4. The second runs from z 6 to z −4.
            var bolts = new[] { new ImportedBoltGeometryData(2, 2, 4.5, 2, 2, -5.5), new ImportedBoltGeometryData(1, 1, 6, 1, 1, -4) };

            var snapped = SnapBoltsHelper.UpdateImportedBoltData(surface, bolts, 10, SnapBoltsHelper.SnapBoltsType.BoltDirection, out List<bool> found);

            Assert.Equal(new[] { true, false }, found);
            // The first bolt's start moves to the top face and its end moves by the same 0.5 m,
            // keeping its 10 m length: it now spans 4 to −6.
            Assert.Equal(4, snapped[0].StartZ, 9);
            Assert.Equal(-6, snapped[0].EndZ, 9);
            // The second bolt is not flagged and keeps its start at z 6.
            Assert.Equal(6, snapped[1].StartZ);
        }
    }
}
