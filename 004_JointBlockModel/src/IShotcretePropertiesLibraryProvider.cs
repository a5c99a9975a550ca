using System.Collections;
using System.Collections.Generic;

namespace JointBlock_Model
{
    /// <summary>
    /// Interface containing the shotcrete properties library within an ActionProvider
    /// </summary>
    public interface IShotcretePropertiesLibraryProvider
    {
        /// <summary>
        /// Returns a list of shotcrete properties that can be manipulated by the user
        /// </summary>
        IEnumerable ShotcretePropertiesLibrary { get; }
    }
}
