using System.Collections.Generic;
using RFC;
using CM2Util;
using devDept.Eyeshot.Entities;

namespace JointBlock_Model
{
    /// <summary>
    /// Identifying interface for the Joint Block Model Node.
    /// </summary>
    public interface IJointsNodeInterface
    {
        /// <summary>
        /// Property indicating if the node can generate a mesh from its inputs
        /// </summary>
        bool canGenerateMeshFromInputs { get; }

        /// <summary>
        /// Gets the join data from the node
        /// </summary>
        PropertyData jointsData { get; }

        /// <summary>
        /// Gets a list of meshes that correspond to the joints node disjoint mesh pattern
        /// </summary>
        List<Mesh> JointsNodeDisjointMeshes();
    }
}
