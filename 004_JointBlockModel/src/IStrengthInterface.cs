/*
 * Read-only views of the parameters for the Barton-Bandis, Hoek-Brown and generalized Hoek-Brown
 * strength criteria, each extending Istrength. The generalized form also exposes how it was
 * defined and hands out its GSI inputs as a separate object through GetGsiParameters.
 */
using RFC;



namespace JointBlock_Model
{
    public interface IBartonBandisStrength : Istrength
    {
        double Jrc { get; }
        double Jcs { get; }
        double Phir { get; }
    }

    public interface IGSIParameters
    {
        double IntactRockConstantMI { get; }
        double GSI { get; }
        double DisturbanceFactorD { get; }
    }

    public interface IGeneralizedHoekBrownStrength : Istrength
    {
        GeneralizedHoekBrownStrength.eGHBDefineType defineType { get; }

        double IntactCompressiveStrength { get; }
        double MbParameter { get; }
        double SParameter { get; }
        double AParameter { get; }

        IGSIParameters GetGsiParameters();
    }

    public interface IHoekBrownStrength : Istrength
    {
        double IntactCompressiveStrength { get; }
        double MbParameter { get; }
        double SParameter { get; }
    }
}
