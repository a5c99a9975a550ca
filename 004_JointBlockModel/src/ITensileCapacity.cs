using RFC;

namespace JointBlock_Model

{
    /// <summary>
    /// interface for Tensile Capacity
    /// </summary>
    public interface ITensileCapacity
    {
        /// <summary>
        /// Tensile Capacity
        /// </summary>
        double TensileCapacity { get; set; }
    }
}
