/*
 * Wraps the joint generator's statistics settings, starting from Latin hypercube sampling and a
 * fixed default seed. Only the pseudo-random flag, the seed and the RandAlgorithm flag are written
 * and read, in that order. The sampling method is not stored, but copy_settings copies it along
 * with the other three.
 */
using JointGenerator;
using RFC;

namespace JointBlock_Model.Model
{
    public class SyntheticJointStatsSettings : ICopyableSettings
    {
        private const int DEFAULT_RANDOM_SEED = 10116;

        public SyntheticJointStatsSettings()
        {
            engineStatsSettings = new SyntheticJointStatisticsSettings(eSamplingMethod.LatinHyperCube, true, true, DEFAULT_RANDOM_SEED);
        }

        /// <summary>
        /// Set only in the constructor; every other method changes this object's fields in place.
        /// </summary>
        public SyntheticJointStatisticsSettings engineStatsSettings { get; private set; }

        /// <summary>
        /// Write order must match fromSerialObject exactly, since the values carry no tags.
        /// </summary>
        public SerialHierarchicalObjectElement toSerialObject(SerialHierarchicalObjectElement shObject, SerialHierarchicalDocumentWithMetadata shDoc)
        {
            shObject.Write(engineStatsSettings.PseudoRandom);
            shObject.Write(engineStatsSettings.PseudorandomSeed);
            shObject.Write(engineStatsSettings.RandAlgorithm);

            return shObject;
        }

        public void fromSerialObject(SerialHierarchicalObjectElement shObject, SerialHierarchicalDocumentWithMetadata shDoc)
        {
            engineStatsSettings.PseudoRandom = shObject.ReadBoolean();
            engineStatsSettings.PseudorandomSeed = shObject.ReadInt32();
            engineStatsSettings.RandAlgorithm = shObject.ReadBoolean();
        }

        /// <summary>
        /// Restores DEFAULT_RANDOM_SEED without touching the other settings.
        /// </summary>
        public void ResetRandomSeed()
        {
            engineStatsSettings.PseudorandomSeed = DEFAULT_RANDOM_SEED;
        }

        /// <summary>
        /// Ignores any argument that is not a SyntheticJointStatsSettings.
        /// </summary>
        public void copy_settings(object otherObj)
        {
            SyntheticJointStatsSettings other = otherObj as SyntheticJointStatsSettings;

            if (other != null)
            {
                this.engineStatsSettings.SamplingMethod = other.engineStatsSettings.SamplingMethod;
                this.engineStatsSettings.PseudoRandom = other.engineStatsSettings.PseudoRandom;
                this.engineStatsSettings.PseudorandomSeed = other.engineStatsSettings.PseudorandomSeed;
                this.engineStatsSettings.RandAlgorithm = other.engineStatsSettings.RandAlgorithm;
            }
        }
    }
}
