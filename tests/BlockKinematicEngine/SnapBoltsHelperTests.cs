using System;
using devDept.Geometry;
using Xunit;

namespace BlockKinematicEngine.Tests
{
    public class SnapBoltsHelperTests
    {
        [Fact]
        public void ScaleFactorAbove100IsRejected()
        {
            var e = Assert.Throws<ArgumentOutOfRangeException>(() =>
                SnapBoltsHelper.ScaleBolt(new Point3D(0, 0, 0), new Point3D(10, 0, 0), 150, out _, out _));
            Assert.Equal("scaleFactor", e.ParamName);
        }
    }
}
