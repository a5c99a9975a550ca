/*
 * Holds the unit-weight and Ru value lists for one groundwater material property across the
 * probabilistic samples. Each list is filled by ProbPropertyHelper.GetStatsValues from the
 * property's named distribution and its base value.
 */
using System.Collections.Generic;
using KinematicEngine.Data;
using KinematicEngine.Statistics;

namespace BlockKinematicEngine.Statistics
{
    public class ProbMaterialProperty : ProbProperty
    {
        public ProbMaterialProperty(ProbPropertyHelper probPropertyHelper, GroundwaterMaterialProperty materialProperty, KinematicEngine.Statistics.eSamplingMethod samplingMethod, int numSamples) : base()
        {
            this.ID = materialProperty.PropertyID;
            bool anyUnitWeight, anyRuValue;
            this.UnitWeight = probPropertyHelper.GetStatsValues(out anyUnitWeight, materialProperty.GetStatsDistribution("UnitWeight"), materialProperty.UnitWeight, samplingMethod, numSamples);
            this.RuValue = probPropertyHelper.GetStatsValues(out anyRuValue, materialProperty.GetStatsDistribution("RuValue"), materialProperty.RuValue, samplingMethod, numSamples);
            // AnyStats is true when either call set its out flag. Both calls run regardless of the
            // result.
            this.AnyStats = anyUnitWeight | anyRuValue;
        }

        public string ID { get; private set; }

        public IList<double> UnitWeight { get; private set; }

        public IList<double> RuValue { get; private set; }
    }
}
