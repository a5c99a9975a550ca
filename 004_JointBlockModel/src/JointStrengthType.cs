/*
 * Lists the joint shear strength models, each tagged with a display description and a file label.
 */
using RFC;

namespace JointBlock_Model
{
    /// <summary>
    /// The shear strength models available for a joint
    /// </summary>
    public enum JointStrengthType
    {
        /// <summary>
        /// The explicit values fix each model's integer, from zero for Mohr-Coulomb up to four.
        /// </summary>
        [DescriptionWithFileLabel("Mohr-Coulomb", "MohrCoulomb")]
        MOHR_COULOMB = 0,
        [DescriptionWithFileLabel("Barton-Bandis", "BartonBandis")]
        BARTON_BANDIS = 1,
        [DescriptionWithFileLabel("Hoek-Brown", "HoekBrown")]
        HOEK_BROWN = 2,
        [DescriptionWithFileLabel("Generalized Hoek-Brown", "GeneralizedHoekBrown")]
        GENERALIZED_HOEK_BROWN = 3,
        [DescriptionWithFileLabel("Power Curve", "PowerCurve")]
        POWER_CURVE = 4,
    }
}
