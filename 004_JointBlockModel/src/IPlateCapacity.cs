using RFC;

namespace JointBlock_Model

{
    /// <summary>
    /// interface for Plate Capacity
    /// </summary>
    public interface IPlateCapacity
    {
        /// <summary>
        /// Plate capacity
        /// </summary>
        double PlateCapacity { get; set; }
    }
}
