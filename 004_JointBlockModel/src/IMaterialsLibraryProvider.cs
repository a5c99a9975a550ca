using RFC;
using System.ComponentModel;

namespace JointBlock_Model
{
    /// <summary>
    /// IMaterialsLibraryProvider is an interface that contains the materials library provider
    /// </summary>
    public interface IMaterialsLibraryProvider
    {
        /// <summary>
        /// Contains the Rock IDs of the joint block library
        /// </summary>
        ICollectionView MaterialsLibrary { get; }
    }
}
