using RFC;


namespace JointBlock_Model
{
    /// <summary>
    /// IMohrCoulombStrength (inherits Istrength) is an interface that defines the shear strength as Mohr-Coulomb
    /// </summary>
    public interface IMohrCoulombStrength : Istrength
    {
        /// <summary>
        /// Cohesion
        /// </summary>
        double Cohesion { get; }

        /// <summary>
        /// Phi
        /// </summary>
        double Phi { get; }

    }
}
