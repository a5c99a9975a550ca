using System.Collections.Generic;
using System.Linq;
using JointBlock_Model;
using RFC;
using Xunit;

namespace JointBlockModel.Tests
{
    /// <summary>What the property editors take from a property's trees: the tabs' inputs.</summary>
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
    }
}
