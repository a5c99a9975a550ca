using System;
using System.Collections.Generic;
using RFC;


namespace JointBlock_Model
{
    /// <summary>
    /// IJointStrength is an interface that defines the properties of an anisotropic joint surface.
    /// </summary>
    public interface IJointStrength : IRFCStatsProperty
    {
        /// <summary>
        /// Property ID for use in ANN properties
        /// </summary>
        string PropID { get; }
        /// <summary>
        /// The Option Type for Joint Shear Strength
        /// </summary>
        JointStrengthType StrengthType { get; }

        /// <summary>
        /// instance of shear strength model
        /// </summary>
        /// <returns></returns>
        Istrength GetJointStrength();

        /// <summary>
        /// Material dependent shear strengths of the joint property
        /// </summary>
        List<MaterialDependentShearStrength> materialDependentShearStrengths { get; }

        /// <summary>
        /// The joint property water pressure
        /// </summary>
        double WaterPressure { get; }

        /// <summary>
        /// Waviness factor used for scaling shear strength
        /// </summary>
        double Waviness { get; }



        /// <summary>
        /// Water pressure determination method
        /// </summary>
        GroundwaterSettings.JointWaterPressureMethod WaterPressureMethod { get; }

        /// <summary>
        /// Water surface ID from the phreatic water surface library
        /// </summary>
        /// 
        string WaterSurfaceID { get; }

        /// <summary>
        /// Water grid material ID from the water grid library
        /// </summary>
        string WaterGridID { get; }
    }
}
