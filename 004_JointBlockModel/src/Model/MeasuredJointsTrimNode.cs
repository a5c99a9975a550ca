using devDept.Eyeshot.Entities;
using devDept.Geometry;
using RFC;
using System;
using System.Collections.Generic;
using System.Linq;

namespace JointBlock_Model.Model
{
    /// <summary>
    /// Node that stores all the measured joint information in the Cropping State
    /// </summary>
    public class MeasuredJointsTrimNode : MeasuredJointsBase, JointBlock_Model.IJointsTrimmedNodeInterface
    {
        public const string NodeFileLabel = "MeasuredJointsTrimNode";
        /// <summary>
        /// Key used to serialize the hashcode of the joint to its identifier 
        /// </summary>
        public const string CHILD_TO_PARENT_JOINT_ID = "CHILD_TO_PARENT_JOINT_ID";
        /// <summary>
        /// Key used to serialize the list of volumes which a joint mesh intersects 
        /// </summary>
        public const string EXTERNAL_TRIM_VOLUME_IDS = "EXTERNAL_TRIM_VOLUME_IDS";
        /// <summary>
        /// Key used to serialize the meshes that join the faces of one external volume with another 
        /// </summary>
        public const string NON_EXTERNAL_TRIM_VOLUME_MESHES = "NON_EXTERNAL_TRIM_VOLUME_MESHES";

        /// <summary> Map child joint ids to parent joint ids. The child joint ids applies to cropped joint meshes, and the parent joint id applies to uncut joints in measured joint node</summary>
        public Dictionary<int, int> childToParentJointID = new Dictionary<int, int>();

        /// <summary>
        /// List of uids that are cropped by external volume
        /// </summary>
        public List<string> trimExternalVolumeIDs { get; private set; } = new List<string>();

        /// <summary>
        /// Constructor for making trim node
        /// </summary>
        /// <param name="uid">Unique identifier for class</param>
        /// <param name="name">Name of the node</param>
        /// <param name="graph">Joint Block graph</param>
        /// <param name="initializeLater">A boolean value to see if the node should be initialized later</param>
        /// <param name="croppedJoints">List containing the meshes after cropping</param>
        /// <param name="jointNode">Measured Joint Node</param>
        /// <param name="trimVolumesIDs">Volume whose faces have been cropped</param>
        public MeasuredJointsTrimNode(string uid, string name, CAD3DGraph graph, bool initializeLater, List<Mesh> croppedJoints, MeasuredJointsBase jointNode, IEnumerable<String> trimVolumesIDs)
            :base(uid, name, graph, initializeLater)
        {
            this.FileLabel = NodeFileLabel;
            // Only external volume leaves with the "Geology" role count as external trim volumes.
            HashSet<string> externalVolumeIDs = graph.getExternalVolumeLeaves().Where(gn => gn.Role == "Geology").Select(x => x.UID).ToHashSet();

            foreach(string uids in trimVolumesIDs)
            {
                if(externalVolumeIDs.Contains(uids))
                    trimExternalVolumeIDs.Add(uids);
            }

            List<Mesh> cleanList = new List<Mesh>();
            int index = 1;
            // For mapping joints in these nodes
            for (int i = 1; i <= croppedJoints.Count; i++)
            {
                Mesh m = croppedJoints[i - 1];
                if (m != null)
                {
                    // Fails on duplicate keys, so this constructor expects a new node with empty
                    // maps.
                    jointDefinitionList.Add(jointNode.GetJointDefinition(i));
                    this.childToParentJointID.Add(index, i);
                    cleanList.Add(m);

                    bool isFound;
                    // isFound is ignored; the stored value is whatever the parent returns when the
                    // ID is missing.
                    jointIDToIndividualMeasuredID[index] = jointNode.GetIndividualMeasuredID(i, out isFound);
                    jointIDToJointPropertyID[index] = jointNode.GetJointPropertyID(i);

                    index++;
                }
            }

            // Set the entities
            
            this.setCleanEntityList(cleanList, true);
            this.updateOriginalEntityFromClean();
        }

        public MeasuredJointsTrimNode(string uid, string name, CAD3DGraph graph, bool initializeLater)
            :base(uid, name, graph, initializeLater)
        {
            this.FileLabel = NodeFileLabel;
        }

        /// <summary>
        /// Replace the list of uids that are cropped by external volume
        /// </summary>
        /// <param name="trimVolumeIDs">New list of external volume uids</param>
        public void SetExternalTrimVolumeIDs(List<string> trimVolumeIDs)
        {
            // Clears the old list before swapping references, so anyone holding the old list sees
            // it empty; the new list is held by reference, not copied.
            trimExternalVolumeIDs.Clear();
            trimExternalVolumeIDs = trimVolumeIDs;
        }
    }
}
