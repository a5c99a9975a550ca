using RFC;

namespace JointBlock_Model
{
    /// <summary>
    /// IBoltOrientationEfficiency is an interface that contains the BoltOrientationEfficiency property
    /// </summary>
    public interface IUseBoltOrientationEfficiency
    {
        /// <summary>
        /// An instantiation of the BoltOrientationEfficiency class
        /// </summary>
        BoltOrientationEfficiency boltOrientationEfficiency { get; }
    }
}
