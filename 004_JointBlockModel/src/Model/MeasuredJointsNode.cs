using devDept.Eyeshot.Entities;
using devDept.Geometry;
using JointGenerator;
using RFC;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace JointBlock_Model.Model
{
    /// <summary>
    /// A node that stores the info related to measured joints
    /// </summary>
    public class MeasuredJointsNode : MeasuredJointsBase, IJointsNodeCanRecomputeMeshInterface
    {
        /// <summary>
        /// File label used to identify this node type when saving and loading.
        /// </summary>
        public const string NodeFileLabel = "MeasuredJointsNode";

        /// <summary>
        /// Retain the string
        /// </summary>
        string IJointsNodeCanRecomputeMeshInterface.nodeID => this.UID;

        /// <summary>
        /// Initialize the measured joint analysis settings
        /// </summary>
        AnalysisSettings _analysisSettings { get; set; }

        /// <summary>
        /// Notify the observers when measured joint meshes have been recomputed
        /// </summary>
        public event EventHandler MeshesRecomputed;

        ///<summary> Stores the position of the entire graph </summary>
        public Vector3D globalOffset { get; private set; }


        /// <summary>
        /// Only this constructor sets the analysis settings and global offset; the other leaves
        /// them unset, so meshing and recomputation through it need these set elsewhere.
        /// </summary>
        public MeasuredJointsNode(string uid, string name, CAD3DGraph graph, bool initializeLater, AnalysisSettings analysisSettings, Vector3D globalOff)
            : base(uid, name, graph, initializeLater)
        {
            this.FileLabel = NodeFileLabel;
            _analysisSettings = analysisSettings;
            globalOffset = globalOff;
            canGenerateMeshFromInputs = true;
        }

        public MeasuredJointsNode(string uid, string name, CAD3DGraph graph, bool initializeLater)
            : base(uid, name, graph, initializeLater)
        {
            // Only this constructor assigns the joint surface role.
            this.Role = CAD3DGraph.JOINTSURFACE_ROLE;
            this.FileLabel = NodeFileLabel;
            canGenerateMeshFromInputs = true;
        }

        /// <summary>
        /// Use the existing joint meshes for Undo/Redo
        /// </summary>
        /// <returns>True - use the joint meshes, False - recompute the jont meshes</returns>
        public override bool getShouldUseViewForExport()
        {
            return true;
        }

        /// <summary>
        /// Build joint meshes
        /// </summary>
        public void buildJointEntities()
        {
            // Rebuilding forces the node visible again.
            this.IsVisibleOverride = true;

            // Clear the existing dictionaries
            meshHashCodeToJointID.Clear();

            jointIDToMesh.Clear();
            jointIDToIndividualMeasuredID.Clear();
            jointIDToJointPropertyID.Clear();

            // Also, clear the joint definition list
            jointDefinitionList.Clear();

            // Discretisation and rotation come from the analysis settings, so they must be set
            // before building.
            JointMesher jm = new JointMesher(_analysisSettings.numDisc, _analysisSettings.joint_rot_angle);
            if (measuredJointData != null)
            {
                // Need some mapping so that measured joint id's match 
                int i = 1;

                List<Mesh> _meshes = new List<Mesh>(measuredJointData.individualMeasuredJoints.Count);

                // Create joint definitions and meshes
                foreach (var jointData in measuredJointData.individualMeasuredJoints)
                {
                    // Locations are shifted by the global offset into the graph's local frame,
                    // e.g. X 1005 with offset X 1000 becomes 5.
                    JointDefinition joint = new JointDefinition(jointData.Dip, jointData.DipDirection, jointData.Radius,
                        new Point3D(jointData.LocationX - globalOffset.X, jointData.LocationY - globalOffset.Y, jointData.LocationZ - globalOffset.Z));

                    // Definitions are added only when meshing succeeds, so this list matches
                    // the mesh list and the IDs.
                    Mesh _mesh = jm.CreateJointMesh(joint);

                    if (_mesh != null)
                    {
                        jointDefinitionList.Add(joint);
                        jointIDToIndividualMeasuredID[i] = jointData.ID;

                        // Joint property IDs are kept only when each joint uses its own joint properties; other
                        // models store an empty string.
                        if (measuredJointData.shearModelOption == MeasuredJointData.ShearModelOption.USE_JOINT_PROPERTIES)
                            jointIDToJointPropertyID[i] = jointData.JointPropID;
                        else
                            jointIDToJointPropertyID[i] = String.Empty;

                        _meshes.Add(_mesh);
                        i++;
                    }
                }

                this.setCleanEntityList(_meshes);
                this.updateOriginalEntityFromClean();

                // Raised only when measured data exists; with no data the maps are cleared but the
                // entities are left unchanged.
                this.MeshesRecomputedEvent();
            }
        }

        /// <summary>
        /// Update the joint data to recolor the joints
        /// </summary>
        public void UpdateJointDataForRecoloring()
        {
            // Counts every individual joint, unlike buildJointEntities which skips failed meshes,
            // so IDs can shift if any mesh failed.
            int i = 1;
            foreach (var individual in measuredJointData.individualMeasuredJoints)
            {
                jointIDToIndividualMeasuredID[i] = individual.ID;
                if (measuredJointData.shearModelOption == MeasuredJointData.ShearModelOption.USE_JOINT_PROPERTIES)
                    jointIDToJointPropertyID[i] = individual.JointPropID;

                else
                    jointIDToJointPropertyID[i] = String.Empty;

                i++;
            }

            this.JointsPropertyChangedEventInvoke();
        }

        public void MeshesRecomputedEvent() => MeshesRecomputed?.Invoke(this, EventArgs.Empty);

        /// <summary>
        /// Register a data reposiory with UID as the key to access the repository in the static recomputation manager
        /// </summary>
        /// <param name="meshRecomputationManager">Initialize the static recomputation manager</param>
        /// <exception cref="ArgumentNullException">Manager cannot be null</exception>
        public void RegisterDataRepositoryIfAbsent(JointsNodeMeshRecomputationManager meshRecomputationManager)
        {
            if (meshRecomputationManager == null)
            {
                throw new ArgumentNullException("Input cannot be null.");
            }

            // Registers once per UID; later calls keep the first snapshot of the data.
            if (!meshRecomputationManager.NodeExists(base.UID))
            {
                MeasuredJointsNodeDataRepository measuredJointsNodeDataRepository = new MeasuredJointsNodeDataRepository(_analysisSettings.numDisc, _analysisSettings.joint_rot_angle, measuredJointData);
                meshRecomputationManager.AddNewNode<MeasuredJointsNodeDataRepository>(base.UID, measuredJointsNodeDataRepository);
            }
        }

        /// <summary>
        /// Recompute the meshes. If the input data is identical, exit out of the method. 
        /// </summary>
        /// <param name="meshRecomputationManager">Initialize the static recomputation manager</param>
        /// <returns>True if meshes have been recomputed, false if they are not</returns>
        public bool TryMeshRecomputationOnDo(JointsNodeMeshRecomputationManager meshRecomputationManager)
        {
            if (meshRecomputationManager == null)
            {
                throw new ArgumentNullException("Input cannot be null.");
            }

            bool isMeshesDirty = false;

            // Assumes RegisterDataRepositoryIfAbsent ran for this UID first.
            IJointsNodeDataRepositoryComparator<MeasuredJointsNodeDataRepository> measuredJointsNodeDataRepositoryComparator = meshRecomputationManager.GetNodeData<MeasuredJointsNodeDataRepository>(base.UID);
            MeasuredJointsNodeDataRepository measuredJointsNodeDataRepository = new MeasuredJointsNodeDataRepository(_analysisSettings.numDisc, _analysisSettings.joint_rot_angle, measuredJointData);

            // Rebuilds only when discretisation, rotation or joint data differ from the stored
            // snapshot, and stores the new snapshot first.
            if (!measuredJointsNodeDataRepositoryComparator.IsJointsRepositoryDataIdentical(measuredJointsNodeDataRepository))
            {
                isMeshesDirty = true;
                measuredJointsNodeDataRepositoryComparator.UpdateJointsRepositoryData(measuredJointsNodeDataRepository);
                this.buildJointEntities();
            }

            return isMeshesDirty;
        }

        /// <summary>
        /// Recompute the meshes
        /// </summary>
        /// <param name="meshRecomputationManager">Initialize the static recomputation manager</param>
        /// <exception cref="ArgumentNullException">Manager cannot be null</exception>
        public void MeshComputationOnUndoRedo(JointsNodeMeshRecomputationManager meshRecomputationManager)
        {
            if (meshRecomputationManager == null)
            {
                throw new ArgumentNullException("Input cannot be null.");
            }

            // Unlike the Do path, always stores the snapshot and rebuilds, since undo and redo
            // change the data without a comparison.
            IJointsNodeDataRepositoryComparator<MeasuredJointsNodeDataRepository> measuredJointsNodeDataRepositoryComparator = meshRecomputationManager.GetNodeData<MeasuredJointsNodeDataRepository>(base.UID);
            MeasuredJointsNodeDataRepository measuredJointsNodeDataRepository = new MeasuredJointsNodeDataRepository(_analysisSettings.numDisc, _analysisSettings.joint_rot_angle, measuredJointData);
            measuredJointsNodeDataRepositoryComparator.UpdateJointsRepositoryData(measuredJointsNodeDataRepository);
            this.buildJointEntities();
        }
    }
}
