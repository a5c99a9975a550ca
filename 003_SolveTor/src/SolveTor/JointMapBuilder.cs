/*
 * Builds the pair of lookup tables that describe the model's joints from three sources: joint
 * surface meshes, measured joint sets and synthetic joint sets. FromCurrentState runs one setup
 * step per source, in that fixed order. Each step returns the joint infos grouped by owning node
 * UID, plus a map from generated joint ID to the source's own ID. All three steps also write into
 * one shared dictionary from joint ID to owning node UID and index, so a joint ID produced by a
 * later source overwrites an earlier entry. The results are wrapped in JointMap and JointInfoMap.
 */
using devDept.Geometry;
using JointBlock_Model.Model;
using JointGenerator;
using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Eyeshot.Entities;

namespace SolveTor
{
    public static class JointMapBuilder
    {
        public static (JointMap jointMap, JointInfoMap jointInfoMap) FromCurrentState(
            IEnumerable<JointSurfaceGeometryNode> jointSurfaces,
            IEnumerable<MeasuredJointsNode> measuredJointNodes,
            IEnumerable<SyntheticJointsNode> syntheticJoints,
            JointInfoHelper jointInfoHelper,
            Vector3D globalOffset)
        {
            // Index into Joint ID to both a joint index 
            // and an IGNID parent
            Dictionary<string, (string parentIGNID, int i)> jointID2IGNIDIndex = new Dictionary<string, (string parentIGNID, int i)>();
            // Setup up entity joint mappings
            var (addedJointCollection, addedJointID2CollectionID) = SetupJointSurfaces(jointSurfaces, ref jointID2IGNIDIndex);
            // Setup up measured joint mappins
            var (measureJointCollection, measureJointID2CollectionID) = SetupMeasuredJointMaps(measuredJointNodes, jointInfoHelper, globalOffset, ref jointID2IGNIDIndex);
            // Setup of synthetic joint mappings
            var (syntheticJointCollection, syntheticJointID2CollectionID) = SetupSyntheticJointMaps(syntheticJoints, jointInfoHelper, ref jointID2IGNIDIndex);

            // JointMap gets the three ID maps plus the shared index, while JointInfoMap takes the
            // collections in measured, synthetic, added order, which differs from the setup order.
            var jointMap = new JointMap(addedJointID2CollectionID, measureJointID2CollectionID, syntheticJointID2CollectionID, jointID2IGNIDIndex);
            var jointInfoMap = new JointInfoMap(measureJointCollection, syntheticJointCollection, addedJointCollection);

            return (jointMap, jointInfoMap);
        }

        private static (Dictionary<string, List<JointInfo>> addedJointCollection,
            Dictionary<string, string> removeJointID2CollectionID) SetupJointSurfaces(IEnumerable<JointSurfaceGeometryNode> jointSurfaces,
                ref Dictionary<string, (string parentIGNID, int i)> jointID2IGNIDIndex)
        {
            // ToDictionary throws if two surfaces share a UID, so surface UIDs must be unique.
            var addedJointEntityCollection =
                    jointSurfaces.ToDictionary(j => j.UID, j => j.Entity as Mesh);
            var addedJointEntityID2JointID =
                    jointSurfaces.ToDictionary(j => j.UID, j => j.JointProperty.ID);
            

            var addedJointEntityCollectionMap = new Dictionary<string, string>();

            // The returned keys are used below as surface UIDs, and each must be one of the input
            // UIDs or the lookup into addedJointEntityID2JointID throws KeyNotFoundException.
            Dictionary<string, List<JointInfo>> addedJointCollection =
            JointInfoHelper.GetAddedJointCollection(addedJointEntityCollection, .010 /*10 mm gap threshold*/);

            if (addedJointCollection?.Count > 0)
            {
                foreach (var addedJointKeyValuePair in addedJointCollection)
                {
                    foreach (var jointInfo in addedJointKeyValuePair.Value)
                    {
                        addedJointEntityCollectionMap[jointInfo.JointID] = addedJointEntityID2JointID[addedJointKeyValuePair.Key];
                        // EntityJoints don't have a parentIGN
                        jointID2IGNIDIndex[jointInfo.JointID] = (parentIGNID: addedJointKeyValuePair.Key, 0);
                    }
                }
            }

            // A null collection from the helper becomes an empty dictionary, so callers never
            // receive null.
            return (addedJointCollection ?? new Dictionary<string, List<JointInfo>>(), addedJointEntityCollectionMap);
        }

        private static (Dictionary<string, List<JointInfo>> measureJointCollection, Dictionary<string, string> measureJointID2CollectionID) SetupMeasuredJointMaps(IEnumerable<MeasuredJointsNode> measuredJointNodes,
                JointInfoHelper jointInfoHelper,
                Vector3D globalOffset,
                ref Dictionary<string, (string parentIGNID, int i)> jointID2IGNIDIndex)
        {
            var measuredJointDefinitions = new List<JointDefinition>();
            var measuredJointIDs = new List<string>();

            var measureJointCollection = new Dictionary<string, List<JointInfo>>();
            var measureJointID2CollectionID = new Dictionary<string, string>();

            foreach (var measureJointNode in measuredJointNodes)
            {
                // The two working lists are reused for every node, so they are cleared first; with
                // Count at zero, setting Capacity to the node's joint count just presizes them.
                measuredJointDefinitions.Clear();
                measuredJointIDs.Clear();

                measuredJointDefinitions.Capacity = measureJointNode.measuredJointData.individualMeasuredJoints.Count;
                measuredJointIDs.Capacity = measureJointNode.measuredJointData.individualMeasuredJoints.Count;

                measuredJointDefinitions.AddRange(measureJointNode.GetJointDefinitionList());
                measuredJointIDs.AddRange(measureJointNode.measuredJointData.individualMeasuredJoints.Select(imj => imj.ID).ToList());

                // ToList materialises the joint infos before the next iteration clears the shared
                // lists.
                var measureJointInfoList =
                        jointInfoHelper.GetJointInfoFromMeshList(measureJointNode.CleanEntities.OfType<Mesh>().ToList(), measuredJointDefinitions, JointDefinition.eJointType.JointTypeMeasured).ToList();

                // A node that yields no joints is left out of measureJointCollection entirely,
                // unlike the synthetic step, which adds empty lists.
                if (measureJointInfoList?.Count > 0)
                {
                    measureJointCollection.Add(measureJointNode.UID, measureJointInfoList);

                    // Generated joints and measured IDs are paired by position, so the helper must
                    // return them in the same order as individualMeasuredJoints, and a shorter ID
                    // list throws ArgumentOutOfRangeException. Indices are one-based: a node with
                    // three joints gives indices 1, 2 and 3.
                    for(int j = 0; j < measureJointInfoList.Count; j++)
                    {
                        measureJointID2CollectionID[measureJointInfoList[j].JointID] = measuredJointIDs[j];
                        jointID2IGNIDIndex[measureJointInfoList[j].JointID] = (parentIGNID: measureJointNode.UID, i: j + 1);
                    }

                }
            }

            return (measureJointCollection, measureJointID2CollectionID);
        }

        private static (Dictionary<string, List<JointInfo>> syntheticJointCollection, Dictionary<string, string> syntheticJointID2CollectionID) SetupSyntheticJointMaps(IEnumerable<SyntheticJointsNode> syntheticJoints,
                JointInfoHelper jointInfoHelper, ref Dictionary<string, (string parentIGNID, int i)> jointID2IGNIDIndex)
        {
            var syntheticJointCollection = new Dictionary<string, List<JointInfo>>();
            var syntheticJointID2CollectionID = new Dictionary<string, string>();

            foreach (var syntheticJointNode in syntheticJoints)
            {
                var syntheticJointData = syntheticJointNode?.SyntheticJointData;

                var jointDefinitionList = syntheticJointNode.GetJointDefinitionList();

                //Generate joints from synthetic joints node mesh
                List<JointInfo> syntheticJointInfoList =
                        jointInfoHelper.GetJointInfoFromMeshList(syntheticJointNode.CleanEntities.OfType<Mesh>().ToList(), jointDefinitionList, JointDefinition.eJointType.JointTypeSynthetic).ToList();

                // Dictionary.Add throws if two synthetic nodes share a UID.
                syntheticJointCollection.Add(syntheticJointNode.UID, syntheticJointInfoList);

                // The index counter restarts at 1 for each node, so an index is unique only
                // together with its parent UID.
                int i = 1;
                foreach(var jointInfo in syntheticJointInfoList)
                {
                    // Every joint of a synthetic node maps to the same node-level ID, unlike
                    // measured joints, which map one-to-one.
                    syntheticJointID2CollectionID[jointInfo.JointID] = syntheticJointData.ID;
                    jointID2IGNIDIndex[jointInfo.JointID] = (parentIGNID: syntheticJointNode.UID, i: i++);
                }
            }

            return (syntheticJointCollection, syntheticJointID2CollectionID);
        }
    }
}
