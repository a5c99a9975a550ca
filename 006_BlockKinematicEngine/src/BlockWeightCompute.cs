/*
 * Sums the factored weight and the raw volume of a block's subvolumes, with each unit weight
 * looked up by its subvolume's material ID.
 */
using System.Collections.Generic;
using BlockGenerator;
using KinematicEngine;

namespace BlockKinematicEngine
{
    public static class BlockWeightCompute
    {
        public static double ComputeWeight<T>(out double volume, List<Subvolume> subvolumes, Dictionary<string, T> materialPropertyID2MaterialProperties,
            DesignStandards designStandards) 
            where T : IMaterialProperty
        {
            double weight = 0;
            volume = 0;
            foreach (var subvolume in subvolumes)
            {
                // A MaterialID missing from the dictionary throws KeyNotFoundException. Each unit
                // weight is factored as a stabilizing unit weight before it is multiplied by
                // volume.
                var unitWeight = materialPropertyID2MaterialProperties[subvolume.MaterialID].UnitWeight;
                unitWeight = designStandards.GetFactoredValue(eDesignFactor.STABILIZING_UNIT_WEIGHT, unitWeight);
                weight += subvolume.Volume * unitWeight;
                volume += subvolume.Volume;
            }

            // The total is factored again as self weight, while the volume returned through the
            // out parameter stays unfactored.
            weight = designStandards.GetFactoredValue(eDesignFactor.SELF_WEIGHT, weight);
            return weight;


        }
    }
}
