namespace JointBlock_Model
{
    /// <summary>
    /// interface for Shear Capacity
    /// </summary>
    public interface IShearBolt
    {
        /// <summary>
        /// Shear Capacity
        /// </summary>
        double ShearCapacity { get; set; }

        /// <summary>
        /// Indicates if the shear capacity is used
        /// </summary>
        bool UseShearCapacity { get; set; }
    }
}
