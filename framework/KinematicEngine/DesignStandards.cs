using System.Collections.Generic;
using devDept.Geometry;

namespace KinematicEngine
{
    /// <summary>The quantities a design standard scales; a factor multiplies the value it applies to.</summary>
    public enum eDesignFactor
    {
        SELF_WEIGHT,
        STABILIZING_UNIT_WEIGHT
    }

    public interface IDesignStandards
    {
        double GetFactoredValue(eDesignFactor designFactor, double value);
        Vector3D GetFactoredVector(eDesignFactor designFactor, Vector3D forceVector);
    }

    /// <summary>Partial factors by quantity; a quantity with no factor is left as it is.</summary>
    public class DesignStandards : IDesignStandards
    {
        private readonly Dictionary<eDesignFactor, double> _factors;

        public DesignStandards(Dictionary<eDesignFactor, double> designFactors)
        {
            _factors = designFactors ?? new Dictionary<eDesignFactor, double>();
        }

        public double GetFactoredValue(eDesignFactor designFactor, double value) =>
            _factors.TryGetValue(designFactor, out double f) ? f * value : value;

        public Vector3D GetFactoredVector(eDesignFactor designFactor, Vector3D forceVector) =>
            GetFactoredValue(designFactor, 1.0) * forceVector;
    }
}
