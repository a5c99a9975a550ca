/*
 * Translates between engine joint IDs and the rest of the model. Three dictionaries supplied by
 * the caller map engine joint IDs to property library IDs for added-surface, measured and
 * synthetic joints. GetModelerJointIDFromEngineID searches them in that order. jointID2IGNIDIndex
 * maps joint info IDs to a (node UID, index) pair. One constructor takes it ready-made; the other
 * builds it by re-evaluating the geometry nodes and pairing the joints it finds, in order, with
 * the given ID lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using RFC;
using JointGenerator;
using JointBlock_Model.Model;
using JointBlock_Model;
using devDept.Eyeshot.Entities;

namespace SolveTor
{
    /// <summary>
    /// This class is used when importing a file from Modeler
    /// to map back the joint ID in the Engine to the 
    /// corresponding PropertyLibrary ID and
    /// Also to map Engine joint ID to the IGN (Joint surface) ID and 
    /// the jointID within the Joint/surface
    /// It is created separately when opending a Modeler file,
    /// but before the project is created. We need it to populate 
    /// the created project in the correct StagingState.
    /// </summary>
    public class JointMap
    {
        /// <summary>
        /// Maps engine joint ID to property library ID for joints on added surfaces; the next two
        /// do the same for measured and synthetic joints. Both constructors replace these initial
        /// instances with the caller's dictionaries.
        /// </summary>
        public Dictionary<string, string> jointEngineIDToAddedSurfaceJointPropID { get; private set; } = new Dictionary<string, string>();
        public Dictionary<string, string> jointEngineIDToMeasuredJointPropID { get; private set; } = new Dictionary<string, string>();
        public Dictionary<string, string> jointEngineIDToSyntheticJointPropID { get; private set; } = new Dictionary<string, string>();
  
        /// <summary>
        /// Maps joint info ID to (geometry node UID, index). CreateJointID2IGNIDIndex stores index
        /// 0 for added-surface joints and a 1-based position within the node for measured and
        /// synthetic joints.
        /// </summary>
        public Dictionary<string, (string, int)> jointID2IGNIDIndex { get; private set; } = new Dictionary<string, (string, int)>();

        /// <summary>
        /// Keeps the four dictionaries by reference. GetModelerJointIDFromEngineID calls
        /// TryGetValue on the first three directly, so none of them may be null when it is called.
        /// </summary>
        public JointMap(
             Dictionary<string, string> jointEngineIDToAddedSurfaceJointPropID,
             Dictionary<string, string> jointEngineIDToMeasuredJointPropID,
             Dictionary<string, string> jointEngineIDToSyntheticJointPropID,
             Dictionary<string, (string, int)> jointID2IGNIDIndex
            )
        {
            this.jointEngineIDToAddedSurfaceJointPropID = jointEngineIDToAddedSurfaceJointPropID;
            this.jointEngineIDToMeasuredJointPropID = jointEngineIDToMeasuredJointPropID;
            this.jointEngineIDToSyntheticJointPropID = jointEngineIDToSyntheticJointPropID;
            this.jointID2IGNIDIndex = jointID2IGNIDIndex;
           
        }

        public JointMap(
            Dictionary<string, string> jointEngineIDToAddedSurfaceJointPropID,
            Dictionary<string, string> jointEngineIDToMeasuredJointPropID,
            Dictionary<string, string> jointEngineIDToSyntheticJointPropID,
            IEnumerable<JointSurfaceGeometryNode> jointSurfaces,
            IEnumerable<MeasuredJointsNode> measuredJointNodes,
            IEnumerable<SyntheticJointsNode> syntheticJoints,
            List<string> jointSurfaceInfoIDs,
            List<string> measuredJointInfoIDs,
            List<string> syntheticJointInfoIDs,
            JointInfoHelper jointInfoHelper
            ) 
        {
            this.jointEngineIDToAddedSurfaceJointPropID = jointEngineIDToAddedSurfaceJointPropID;
            this.jointEngineIDToMeasuredJointPropID = jointEngineIDToMeasuredJointPropID;
            this.jointEngineIDToSyntheticJointPropID = jointEngineIDToSyntheticJointPropID;
         
            CreateJointID2IGNIDIndex(jointSurfaces, measuredJointNodes, syntheticJoints, jointSurfaceInfoIDs, measuredJointInfoIDs, syntheticJointInfoIDs, jointInfoHelper);
         
        }

        /// <summary>
        /// An ID found in several dictionaries resolves to the added-surface entry first, then the
        /// measured one. When no dictionary has it, TryGetValue leaves ret null and that null is
        /// returned.
        /// </summary>
        public string GetModelerJointIDFromEngineID(string engineID)
        {
            string ret;
            if (jointEngineIDToAddedSurfaceJointPropID.TryGetValue(engineID, out ret))
                return ret;

            if (jointEngineIDToMeasuredJointPropID.TryGetValue(engineID, out ret))
                return ret;

            jointEngineIDToSyntheticJointPropID.TryGetValue(engineID, out ret);

            return ret;
        }

        /// <summary>
        /// Each ID list is consumed from its start, one ID per joint found, in the order the nodes
        /// and their joints are enumerated; jid restarts for each joint kind. Once a list runs out,
        /// the remaining joints get no entry, and surplus IDs stay unmapped.
        /// </summary>
        private void CreateJointID2IGNIDIndex(
           IEnumerable<JointSurfaceGeometryNode> jointSurfaces,
           IEnumerable<MeasuredJointsNode> measuredJointNodes,
           IEnumerable<SyntheticJointsNode> syntheticJoints,
           List<string> jointSurfaceInfoIDs, List<string> measuredJointInfoIDs, List<string> syntheticJointInfoIDs,
           JointInfoHelper jointInfoHelper
            )
        {
            jointID2IGNIDIndex.Clear();

            // Added joints
            int jid = 0;
            // Keys the meshes by node UID, so duplicate UIDs make ToDictionary throw; an entity
            // that is not a Mesh is passed as null.
            var addedJointDict = JointInfoHelper.GetAddedJointCollection(
                jointSurfaces.ToDictionary(j => j.UID, j=>j.Entity as Mesh), 0.01);
            if (addedJointDict?.Count > 0 && jointSurfaceInfoIDs!=null)
            {
                foreach (var pair in addedJointDict)
                {
                    for (int i = 0; i < pair.Value.Count; i++)
                    {
                        if (jid >= jointSurfaceInfoIDs.Count)
                            break;
                        // All joints from one added surface share that surface's key and index 0.
                        // With IDs [a, b, c] and surfaces S1 and S2 holding two joints each, a and
                        // b map to (S1, 0), c maps to (S2, 0), and S2's second joint gets nothing.
                        jointID2IGNIDIndex[jointSurfaceInfoIDs[jid++]] = (pair.Key, 0);
                    }
                }
            }

            // Measured joints
            jid = 0;
            if (measuredJointInfoIDs != null)
            {
                List<JointDefinition> jointDefList = new List<JointDefinition>();
                foreach (var n in measuredJointNodes)
                {
                    if (n?.measuredJointData?.individualMeasuredJoints == null)
                        break;

                    // The list is reused across nodes, so it is cleared before each node's
                    // definitions are added.
                    jointDefList.Clear();
                    jointDefList.Capacity = n.measuredJointData.individualMeasuredJoints.Count;

                    jointDefList.AddRange(n.GetJointDefinitionList());

                    var mlist = n.CleanEntities.OfType<Mesh>().ToList();
                    // Only the count of the result is used. The stored index is the joint's
                    // 1-based position in it, while jid keeps running across nodes: IDs [a, b] and
                    // a node with three joints give a→(UID, 1) and b→(UID, 2).
                    var jcnt = jointInfoHelper.GetJointInfoFromMeshList(mlist, jointDefList, JointDefinition.eJointType.JointTypeMeasured);
                    for (int i = 0; i < jcnt.Count; i++)
                    {
                        if (jid >= measuredJointInfoIDs.Count)
                            break;
                        jointID2IGNIDIndex[measuredJointInfoIDs[jid++]] = (n.UID, i + 1);
                    }
                }
            }

            // synthetic joints:
            jid = 0;
            if (syntheticJointInfoIDs != null)
            {
                foreach (var n in syntheticJoints)
                {
                    // Shouldn't ever be more than just one synthetic joint but just in case.
                    if (n == null)
                        return;
                    var thisJointList = n.GetJointDefinitionList().ToList();
                    var mlist = n.CleanEntities.OfType<Mesh>().ToList();
                    var jcnt = jointInfoHelper.GetJointInfoFromMeshList(mlist, thisJointList, JointDefinition.eJointType.JointTypeSynthetic);
                    for (int i = 0; i < jcnt.Count; i++)
                    {
                        if (jid >= syntheticJointInfoIDs.Count)
                            break;
                        jointID2IGNIDIndex[syntheticJointInfoIDs[jid++]] = (n.UID, i + 1);
                    }
                }
            }
        }
    }
}
