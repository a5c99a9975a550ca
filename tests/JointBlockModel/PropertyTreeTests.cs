using System.Collections.Generic;
using System.Linq;
using JointBlock_Model;
using RFC;
using Xunit;

namespace JointBlockModel.Tests
{
    /// <summary>What the property editors take from a property's trees: the tabs' inputs, and the members that can take a distribution.</summary>
    public class PropertyTreeTests
    {
        /// <summary>A property edited on one tab holding a joint strength, as JointData holds its strength (JointData can't load under Mono).</summary>
        class StrengthTab : IRFCProperty, ITabbedProperty
        {
            public strength Strength;

            public RFCPropertyTree buildTree(IStagedProject proj) => new RFCPropertyTree(this);

            public List<string> GetTabHeaders(IStagedProject proj) => new List<string> { "Strength" };

            public RFCPropertyTree GetTabPropertyTree(string tabHeader, IStagedProject proj) => Strength.buildTree(proj);
        }

        [Fact]
        public void FullTree_TakesTheTabsInputs_SoOkayChecksTheirRanges()
        {
            var property = new StrengthTab { Strength = new MohrCoulombStrength { Cohesion = 10, Phi = 95 } };

            Assert.False(RFCPropertyValidator.CheckIsTreeValid(property, RFCPropertyTree.BuildFullTree(property, null), out string error));
            Assert.Contains("Phi", error);
        }

        [Fact]
        public void StatisticalVariables_AreTheShownMarkedMembers_InTheirOwnersMaps()
        {
            var mohrCoulomb = new MohrCoulombStrength { Cohesion = 10, Phi = 30 };
            var variables = RFCPropertyTree.BuildFullTree(new StrengthTab { Strength = mohrCoulomb }, null).GetStatisticalVariables();

            Assert.Equal(new[] { "Cohesion", "Phi" }, variables.Select(d => d.prop_name));
            Assert.Equal(30, mohrCoulomb.GetStatsMap()["Phi"].mean);
            Assert.Same(variables[1], mohrCoulomb.GetStatsMap()["Phi"]);

            // Generalized Hoek-Brown defined by GSI: mb, s, a are not shown; GSI, mi and D sit in the GSI parameters' own map.
            var ghb = new GeneralizedHoekBrownStrength();
            variables = ghb.buildTree(null).GetStatisticalVariables();

            Assert.Equal(new[] { "IntactCompressiveStrength", "GSI", "IntactRockConstantMI", "DisturbanceFactorD" }, variables.Select(d => d.prop_name));
            Assert.True(((IRFCStatsProperty)ghb.GetGsiParameters()).GetStatsMap().ContainsKey("GSI"));
            Assert.False(ghb.GetStatsMap().ContainsKey("GSI"));
        }
    }
}
