using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using JointGenerator;
using RFC;
using System.Collections.Generic;

namespace JointBlock_Model.Model
{
    /// <summary>
    /// Utility class to help generate mesh collection for both measured and synthetic joints
    /// </summary>
    public static class JointUtility
    {
        /// <summary>
        /// Get synthetic joint definitions along with their meshes
        /// </summary>
        /// <param name="sjd"> Encapsulation of all the data property for synthetics joints </param>
        /// <param name="sjp"> List of points on which the pattern is to createed </param>
        /// <param name="jm"> Joint mesher that will create a trimmed mesh based on the input </param>
        ///<returns> Returns the list of joint definitions that are crucial to build the joints </returns>
        public static IList<JointDefinition> GetSyntheticJointEntities(SyntheticJointData sjd, SyntheticJointParameters sjp,JointMesher jm, StatisticsSettings.SamplingMethod sm, out List<Mesh> syntheticMeshes)
        {
            // Maps the UI spacing and Fisher options onto the generator's own enums; any spacing
            // option other than 1/lambda becomes true spacing.
            JointSetDefinition jsd = new JointSetDefinition(
                       sjd.ID,
                       sjd.DipStats,
                       sjd.DipDirectionStats,
                       sjd.RadiusStats,
                       sjd.SpacingStats,
                       sjd.SpacingOption == SyntheticJointData.eSpacingOption.APPARENT ? eSpacingType.Apparent : eSpacingType.True,
                       sjp.Points,
                       sjd.useFisherDistribution,
                       sjd.FisherDistOption == iFisherDistributionProperty.fisherDistOption.FisherK ? true : false,
                       sjd.FisherDistOption == iFisherDistributionProperty.fisherDistOption.FisherK ? sjd.FisherK : sjd.FisherStDv);

            // Writes the sampling method into the shared engine settings object held by sjp, so it
            // persists after this call.
            var settings = sjp.syntheticJointStatsSettings.engineStatsSettings;
            // Anything other than Latin hypercube falls back to Monte Carlo.
            settings.SamplingMethod = sm == StatisticsSettings.SamplingMethod.LATIN_HYPERCUBE ? eSamplingMethod.LatinHyperCube : eSamplingMethod.MonteCarlo;

            // syntheticMeshes is filled by the mesher alongside the returned definitions.
            return jm.GetSyntheticJointMeshCollection(jsd, out syntheticMeshes, settings);
        }
    }
}
