/*
 * Holds the joint meshes left after cropping a parent synthetic joints node, together with the
 * bookkeeping that ties each surviving mesh back to its parent joint. The main constructor takes
 * the cropped meshes in parent order, where a null entry marks a parent joint with nothing left.
 * In one pass it builds the child-to-parent map, the definition list and the engine-to-modeler ID
 * map. It also keeps the subset of the given trim volume IDs that name external Geology volumes of
 * the graph.
 */
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Eyeshot.Translators;
using devDept.Geometry;
using devDept.Graphics;
using Rocscience.RTree;
using RFC;
using RFC.StageFactors;
using SurfaceReconstruction;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using JointGenerator;

namespace JointBlock_Model.Model
{
    /// <summary>
    /// This GeometryNode stores the Cropped Joints Meshes - i.e. results from
    /// performing geometric operations on JointsNode meshes and crop volumes,
    /// as well as potentially other SyntheticJointNodeMeshes, see
    /// JointsOperationNode.performOperation
    /// </summary>
    public class SyntheticJointsTrimNode : SyntheticJointsBase, JointBlock_Model.IJointsTrimmedNodeInterface
    {
        #region Serial IO Label

        new public const string NodeFileLabel = "SyntheticTrimJointsNode";
        public const string CHILD_TO_PARENT_JOINT_ID = "CHILD_TO_PARENT_JOINT_ID";
        public const string EXTERNAL_TRIM_VOLUME_IDS = "EXTERNAL_TRIM_VOLUME_IDS";

        #endregion Serial IO Label

        #region Trimming Members

        /// <summary>
        /// Keys are 1-based positions among the surviving meshes; values are 1-based positions in
        /// the parent's joint list.
        /// </summary>
        public Dictionary<int, int> childToParentJointID = new Dictionary<int, int>();

        /// <summary>
        /// Holds only IDs that passed the Geology filter in the constructor, or the list
        /// SetExternalTrimVolumeIDs last supplied.
        /// </summary>
        public List<string> trimExternalVolumeIDs { get; private set; } = new List<string>();

        #endregion Trimming Members

        #region Constructors
        
        public SyntheticJointsTrimNode(string uid, string name, SyntheticJointParameters parameters,
            CAD3DGraph graph, bool initializeLater, List<Mesh> croppedJoints, SyntheticJointsBase jointNode, IEnumerable<string> trimVolumesIDs)
            : base(uid, name, parameters, graph, initializeLater)
        {
            FileLabel = NodeFileLabel;

            // IDs keep their given order; an ID listed twice is added twice, and IDs not among the
            // graph's external volume leaves with role Geology are dropped.
            var trimVolIDs = graph.getExternalVolumeLeaves()
                .Where(gn => gn.Role == "Geology")
                .Select(x => x.UID).ToHashSet();

            foreach (var volumeID in trimVolumesIDs)
                if (trimVolIDs.Contains(volumeID))
                    trimExternalVolumeIDs.Add(volumeID);

            var jointEntities = new List<Entity>();
            {
                // The parent counter advances for every entry, the overall counter only for
                // non-null meshes. Example: [a, null, c] gives childToParentJointID {1→1, 2→3},
                // takes the parent definitions at positions 1 and 3, and maps their engine joint
                // IDs to modeler IDs 1 and 2.
                var numParentJointEntities = 1;
                var numOverallJointEntities = 1;
                foreach (var mesh in croppedJoints)
                {
                    if (mesh != null)
                    {
                        childToParentJointID.Add(numOverallJointEntities, numParentJointEntities);
                        jointEntities.Add(mesh);
                        jointDefinitionList.Add(jointNode.GetJointDefinition(numParentJointEntities));
                        engineJointIDtoModelerID[jointNode.GetJointDefinition(numParentJointEntities).JointID] =
                            numOverallJointEntities;
                        numOverallJointEntities++;
                    }

                    numParentJointEntities++;
                }
            }

            setCleanEntityList(jointEntities, true, true);
            updateOriginalEntityFromClean(false);
        }

        /// <summary>
        /// Creates the node with no parameters, meshes or trim volumes, so its maps and lists stay
        /// empty.
        /// </summary>
        public SyntheticJointsTrimNode(string uid, string name, CAD3DGraph graph, bool initializeLater)
            : base(uid, name, null, graph, initializeLater)
        {
            FileLabel = NodeFileLabel;
        }

        #endregion Constructors

        #region Nearfield-Farfield Assignment

        /// <summary>
        /// Clears the current list and then adopts the caller's list itself. Later changes the
        /// caller makes to that list are seen by this node, and a list obtained earlier from
        /// trimExternalVolumeIDs ends up empty.
        /// </summary>
        public void SetExternalTrimVolumeIDs(List<string> trimVolumeIDs)
        {
            this.trimExternalVolumeIDs.Clear();
            this.trimExternalVolumeIDs = trimVolumeIDs;
        }

        #endregion
    }
}
