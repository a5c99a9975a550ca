using System;
using devDept.Geometry;

namespace KinematicEngine
{
    public enum eWaterPressureMethod
    {
        UserProvidedNormalForce,
        ConstantWaterPressureNormalForce,
        GroundwaterSurface,
        WaterPressureGrid,
        MaterialDependent
    }

    /// <summary>A joint strength model: shear strength (stress) at a normal stress.</summary>
    public interface IJointShearStrength
    {
        double ComputeShearStrength(double normalStress);
    }

    /// <summary>How water pressure on a joint is found (marker for the joint property's water type).</summary>
    public interface IJointWaterPressure
    {
    }

    public interface IMaterialProperty
    {
        string PropertyID { get; }
        double UnitWeight { get; }
    }

    /// <summary>A joint face of a block seen from the block: its ID and unit normal pointing into the block.</summary>
    public interface IJointNormal
    {
        string JointID { get; }
        Vector3D InwardNormal { get; }
    }

    public interface IJointForNormalForceComp : IJointNormal
    {
        double Area { get; }
    }

    public interface IJointForShearComp<TFace, TJointProperty, TShearStrength> : IJointForNormalForceComp
    {
        /// <summary>Shear strength (stress) at the normal stress.</summary>
        double ComputeShearStrength(double normalStress, IDesignStandards designStandards);
        double ComputeWavinessStrength(double normalStress, IDesignStandards designStandards);
        bool RecordShearStrengthResults(double normal_force, double shear_strength, double waviness_strength);
    }

    public interface IJointForSuppPressComp<TFace, TJointProperty, TShearStrength> : IJointForShearComp<TFace, TJointProperty, TShearStrength>
    {
        /// <summary>The force of a pressure of the given magnitude on the joint's exposed faces.</summary>
        Vector3D ComputeSupportPressureForceVector(double supportPressureMagnitude);
    }

    /// <summary>A joint whose faces take water pressure (the block's force computation reads the joint directly).</summary>
    public interface IJointForWaterComp<TFace, TWaterPressure>
    {
    }

    public class KinematicEngineException : Exception
    {
        public KinematicEngineException(string message) : base(message) { }
    }
}
