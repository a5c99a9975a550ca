/*
 * Base for joints nodes generated from synthetic joint parameters, whose clean entities are the
 * joint meshes. Each mesh maps to a 1-based modeler joint ID, string joint IDs from the generating
 * engine map to the same modeler IDs, and joint definitions are stored by position using the
 * modeler ID. The latest applied property is kept and read back as SyntheticJointData.
 * PropagateDictionaryChangesToChildNodes pushes this bookkeeping down a chain of
 * SyntheticJointsTrimNode descendants.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using JointGenerator;
using RFC;

namespace JointBlock_Model.Model
{

    public abstract class SyntheticJointsBase : GeometryNode, IJointsNodeInterface, IAmRequiredImmediately
    {
        private PropertyData _property;
        public bool canGenerateMeshFromInputs { get; protected set; }
       
        public SyntheticJointParameters syntheticJointParameters;
       
        /// <summary>
        /// Keyed by the Mesh object; GetJointIDFromMesh returns -1 with success false for a mesh
        /// that is not present.
        /// </summary>
        public Dictionary<Mesh, int> meshToJointID { get; protected set; } = new Dictionary<Mesh, int>();
        protected Dictionary<string, int> engineJointIDtoModelerID { get; set; } = new Dictionary<string, int>();
        protected List<JointDefinition> jointDefinitionList { get; set; } = new List<JointDefinition>();

        PropertyData IJointsNodeInterface.jointsData => this.SyntheticJointData;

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

        public SyntheticJointsBase(string uid, string name, SyntheticJointParameters parameters, CAD3DGraph graph, bool initializeLater) 
            : base(uid, name, null, null, graph, true, initializeLater)
        {
            Role = CAD3DGraph.JOINTSURFACE_ROLE;
            this.syntheticJointParameters = parameters;
        }

        /// <summary>
        /// Null when the stored property is not SyntheticJointData.
        /// </summary>
        public SyntheticJointData SyntheticJointData => _property as SyntheticJointData;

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

        public int GetJointIDFromMesh(Mesh mesh, out bool success)
        {
            if (meshToJointID.TryGetValue(mesh, out var modelerID))
            {
                success = true;
                return modelerID;
            }
            success = false;
            return -1;
        }

        public int GetNumberOfJoints()
        {
            return this.CleanEntities?.Count ?? 0;
        }

        public Dictionary<Mesh, int> GetDictionaryMeshToJointID()
        {
            return meshToJointID;
        }

        /// <summary>
        /// Overwrites any existing entry and returns the modeler ID just stored.
        /// </summary>
        public int SetEngineJointIDToModelerID(string engineJointID, int modelerID)
        {
            return engineJointIDtoModelerID[engineJointID] = modelerID;
        }

        public void SetDictionaryMeshToJointID(Mesh mesh, int jointID)
        {
            meshToJointID[mesh] = jointID;
        }

        public int JointDefinitionListSize()
        {
            return jointDefinitionList.Count;
        }

        private static int GetIndexFromJointID(int jointID)
        {
            return jointID - 1;
        }

        /// <summary>
        /// Joint ID n reads index n-1; for example, 3 reads the third definition, and IDs below 1
        /// or past the count give null.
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

        public void ClearJointDefinitionList()
        {
            jointDefinitionList.Clear();
        }

        public void AddJointDefinition(JointDefinition jointInfo)
        {
            jointDefinitionList.Add(jointInfo);
        }

        public List<JointDefinition> GetJointDefinitionList()
        {
            return jointDefinitionList;
        }

        /// <summary>
        /// Unlike the measured version, this raises no event and always renumbers the meshes. The
        /// trim node is found as the first child's first child, and anything else there ends the
        /// call.
        /// </summary>
        public static void PropagateDictionaryChangesToChildNodes(SyntheticJointsBase syntheticNode)
        {
            if (syntheticNode == null || syntheticNode.Children == null || !syntheticNode.Children.Any())
            {
                return;
            }

            SyntheticJointsBase parentSyntAlt = syntheticNode;
            if (syntheticNode.Children.First()?.Children.First() is SyntheticJointsTrimNode childSyntAltTrim)
            {
                childSyntAltTrim.ClearJointDefinitionList();

                // Each pair appends the parent's definition and maps that definition's engine
                // JointID to the child modeler ID, so a parent definition must exist for every
                // parent ID listed. For example, pair 2→5 appends parent definition 5 and maps its
                // JointID to 2.
                foreach (var kvp in childSyntAltTrim.childToParentJointID)
                {
                    int childModelerID = kvp.Key;
                    int parentModelerID = kvp.Value;

                    childSyntAltTrim.AddJointDefinition(parentSyntAlt.GetJointDefinition(parentModelerID));
                    childSyntAltTrim.SetEngineJointIDToModelerID(parentSyntAlt.GetJointDefinition(parentModelerID).JointID, childModelerID);
                    childModelerID++;
                }

                // Child meshes are numbered 1, 2, 3 in CleanEntities order, and entries for meshes
                // no longer present are not removed.
                int count = 1;
                foreach (Mesh parentMesh in childSyntAltTrim.CleanEntities)
                {
                    childSyntAltTrim.SetDictionaryMeshToJointID(parentMesh, count);
                    count++;
                }

                //Recursive call
                if (childSyntAltTrim.Children != null && childSyntAltTrim.Children.Any())
                {
                    // Continues with the next trim level below.
                    PropagateDictionaryChangesToChildNodes(childSyntAltTrim);
                }
            }
        }
    }
}
