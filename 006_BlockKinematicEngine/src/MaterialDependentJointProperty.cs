/*
 * Holds joint shear strength properties where the strength model may change with the material of
 * each face. The abstract base keeps an optional map from material id to strength model next to
 * the joint-wide model, and KinematicsJoint.ComputeShearStrength consults it face by face. The
 * base also exposes the water pressure's constant value as a random variable. Each subclass
 * accepts one concrete strength model type and a map of that type, and converts the map into the
 * interface-typed dictionary the base stores. A null map stays null, so every face then uses the
 * default model.
 */
using KinematicEngine;
using KinematicEngine.Statistics;
using System.Collections.Generic;
using System.Linq;
using KinematicEngine.Data;

namespace BlockKinematicEngine
{
    public abstract class MaterialDependentJointProperty : JointShearStrengthProperty<IJointShearStrength, JointWaterPressure>
    {
        /// <summary>
        /// The material map is optional; null leaves every face on the joint-wide model.
        /// </summary>
        public MaterialDependentJointProperty(string id, IJointShearStrength shearStrength, double waviness, JointWaterPressure waterPressure, Dictionary<string, IJointShearStrength> materialID2JointShearStrength = null, StatsMapHandler statsMapHandler = null) : base(id, shearStrength, waviness,  waterPressure, statsMapHandler)
        {
            MaterialID2JointShearStrength = materialID2JointShearStrength;
        }

        /// <summary>
        /// The copy shares the same dictionary instance, not a copy of it, and receives no
        /// StatsMapHandler because none is passed on.
        /// </summary>
        public MaterialDependentJointProperty(MaterialDependentJointProperty jointProperty) 
            : this(jointProperty.PropertyID, jointProperty.ShearStrength, jointProperty.Waviness,  jointProperty.WaterPressure, jointProperty.MaterialID2JointShearStrength)
        {

        }

        /// <summary>
        /// Keys are matched against BlockFace.MaterialID; a material without a key falls back to
        /// ShearStrength.
        /// </summary>
        public Dictionary<string, IJointShearStrength> MaterialID2JointShearStrength { get; protected set; }

        [RandomVariable]
        public double ConstantWaterPressure
        {
            // Reads and writes go straight to the WaterPressure object. A setter here changes that
            // object, so any KinematicsJoint built from this property, which holds the same
            // WaterPressure, sees the new value.
            get => WaterPressure.ConstantWaterPressure;
            set => WaterPressure.ConstantWaterPressure = value;
        }

    }


    /// <summary>
    /// The map is rebuilt with ToDictionary, so later edits to the caller's map are not seen. For
    /// example, {"m1": mc} becomes {"m1": (IJointShearStrength)mc}; the `as` cast always succeeds
    /// because the value type implements the interface.
    /// </summary>
    public class MohrCoulombMaterialDependentJointStrength : MaterialDependentJointProperty
    {
        public MohrCoulombMaterialDependentJointStrength(string propertyID, MohrCoulombStrength shearStrengthModel, double waviness, JointWaterPressure waterPressure, Dictionary<string, MohrCoulombStrength> materialID2JointShearStrength, StatsMapHandler statsMapHandler)  : base(propertyID, shearStrengthModel, waviness, waterPressure, materialID2JointShearStrength?.ToDictionary(s => s.Key, s => s.Value as IJointShearStrength), statsMapHandler)
        {
        }
    }

    /// <summary>
    /// Same conversion as above, for Barton-Bandis models and their per-material map.
    /// </summary>
    public class BartonBandisMaterialDependentJointStrength : MaterialDependentJointProperty
    {
        public BartonBandisMaterialDependentJointStrength(string propertyID, BartonBandisStrength shearStrengthModel, double waviness, JointWaterPressure waterPressure, Dictionary<string, BartonBandisStrength> materialID2JointShearStrength, StatsMapHandler statsMapHandler) : base(propertyID, shearStrengthModel, waviness, waterPressure, materialID2JointShearStrength?.ToDictionary(s => s.Key, s => s.Value as IJointShearStrength), statsMapHandler)
        {
        }
    }

    /// <summary>
    /// Same conversion, for Hoek-Brown models.
    /// </summary>
    public class HoekBrownMaterialDependentJointStrength : MaterialDependentJointProperty
    {
        public HoekBrownMaterialDependentJointStrength(string propertyID, HoekBrownStrength shearStrengthModel, double waviness, JointWaterPressure waterPressure, Dictionary<string, HoekBrownStrength> materialID2JointShearStrength, StatsMapHandler statsMapHandler) : base(propertyID, shearStrengthModel, waviness, waterPressure, materialID2JointShearStrength?.ToDictionary(s => s.Key, s => s.Value as IJointShearStrength), statsMapHandler)
        {
        }
    }

    /// <summary>
    /// Same conversion, for generalized Hoek-Brown models of the Mb kind.
    /// </summary>
    public class GeneralizedHoekBrownMbMaterialDependentJointStrength : MaterialDependentJointProperty
    {
        public GeneralizedHoekBrownMbMaterialDependentJointStrength(string propertyID, GeneralizedHoekBrownMbStrength shearStrengthModel, double waviness, JointWaterPressure waterPressure, Dictionary<string, GeneralizedHoekBrownMbStrength> materialID2JointShearStrength, StatsMapHandler statsMapHandler) : base(propertyID, shearStrengthModel, waviness, waterPressure, materialID2JointShearStrength?.ToDictionary(s => s.Key, s => s.Value as IJointShearStrength), statsMapHandler)
        {
        }
    }

    /// <summary>
    /// Same conversion, for generalized Hoek-Brown models of the GSI kind.
    /// </summary>
    public class GeneralizedHoekBrownGSIMaterialDependentJointStrength : MaterialDependentJointProperty
    {
        public GeneralizedHoekBrownGSIMaterialDependentJointStrength(string propertyID, GeneralizedHoekBrownGSIStrength shearStrengthModel, double waviness, JointWaterPressure waterPressure, Dictionary<string, GeneralizedHoekBrownGSIStrength> materialID2JointShearStrength, StatsMapHandler statsMapHandler) : base(propertyID, shearStrengthModel, waviness, waterPressure, materialID2JointShearStrength?.ToDictionary(s => s.Key, s => s.Value as IJointShearStrength), statsMapHandler)
        {
        }
    }

    /// <summary>
    /// Same conversion, for power-curve models; a null map again yields a null property.
    /// </summary>
    public class PowerCurveMaterialDependentJointStrength : MaterialDependentJointProperty
    {
        public PowerCurveMaterialDependentJointStrength(string propertyID, PowerCurveStrength shearStrengthModel, double waviness, JointWaterPressure waterPressure, Dictionary<string, PowerCurveStrength> materialID2JointShearStrength, StatsMapHandler statsMapHandler) : base(propertyID, shearStrengthModel, waviness, waterPressure, materialID2JointShearStrength?.ToDictionary(s => s.Key, s => s.Value as IJointShearStrength), statsMapHandler)
        {
        }
    }
}
