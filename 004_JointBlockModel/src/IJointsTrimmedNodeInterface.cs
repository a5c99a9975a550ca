using System.Collections.Generic;
using RFC;
using CM2Util;
using devDept.Eyeshot.Entities;

namespace JointBlock_Model
{
    /// <summary>
    /// Identifying interface for a trimmed joints node.
    /// </summary>
    public interface IJointsTrimmedNodeInterface
    {
        /// <summary>
        /// Gets the exterior trimming volume property
        /// </summary>
        List<string> trimExternalVolumeIDs { get; }
    }
}
