/*
 * Turns a synthetic joint set definition and its location points into joint meshes and keeps those
 * meshes in step with their inputs. buildJointEntities passes the joint data, parameters and
 * analysis settings through the static getSyntheticJointEntities into a JointMesher, numbers the
 * meshes and hands them to the node's entity lists. The recomputation methods keep one snapshot
 * repository per node UID in a JointsNodeMeshRecomputationManager. RegisterDataRepositoryIfAbsent
 * must run first; after that, a do compares the snapshot with fresh inputs and rebuilds only on a
 * change, while undo or redo always rebuilds. MeshesRecomputed is raised after each completed
 * build.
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
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using JointGenerator;


namespace JointBlock_Model.Model
{
    public class SyntheticJointsNode : SyntheticJointsBase, IJointsNodeInterface, IJointsNodeCanRecomputeMeshInterface
    {
        /// <summary>
        /// Reported as false for every instance.
        /// </summary>
        bool IJointsNodeInterface.canGenerateMeshFromInputs { get; } = false;

        /// <summary>
        /// Exposes the synthetic joint data through the interface as plain PropertyData.
        /// </summary>
        PropertyData IJointsNodeInterface.jointsData
        {
            get
            {
                return SyntheticJointData;
            }
        }

        #region Serial IO label

        new public const string NodeFileLabel = "SyntheticJointsNode";

        #endregion Serial IO label

        #region IJointsNodeCanRecomputeMeshInterface



        string IJointsNodeCanRecomputeMeshInterface.nodeID => UID;

        public event EventHandler MeshesRecomputed;
        /// <summary>
        /// Called at the end of buildJointEntities after the entity lists are replaced; it is not
        /// reached when the joint data or parameters are null.
        /// </summary>
        public void MeshesRecomputedEvent()
        {
            MeshesRecomputed?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Stores a snapshot of the current inputs (numDisc, joint_rot_angle, sampling method,
        /// joint data, parameters) under this node's UID only when none exists, so an existing
        /// snapshot is never overwritten.
        /// </summary>
        public void RegisterDataRepositoryIfAbsent(JointsNodeMeshRecomputationManager meshRecomputationManager)
        {
            if (meshRecomputationManager == null)
            {
                throw new ArgumentNullException("Input cannot be null.");
            }

            if (!meshRecomputationManager.NodeExists(UID))
            {
                SyntheticJointsNodeDataRepository jointsData = new SyntheticJointsNodeDataRepository(_analysisSettings.numDisc, _analysisSettings.joint_rot_angle,
                              _analysisSettings.statsSettings.syntheticJointsSamplingMethod, SyntheticJointData, syntheticJointParameters);

                meshRecomputationManager.AddNewNode(UID, jointsData);
            }
        }

        /// <summary>
        /// Expects a repository already registered under UID. It builds a fresh snapshot from the
        /// current inputs and compares it with the stored one; only when they differ does it store
        /// the new snapshot, rebuild the meshes and return true.
        /// </summary>
        public bool TryMeshRecomputationOnDo(JointsNodeMeshRecomputationManager meshRecomputationManager)
        {
            if (meshRecomputationManager == null)
            {
                throw new ArgumentNullException("Input cannot be null.");
            }

            bool modified = false;

            var data = meshRecomputationManager.GetNodeData<SyntheticJointsNodeDataRepository>(UID);

            SyntheticJointsNodeDataRepository newData = new SyntheticJointsNodeDataRepository(_analysisSettings.numDisc, _analysisSettings.joint_rot_angle,
                              _analysisSettings.statsSettings.syntheticJointsSamplingMethod, SyntheticJointData, syntheticJointParameters);

            var areIdentical = data.IsJointsRepositoryDataIdentical(newData);

            if (!areIdentical)
            {
                modified = true;
                data.UpdateJointsRepositoryData(newData);
                buildJointEntities();
            }

            return modified;
        }

        /// <summary>
        /// Skips the comparison used on do: the stored snapshot is always replaced and the meshes
        /// always rebuilt, so the node matches whatever inputs undo or redo restored.
        /// </summary>
        public void MeshComputationOnUndoRedo(JointsNodeMeshRecomputationManager meshRecomputationManager)
        {
            if (meshRecomputationManager == null)
            {
                throw new ArgumentNullException("Input cannot be null.");
            }

            var data = meshRecomputationManager.GetNodeData<SyntheticJointsNodeDataRepository>(UID);

            SyntheticJointsNodeDataRepository newData = new SyntheticJointsNodeDataRepository(_analysisSettings.numDisc,
                _analysisSettings.joint_rot_angle, _analysisSettings.statsSettings.syntheticJointsSamplingMethod, SyntheticJointData, syntheticJointParameters);

            data.UpdateJointsRepositoryData(newData);

            buildJointEntities();
        }

        #endregion IJointsNodeCanRecomputeMeshInterface

        #region Properties & Builders

        /// <summary>
        /// Set only by the constructor and read without a null check by every build and snapshot,
        /// so it must be supplied.
        /// </summary>
        private AnalysisSettings _analysisSettings { get; set; }

        /// <summary>
        /// The form the graph and the project reader (003) call; the analysis settings give the
        /// meshing (numDisc, joint_rot_angle) and the sampling method.
        /// </summary>
        public SyntheticJointsNode(string uid, string name, SyntheticJointParameters parameters, CAD3DGraph graph, bool initializeLater, AnalysisSettings analysisSettings)
            : base(uid, name, parameters, graph, initializeLater)
        {
            FileLabel = NodeFileLabel;
            _analysisSettings = analysisSettings;
        }

        /// <summary>
        /// ApplyNewParameters : Copies the settings of the given parameters into this node's parameters.
        /// </summary>
        /// <param name="newParams"></param>
        public void ApplyNewParameters(SyntheticJointParameters newParams)
        {
            // Does nothing when this node has no parameters. It copies stats and points into the
            // existing parameters object but does not rebuild the meshes.
            syntheticJointParameters?.copy_settings(newParams);
        }

        #endregion Properties & Builders

        #region JointsNode methods

        public override bool getShouldUseViewForExport()
        {
            return true;
        }

        /// <summary>
        /// Both ID maps are cleared before anything else, so they only describe the latest build.
        /// If the joint data or parameters are null, the maps stay empty, the previous entities
        /// remain and no event fires.
        /// </summary>
        public void buildJointEntities()
        {
            IsVisibleOverride = true;
            
            meshToJointID.Clear();
            engineJointIDtoModelerID.Clear();

            JointGenerator.JointMesher jm = new JointMesher(_analysisSettings.numDisc, _analysisSettings.joint_rot_angle);

            SyntheticJointData sjd = SyntheticJointData;
            SyntheticJointParameters sjp = syntheticJointParameters;

            // Modeler joint IDs are 1-based and follow mesh order.
            int jointCounter = 1;

            if (sjd != null && sjp != null)
            {
                List <Mesh> syntheticMeshes;
                jointDefinitionList = getSyntheticJointEntities(sjd, sjp, jm, _analysisSettings.statsSettings.syntheticJointsSamplingMethod, out syntheticMeshes);

                List<Mesh> jointEntities = null;

                // The mesh at index i is paired with jointDefinitionList[i], so the returned
                // definitions and meshes must line up. Example: three meshes give the engine joint
                // IDs of definitions 0, 1 and 2 the modeler IDs 1, 2 and 3.
                if (syntheticMeshes != null)
                {
                    jointEntities = new List<Mesh>(syntheticMeshes.Count);
                    for (int i = 0; i < syntheticMeshes.Count; i++)
                    {
                        var output = syntheticMeshes[i];
                        engineJointIDtoModelerID[jointDefinitionList[i].JointID] = jointCounter;
                        jointCounter++;
                        jointEntities.Add(output);
                    }
                }

                // Receives a null list when the mesher returned no meshes.
                setCleanEntityList(jointEntities, false, true);
                // The new clean entities are moved from a zero offset to the graph's current
                // global offset before the original entities are rebuilt from them.
                updateCleanEntitiesWithGlobalOffset(new Vector3D(0.0, 0.0, 0.0),
                    GeomGraph.GlobalOffset);
                updateOriginalEntityFromClean(false);

                MeshesRecomputedEvent();
            }
        }

        /// <summary>
        /// Builds the engine's joint set definition from the joint data and points and asks the
        /// mesher for meshes. The meshes come back through syntheticMeshes and the definitions as
        /// the return value. It writes the sampling method into the parameters' engine settings, so
        /// the analysis setting replaces any stored or copied value.
        /// </summary>
        public static List<JointDefinition> getSyntheticJointEntities
            (SyntheticJointData sjd, SyntheticJointParameters sjp, JointMesher jm, StatisticsSettings.SamplingMethod sm, out List<Mesh> syntheticMeshes)
        {
            // TRUE spacing maps to true spacing and every other option to apparent spacing; the
            // Fisher value is FisherK when that option is chosen and FisherStDv otherwise.
            JointSetDefinition jsd = new JointSetDefinition(
                setID: sjd.ID,
                dipStats: sjd.DipStats,
                dipDirStats: sjd.DipDirectionStats,
                radiusStats: sjd.RadiusStats,
                spacingStats: sjd.SpacingStats,
                spacingType: sjd.SpacingOption == SyntheticJointData.eSpacingOption.TRUE ? eSpacingType.True : eSpacingType.Apparent,
                locationPoly: sjp.Points,
                useFisherDist: sjd.useFisherDistribution,
                useFisherK: sjd.FisherDistOption == iFisherDistributionProperty.fisherDistOption.FisherK,
                fisherVal: sjd.FisherDistOption == iFisherDistributionProperty.fisherDistOption.FisherK ? sjd.FisherK : sjd.FisherStDv
                );

            SyntheticJointStatisticsSettings ss = sjp.syntheticJointStatsSettings.engineStatsSettings;
            // LATIN_HYPERCUBE maps to Latin hypercube; any other method becomes Monte Carlo.
            ss.SamplingMethod = sm == StatisticsSettings.SamplingMethod.LATIN_HYPERCUBE ? eSamplingMethod.LatinHyperCube : eSamplingMethod.MonteCarlo;

            return jm.GetSyntheticJointMeshCollection(jsd, out syntheticMeshes, ss);
        }
        #endregion JointsNode methods
    }
}
