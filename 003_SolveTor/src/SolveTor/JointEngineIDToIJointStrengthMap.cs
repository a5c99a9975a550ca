using JointBlock_Model;
using JointBlock_Model.Model;
using JointGenerator;
using RFC;
using SolveTor.IO;
using System.Collections.Generic;
using System.Linq;

namespace SolveTor
{
    /// <summary>
    /// Used for checking interaction with shear surface info.
    /// Given the interaction engine joint ID, provide the associated shear surface information
    /// </summary>
    public class JointEngineIDToIJointStrengthMap
    {
        /// <summary>
        /// Kept so that, at lookup time, a measured joint can be resolved through its parent's
        /// shear option and library references.
        /// </summary>
        private readonly IEnumerable<PropertyData> props;
        // As an artifact of putting the Modeler code together with the persistence, I need to
        // distinguish between measured and other types of joints. That is probably not necessary.
        // Had I done this differently, we would not need two dictionaries
        private readonly Dictionary<string, MeasuredJointData.IndividualMeasuredJoint> engineJointIDToIndividualMeasuredJointData = new Dictionary<string, MeasuredJointData.IndividualMeasuredJoint>();
        private readonly Dictionary<string, SyntheticJointData> engineJointIDToSyntheticJointData = new Dictionary<string, SyntheticJointData>();
        private readonly Dictionary<string, JointData> engineJointIDToJointData = new Dictionary<string, JointData>();

        /// <summary>
        /// This is a one stop to create 3 Dictionaries mapping the Engune JointID to the corresponding data
        /// </summary>
        /// <param name="jointMap">a map grom engine id to modeler property name</param>
        /// <param name="props">the property library from wich to extract the data</param>
        public JointEngineIDToIJointStrengthMap(JointMap jointMap, IEnumerable<PropertyData> props)
        {
            // Only the first MeasuredJointData in the library is used; any later ones are ignored.
            this.props = props;

            // Let's grab and analyse measured joint info first
            if (props.Where(x => x is MeasuredJointData).FirstOrDefault() is MeasuredJointData mdata)
            {
                if (jointMap.jointEngineIDToMeasuredJointPropID?.Keys.Count > 0)
                {
                    var dict = new Dictionary<string, MeasuredJointData.IndividualMeasuredJoint>();
                    foreach (var mj in mdata.individualMeasuredJoints)
                    {
                        // Add throws if two individual joints share an ID.
                        dict.Add(mj.ID, mj);
                    }
                    foreach (var key in jointMap.jointEngineIDToMeasuredJointPropID.Keys)
                    {
                        string val = jointMap.jointEngineIDToMeasuredJointPropID[key];
                        // Engine IDs whose property ID matches no individual joint are left out,
                        // so a later lookup of them returns null.
                        if (dict.TryGetValue(val, out var mjpointdata))
                        {
                            engineJointIDToIndividualMeasuredJointData[key] = mjpointdata;
                        }
                    }
                }
            }

            if (jointMap.jointEngineIDToSyntheticJointPropID?.Count > 0)
            {
                foreach (string key in jointMap.jointEngineIDToSyntheticJointPropID.Keys)
                {
                    string val = jointMap.jointEngineIDToSyntheticJointPropID[key];

                    // If no synthetic property has that ID, null is stored. The lookup method then
                    // hands back null through sjdata?.
                    engineJointIDToSyntheticJointData[key] = props.Where(x => x is SyntheticJointData && x.ID == val).FirstOrDefault() as JointBlock_Model.SyntheticJointData;
                }
            }
            if (jointMap.jointEngineIDToAddedSurfaceJointPropID?.Count > 0)
            {
                foreach (string key in jointMap.jointEngineIDToAddedSurfaceJointPropID.Keys)
                {
                    string val = jointMap.jointEngineIDToAddedSurfaceJointPropID[key];
                    // A missing property is stored as null, which the lookup later returns
                    // unchanged.
                    engineJointIDToJointData[key] = props.Where(x => x is JointData && x.ID == val).FirstOrDefault() as JointData;
                }
            }
        }

        /// <summary>
        /// Given the interaction jounct id, retturn the associated shear surface info
        /// if it was found. Returns null otherwise.
        /// </summary>
        /// <param name="engine_joint_id"></param>
        /// <returns></returns>
        public JointBlock_Model.IJointStrength JointIDToIJointStrength(string engine_joint_id)
        {
            if (engineJointIDToIndividualMeasuredJointData.TryGetValue(engine_joint_id, out var mdata))
            {
                // The parent is found again at lookup time, so the current shear option decides
                // the answer rather than the state when the map was built.
                var parent = props.Where(x => x is MeasuredJointData).FirstOrDefault() as MeasuredJointData;
                if (parent != null)
                {
                    // if parent uses individual options this occurs
                    if (parent.shearModelOption == MeasuredJointData.ShearModelOption.USE_SHEAR_MODEL)
                    {
                        return mdata;
                    }
                    // else the surface property in the individual is pointing to a library joint
                    else
                    {
                        // Returns null if the referenced ID is missing or is not a JointData.
                        return props.Where(x => x.ID == mdata.JointPropID).FirstOrDefault() as JointData;
                    }
                }
            }
            else if (engineJointIDToSyntheticJointData.TryGetValue(engine_joint_id, out var sjdata))
            {
                // A synthetic joint's strength comes from its JointProperty, not from the
                // synthetic data object itself.
                return sjdata?.JointProperty;
            }
            else if (engineJointIDToJointData.TryGetValue(engine_joint_id, out var jdata))
            {
                return jdata;
            }
            return null;
        }
    }

}
