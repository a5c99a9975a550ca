/*
 * Checks that Dips9ResultsHelper turns a hand-built Dips 9 report into the values the joint-block
 * views show. Set and pole orientations go from radians to degrees, an imperial X value is
 * converted for a metric (MN) project, and absent values come back as double.MaxValue.
 */
using System;
using System.Collections.Generic;
using DipsAPI;
using JointBlock_UI.ViewModel;
using RFC;
using Xunit;

namespace Tests.JointBlockUI
{
    public class ViewConversionTests
    {
        /// <summary>A Dips 9 report's radians become degrees, its imperial lengths project (metric) lengths; a missing value stays "not available".</summary>
        [Fact]
        public void Dips9ResultsInDegreesAndProjectLengths()
        {
            var results = new DipsResults
            {
                IsMetric = false,
                Sets = { new DipsSet { Name = "J1", MeanPlane = new DipDipDirection { Dip = Math.PI / 6, DipDirection = Math.PI }, FisherK = 40 } },
                Poles =
                {
                    new DipsPole { Plane = new DipDipDirection { Dip = Math.PI / 4, DipDirection = Math.PI / 2 }, X = 10 },
                    new DipsPole { Plane = null, X = null },
                },
            };
            var helper = new Dips9ResultsHelper(results, new Units { Unit_System = Units.UnitSystem.MN });

            Dips9ResultsSetData set = helper.GetSets()[0];
            Assert.Equal(30, set.MeanPlaneUnweighted.Dip, 9);
            Assert.Equal(180, set.MeanPlaneUnweighted.DipDirection, 9);
            Assert.Null(set.MeanPlaneWeighted);

            // Pole 1's π/4 and π/2 give 45 and 90. Pole 2 has no plane, so its dip slot holds
            // double.MaxValue rather than being dropped, which keeps the list aligned with the
            // poles.
            Assert.True(helper.GetGridDataDipDipDirection(out List<double> dips, out List<double> dirs));
            Assert.Equal(new[] { 45.0, double.MaxValue }, dips);
            Assert.Equal(90, dirs[0], 9);
            Assert.True(helper.GetGridDataXColumn(out List<double> xs));
            // 10 feet times 0.3048 gives 3.048 metres, checked to two places.
            Assert.Equal(3.048, xs[0], 2);
            Assert.Equal(double.MaxValue, xs[1]);
            Assert.Null(helper.GetPlanes());
        }
    }
}
