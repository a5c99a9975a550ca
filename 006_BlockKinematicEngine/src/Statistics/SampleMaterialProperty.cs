/*
 * Builds the material property for one sample: it copies the base property, then replaces
 * UnitWeight and RuValue with the entries at sample_num from the ProbMaterialProperty lists.
 */
using KinematicEngine.Data;
using KinematicEngine.Statistics;

namespace BlockKinematicEngine.Statistics
{
    public class SampleMaterialProperty : GroundwaterMaterialProperty
    {
        public SampleMaterialProperty(GroundwaterMaterialProperty materialProperty, ProbMaterialProperty probMaterialProperty, int sample_num) : base(materialProperty)
        {
            this.UnitWeight = ProbPropertyHelper.GetSampleValue(probMaterialProperty.UnitWeight, sample_num);
            this.RuValue = ProbPropertyHelper.GetSampleValue(probMaterialProperty.RuValue, sample_num);
        }
    }
}
