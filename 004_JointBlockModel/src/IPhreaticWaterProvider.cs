using RFC;
using System.Collections.Generic;


namespace JointBlock_Model
{
    /// <summary>
    /// The provider of the phreatic water surfaces in the JointBlock_Model
    /// </summary>
    public interface IPhreaticWaterProvider
    {
        /// <summary>
        /// Provides a listing of the Water Libraries
        /// </summary>
        List<PhreaticCondition> getPhreaticWaterSurfaceProperties();


        /// <summary>
        /// Provides a listing of water grids
        /// </summary>
        List<PhreaticCondition> getWaterGridsProperties();
    }
}
