using System.Collections.Generic;
using JointGenerator;

namespace SolveTor
{
    /// <summary>
    /// This class is used to map from Modeler's joint IDs (mostly stored in join Property names)
    /// to a list of JointInfo object. The Joint IDs are obtained from the JointMap class created 
    /// from loading a Modeler file. The JointInfos are obtained by evaluating the projects
    /// it is created using the same joint information.
    /// It is used between loading a Modeler file and inserting it into the Modeler outlted project tree
    /// to populate the geometry in the transient project 
    /// </summary>
    public class JointInfoMap
    {
        /// <summary>
        /// The three dictionaries are stored as passed. None of them may be null, because both
        /// lookups go through all three.
        /// </summary>
        public JointInfoMap(Dictionary<string, List<JointInfo>> measuredJointDict, Dictionary<string, List<JointInfo>> syntheticJointDict, Dictionary<string, List<JointInfo>> userJointDict)
        {
            this.measuredJointDict = measuredJointDict;
            this.syntheticJointDict = syntheticJointDict;
            this.userJointDict = userJointDict;
        }

        public Dictionary<string, List<JointInfo>> measuredJointDict { get; private set; }
        public Dictionary<string, List<JointInfo>> syntheticJointDict { get; private set; }
        public Dictionary<string, List<JointInfo>> userJointDict { get; private set; }

        /// <summary>
        /// Yields measured, then synthetic, then user joints, each in dictionary order. Because it
        /// is lazy, changes made to the dictionaries before the loop finishes will be seen.
        /// </summary>
        public IEnumerable<JointInfo> GetJointInfos()
        {
            foreach (var pair in measuredJointDict)
            {
                foreach (var it in pair.Value)
                {
                    yield return it;
                }
            }
            foreach (var pair in syntheticJointDict)
            {
                foreach (var it in pair.Value)
                {
                    yield return it;
                }
            }
            foreach (var pair in userJointDict)
            {
                foreach (var it in pair.Value)
                {
                    yield return it;
                }
            }
        }

        /// <summary>
        /// If the same ID appears under more than one kind, the measured entry wins over synthetic,
        /// and synthetic wins over user. On a miss, jInfos ends as null.
        /// </summary>
        public bool TryGetJointInfos(string jointid, out List<JointInfo> jInfos)
        {
            if (measuredJointDict.TryGetValue(jointid, out jInfos))
                return true;

            if (syntheticJointDict.TryGetValue(jointid, out jInfos))
                return true;

            if (userJointDict.TryGetValue(jointid, out jInfos))
                return true;
            return false;
        }
    }
}
