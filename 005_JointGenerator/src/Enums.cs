/*
 * Choices for drawing joint samples and for measuring the spacing between joints.
 */
namespace JointGenerator
{
    public enum eSamplingMethod
    {
        LatinHyperCube = 0,
        MonteCarlo = 1,
    }
    public enum eSpacingType
    {
        Apparent = 0,
        True = 1,
    }
}
