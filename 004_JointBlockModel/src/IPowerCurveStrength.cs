using RFC;

namespace JointBlock_Model
{
    /// <summary>
    /// Power-curve joint shear strength defined by the four coefficients PC_a to PC_d.
    /// </summary>
    public interface IPowerCurveStrength : Istrength
    {
        /// <summary>
        /// PowerCurve_a
        /// </summary>
        double PC_a { get; }
        /// <summary>
        /// PowerCurve b
        /// </summary>
        double PC_b { get; }
        /// <summary>
        /// PowerCurve c
        /// </summary>
        double PC_c { get; }
        /// <summary>
        /// PowerCurve d
        /// </summary>
        double PC_d { get; }

    }
}
