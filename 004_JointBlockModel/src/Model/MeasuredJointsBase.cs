/*
 * Base for joints nodes made of many measured joint meshes, one per clean entity, with per-joint
 * bookkeeping keyed by a 1-based joint ID. The bookkeeping covers property ID, individual measured
 * ID and mesh, plus a reverse map from mesh hash code to joint ID and an ordered list of joint
 * definitions. The latest property given to any apply override is stored and read back as
 * MeasuredJointData. PropagateDictionaryChangesToChildNodes copies this bookkeeping down a chain
 * of MeasuredJointsTrimNode descendants using each trim node's child-to-parent joint ID map, then
 * raises that trim node's change event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Eyeshot.Entities;
using JointGenerator;
using RFC;

namespace JointBlock_Model.Model
{
    public abstract class MeasuredJointsBase : GeometryNode, IJointsNodeInterface, IAmRequiredImmediately
    {
        private PropertyData _property;
        public bool canGenerateMeshFromInputs { get; protected set; }

        PropertyData IJointsNodeInterface.jointsData => measuredJointData;

        /// <summary>
        /// Returns a new list of all clean entities. Each one must be a Mesh, because Cast throws
        /// otherwise.
        /// </summary>
        public List<Mesh> JointsNodeDisjointMeshes()
        {
            List<Mesh> jointsNodeDisjointMeshes = new List<Mesh>();
            List<Mesh> cleanMeshes = this.CleanEntities.Cast<Mesh>().ToList();
            if (cleanMeshes != null && cleanMeshes.Any())
            {
                jointsNodeDisjointMeshes.AddRange(cleanMeshes);
            }
            return jointsNodeDisjointMeshes;
        }

        /// <summary>
        /// Joint IDs start at 1, and the definition list is positional, so joint ID n lives at
        /// index n-1.
        /// </summary>
        protected Dictionary<int, string> jointIDToJointPropertyID { get; set; } = new Dictionary<int, string>();
        protected Dictionary<int, string> jointIDToIndividualMeasuredID { get; set; } = new Dictionary<int, string>();
        protected Dictionary<int, Mesh> jointIDToMesh { get; set; } = new Dictionary<int, Mesh>();
        /// <summary>
        /// Keyed by Mesh.GetHashCode, so a lookup finds a joint only for the hash that was recorded
        /// when the map was filled.
        /// </summary>
        protected Dictionary<int, int> meshHashCodeToJointID { get; set; } = new Dictionary<int, int>();
        protected List<JointDefinition> jointDefinitionList { get; set; } = new List<JointDefinition>();

        public MeasuredJointsBase(string uid, string name, CAD3DGraph graph, bool initializeLater)
            : base(uid, name, null, graph, false, initializeLater)
        {
            Role = CAD3DGraph.JOINTSURFACE_ROLE;
        }

        /// <summary>
        /// Null when the stored property is not MeasuredJointData.
        /// </summary>
        public MeasuredJointData measuredJointData => _property as MeasuredJointData;

        public override void ApplyPropertyForAllStages(PropertyData p)
        {
            base.ApplyPropertyForAllStages(p);
            this._property = p;
        }

        public override void ApplyProperty(Stage s, PropertyData p)
        {
            base.ApplyProperty(s, p);
            this._property = p;
        }

        public override void ApplyPropertyForStages(PropertyData p, Stage start_stage, Stage end_stage)
        {
            base.ApplyPropertyForStages(p, start_stage, end_stage);
            this._property = p;
        }

        /// <summary>
        /// Raised by PropagateDictionaryChangesToChildNodes once a trim node's maps have been
        /// refilled.
        /// </summary>
        public event EventHandler JointsPropertyChangedEvent;

        public void JointsPropertyChangedEventInvoke()
        {
            JointsPropertyChangedEvent?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// The getters return null, or -1 with success false, when the ID has no entry, and the
        /// setters overwrite any existing entry.
        /// </summary>
        public string GetJointPropertyID(int jointID)
        {
            if (jointIDToJointPropertyID.TryGetValue(jointID, out string propID))
            {
                return propID;
            }
            else return null;
        }

        public void SetJointPropertyID(int jointID, string newJointPropertyID)
        {
            jointIDToJointPropertyID[jointID] = newJointPropertyID;
        }

        public Mesh GetJointMesh(int jointID)
        {
            if (jointIDToMesh.TryGetValue(jointID, out Mesh mshEntity))
            {
                return mshEntity;
            }
            return null;
        }

        public void SetJointMesh(int jointID, Mesh mesh)
        {
            jointIDToMesh[jointID] = mesh;
        }

        public int GetJointIDFromMeshHashCode(int meshHashCode, out bool success)
        {
            if (meshHashCodeToJointID.TryGetValue(meshHashCode, out int jointID))
            {
                success = true;
                return jointID;
            }
            success = false;
            return -1;
        }

        public void SetJointIDFromMeshHashCode(int meshHashCode, int jointID)
        {
            meshHashCodeToJointID[meshHashCode] = jointID;
        }

        /// <summary>
        /// Counts the clean entities, returning 0 when there are none.
        /// </summary>
        public int GetNumberOfJoints()
        {
            return this.CleanEntities?.Count ?? 0;
        }

        public string GetIndividualMeasuredID(int jointID, out bool success)
        {
            if (jointIDToIndividualMeasuredID.TryGetValue(jointID, out string measuredID))
            {
                success = true;
                return measuredID;
            }
            success = false;
            return null;
        }

        public void SetIndividualMeasuredID(int jointID, string newMeasuredID)
        {
            jointIDToIndividualMeasuredID[jointID] = newMeasuredID;
        }

        public void ClearJointDefinitionList()
        {
            jointDefinitionList.Clear();
        }

        private static int GetIndexFromJointID(int jointID)
        {
            return jointID - 1;
        }

        public List<JointDefinition> GetJointDefinitionList()
        {
            return jointDefinitionList;
        }

        /// <summary>
        /// For example, jointID 1 returns the first definition, while 0 or one past the list's
        /// count returns null.
        /// </summary>
        public JointDefinition GetJointDefinition(int jointID)
        {
            int index = GetIndexFromJointID(jointID);
            if (index >= 0 && index < jointDefinitionList.Count)
            {
                return jointDefinitionList[index];
            }
            else return null;
        }

        public void AddJointDefinition(JointDefinition jointInfo)
        {
            jointDefinitionList.Add(jointInfo);
        }

        /// <summary>
        /// Does nothing without children. The trim node is looked up two levels down, as the first
        /// child's first child, and if that is not a MeasuredJointsTrimNode nothing is copied.
        /// </summary>
        public static void PropagateDictionaryChangesToChildNodes(MeasuredJointsBase measuredNode, bool isOnInitialization)
        {
            if (measuredNode == null || measuredNode.Children == null || !measuredNode.Children.Any())
            {
                return;
            }

            MeasuredJointsBase parentMeasAlt = measuredNode;
            if (measuredNode.Children.First()?.Children.First() is MeasuredJointsTrimNode childMeasAltTrim)
            {
                childMeasAltTrim.ClearJointDefinitionList();

                // Definitions are appended in the order the pairs are enumerated, so child lookups
                // by ID line up only when pairs come in ascending child ID from 1. For example,
                // pairs 1→4 and 2→7 give the child [def 4, def 7], and child joint 2 resolves to
                // def 7. A missing parent entry is copied as null.
                foreach (var kvp in childMeasAltTrim.childToParentJointID)
                {
                    int childJointID = kvp.Key;
                    int parentJointID = kvp.Value;

#pragma warning disable 
                    childMeasAltTrim.AddJointDefinition(parentMeasAlt.GetJointDefinition(parentJointID));
                    childMeasAltTrim.SetIndividualMeasuredID(childJointID, parentMeasAlt.GetIndividualMeasuredID(parentJointID, out bool success));
                    childMeasAltTrim.SetJointPropertyID(childJointID, parentMeasAlt.GetJointPropertyID(parentJointID));
#pragma warning restore
                }

                // The mesh maps are rebuilt only on initialization: the child's clean entities are
                // numbered 1, 2, 3 in order, and each is keyed by its current hash code.
                if (isOnInitialization)
                {
                    int count = 1;

                    foreach (Mesh cleanEntity in childMeasAltTrim.CleanEntities)
                    {
                        childMeasAltTrim.SetJointIDFromMeshHashCode(cleanEntity.GetHashCode(), count);
                        childMeasAltTrim.SetJointMesh(count, cleanEntity);
                        count++;
                    }
                }


                childMeasAltTrim.JointsPropertyChangedEventInvoke();

                //Recursive call
                if (childMeasAltTrim.Children != null && childMeasAltTrim.Children.Any())
                {
                    // Recursion goes one trim level further, so a chain of trims is updated from
                    // the top down.
                    PropagateDictionaryChangesToChildNodes(childMeasAltTrim, isOnInitialization);
                }
            }


        }
    }
}
