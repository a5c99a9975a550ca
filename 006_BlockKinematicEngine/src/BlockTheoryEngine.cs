/*
 * Runs a block theory stability analysis: each block is checked for removability, then given a
 * sliding direction, a factor of safety, a failing flag and a required support pressure. The
 * caller configures the engine with SetModelerInfo and SetBlockEngineInfo, plus
 * SetSuccessiveFailureInfo or SetProbabilisticInfo where wanted, then calls Run. Run first
 * computes one deterministic sample, whose results feed the probabilistic loop when sampling is
 * on. Each sample precomputes block weights, analyses free-face blocks in one stage or in
 * successive failure stages, then calls Postcompute. Errors on single blocks are collected and
 * thrown together as an aggregate exception, so one bad block does not stop the others.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BlockGenerator;
using BlockKinematicEngine.Statistics;
using devDept.Geometry;
using EntityOperators;
using EntityOperators.Map;
using KinematicEngine;
using KinematicEngine.Data;
using KinematicEngine.Statistics;
using Rocscience.RTree;
using RFC;
using System.Threading.Tasks;
using System.Collections.Concurrent;
using devDept.Eyeshot.Entities;

namespace BlockKinematicEngine
{
    public partial class BlockTheoryEngine
    {
        // the number of times to iteration between (1) support pressure and the sliding direction, and (2) seismic force, bolt forces, and the sliding direction 
        const int MAX_ITER_FORCES_VS_SLIDING_DIR = 20;

        //From Modeler Use: Set Engine
        private bool _isMetric;
        /// <summary>
        /// Set to true only by SetSuccessiveFailureInfo; it also widens _blockDefinitions from the
        /// free-face subset to every block.
        /// </summary>
        bool _isSuccessiveFailure;
        /// <summary>
        /// Selects which free-face key ("EXCAVATION_UNDERGROUND_FACE" or "EXCAVATION_FACE") marks
        /// the blocks to analyse and supplies the free-face meshes.
        /// </summary>
        bool _isUnderground;
        /// <summary>
        /// Set to true only by SetProbabilisticInfo; Run then follows the deterministic pass with
        /// _numSamples sampled passes.
        /// </summary>
        bool _isProbabilistic;

        /// <summary>
        /// Number of probabilistic samples; also the denominator of the progress percentage in
        /// RunProbabilistic.
        /// </summary>
        int _numSamples;
        eSamplingMethod _samplingMethod;

        /// <summary>
        /// Target factor of safety: a block is failing when its computed factor is strictly below
        /// this value, and it scales the kh term of the support pressure search.
        /// </summary>
        double _designFS;
        /// <summary>
        /// Passed to BlockResults.Precompute, which uses it in precomputing each block; the IsSmall
        /// flag checked later is read from that result.
        /// </summary>
        double _minBlockVolume;

        /// <summary>
        /// Subset of the blocks given to SetBlockEngineInfo whose free faces include the
        /// "EXCAVATION_FACE" key.
        /// </summary>
        List<BlockDefinition> _daylightBlockDefinitions;
        /// <summary>
        /// Subset whose free faces include the "EXCAVATION_UNDERGROUND_FACE" key; a block with both
        /// keys appears in both lists.
        /// </summary>
        List<BlockDefinition> _excavationBlockDefinitions;
        /// <summary>
        /// Every block given to SetBlockEngineInfo, used as the analysis set when successive
        /// failure is on.
        /// </summary>
        List<BlockDefinition> _allBlockDefinitions;

        /// <summary>
        /// Plane equation per joint ID; GetJoints indexes it directly, so every joint face of an
        /// analysed block must have an entry.
        /// </summary>
        Dictionary<string, PlaneEquation> _jointID2JointPlaneEquations;

        /// <summary>
        /// Base material properties; the deterministic pass uses them as given, and sampled copies
        /// replace them per probabilistic sample.
        /// </summary>
        IEnumerable<GroundwaterMaterialProperty> _materialProperties;
        /// <summary>
        /// Results of the deterministic pass; RunProbabilistic takes its block IDs from here and
        /// records failure probabilities against it.
        /// </summary>
        IList<BlockResults> _blockResults;
        Dictionary<string, MaterialDependentJointProperty> _jointID2JointProperties; // the key is Block.JointID
        KeyedHashset<string, AdjacentBlockJointID> _adjacentBlocks; // Key is the block ID

        /// <summary>
        /// Built from the design factors in SetModelerInfo and shared with the force, precompute
        /// and factor of safety steps.
        /// </summary>
        DesignStandards _designStandards;
        /// <summary>
        /// Stays null unless a probabilistic run reaches the point where it is created, because Run
        /// resets it first.
        /// </summary>
        StatisticalResults _stats_results;
        /// <summary>
        /// Created in SetupExternalForces; holds gravity, water, seismic, traction, bolt, shotcrete
        /// and support pressure setup reused for every block and sample.
        /// </summary>
        ExternalForceCompute _external_forces_compute;
        /// <summary>
        /// Filled once from the blocks passed to SetModelerInfo; ComputeBlockResults indexes it by
        /// block ID, so every analysed block must have been in that set.
        /// </summary>
        Dictionary<string, BlockSurface3D> _blockID2BlockSurface;

        /// <summary>
        /// Create a new BlockTheoryEngine, initialized for deterministic limit equilibrium analysis only.
        /// </summary>
        public BlockTheoryEngine()
        {
            // Deterministic single-stage analysis is the default; the Set methods switch
            // successive failure and probabilistic modes on.
            _isProbabilistic = false;
            _isSuccessiveFailure = false;
            _isUnderground = false;
        }

        /// <summary>
        /// Stores joint and material properties, design values and units, then builds all external
        /// force inputs. It must run before Run, since ComputeBlockResults reads the force setup
        /// and block surfaces it creates.
        /// </summary>
        public void SetModelerInfo(
            Dictionary<string, MaterialDependentJointProperty> jointID2JointProperties,
            IEnumerable<GroundwaterMaterialProperty> materialProperties,
            Dictionary<eDesignFactor, double> designFactors,
            double designFS,
            double minBlockVolume,
            bool isMetric,
            IEnumerable<BlockDefinition> blocks,
            IEnumerable<GeologyVolume> geologyVolumes,
            IEnumerable<WaterSurface> waterSurfaces,
            IEnumerable<IWaterPressureGrid2D> waterGrids2D,
            IEnumerable<IWaterPressureGrid3D> waterGrids3D,
            bool useRuWater,
            ISeismicLoad seismicLoad,
            IEnumerable<Tuple<AreaLoad, eDesignFactor>> areaLoads,
            IEnumerable<Tuple<LineLoad, eDesignFactor>> lineLoads,
            IEnumerable<Tuple<PointLoad, eDesignFactor>> pointLoads,
            IEnumerable<IIntersectableBolt> bolts,
            IEnumerable<IBoltProperty> boltProperties,
            IEnumerable<SupportPressure> supportPressures,
            IEnumerable<ShotcreteLayer> shotcreteLayers,
            IEnumerable<ShotcreteProperty> shotcreteProperties,
            Vector3D gravityDirection,
            RFCBackgroundWorker bw = null)
        {
            _jointID2JointProperties = jointID2JointProperties;
            _materialProperties = materialProperties;
            // _designStandards is assigned before SetupExternalForces, which passes it to the
            // ExternalForceCompute constructor.
            _designStandards = new DesignStandards(designFactors);
            _designFS = designFS;
            _minBlockVolume = minBlockVolume;
            _isMetric = isMetric;

            // Forwards the load, water and support inputs together with the optional worker used
            // for progress and cancellation.
            SetupExternalForces(blocks, geologyVolumes, waterSurfaces, waterGrids2D, waterGrids3D, useRuWater,
                seismicLoad, areaLoads, lineLoads, pointLoads, bolts, boltProperties, supportPressures,
                shotcreteLayers, shotcreteProperties,
                gravityDirection, bw);
        }

        /// <summary>
        /// Splits the blocks by free-face key and stores the joint planes and setting. The split
        /// happens here once, so blocks change only through another call.
        /// </summary>
        public void SetBlockEngineInfo(List<BlockDefinition> all_blocks, Dictionary<string, PlaneEquation> jointID2JointPlaneEquations, bool isUnderground)
        {
            // Key presence alone decides membership; a block with no free-face meshes under this
            // key is left out of the daylight list.
            _daylightBlockDefinitions = all_blocks.Where(block => block.FreeFaceID2Meshes.ContainsKey("EXCAVATION_FACE")).ToList();
            _excavationBlockDefinitions = all_blocks.Where(block => block.FreeFaceID2Meshes.ContainsKey("EXCAVATION_UNDERGROUND_FACE")).ToList();

            _allBlockDefinitions = all_blocks;
            _jointID2JointPlaneEquations = jointID2JointPlaneEquations;
            _isUnderground = isUnderground;
        }

        /// <summary>
        /// Turns on successive failure; the adjacency map is also read by GetAdjacentBlocks,
        /// small-block merging and Postcompute.
        /// </summary>
        public void SetSuccessiveFailureInfo(KeyedHashset<string, AdjacentBlockJointID> adjacentBlocks)
        {
            _isSuccessiveFailure = true;
            _adjacentBlocks = adjacentBlocks;
        }

        /// <summary>
        /// Turns on sampling; the values are read only when Run reaches RunProbabilistic.
        /// </summary>
        public void SetProbabilisticInfo(eSamplingMethod sampling_method, int num_samples)
        {
            _isProbabilistic = true;
            _numSamples = num_samples;
            _samplingMethod = sampling_method;
        }

        /// <summary>
        /// Always computes the deterministic pass first, because the probabilistic pass reuses its
        /// block list and results.
        /// </summary>
        public void Run(RFCBackgroundWorker bw)
        {
            // Clears statistics from any earlier run so GetStatsResults returns null for a
            // deterministic run.
            _stats_results = null;

            // Sample -1 marks the base run; detailed results and progress reports are kept only
            // when no sampling follows, so the sampling loop owns the progress bar in
            // probabilistic runs.
            RunSingleSample(_jointID2JointProperties, _materialProperties, -1, out _blockResults, recordDetailedResults: !_isProbabilistic, bw: _isProbabilistic ? null : bw);

            if (_isProbabilistic)
            {
                RunProbabilistic(bw);
            }
        }

        /// <summary>
        /// Returns the statistics of the last probabilistic run, or null after a deterministic one.
        /// </summary>
        public StatisticalResults GetStatsResults()
        {
            return _stats_results;
        }

        /// <summary>
        /// Null-conditional, so these two properties return null until SetModelerInfo has built the
        /// force setup.
        /// </summary>
        public BoltResultsV2 BoltResults { get { return _external_forces_compute?.BoltResults; } }
        public WaterPressureResults WaterPressureResults { get { return _external_forces_compute?.WaterPressureResults; } }
        /// <summary>
        /// Results of the deterministic pass; in probabilistic runs, per-sample results go only
        /// into the statistics object.
        /// </summary>
        public IList<BlockResults> KinematicBlockResults { get { return _blockResults; } }

        /// <summary>
        /// Draws a joint and material property set for each sample, reruns the analysis with it,
        /// and adds each sample's results to the statistics, then records failure probabilities.
        /// Blocks that fail in one sample do not stop the loop; their errors are thrown together
        /// after all samples.
        /// </summary>
        void RunProbabilistic(RFCBackgroundWorker bw)
        {
            // The message shows a one-based sample number, so sample 0 of 100 is reported as "1 of
            // 100".
            string msg = "Computing sample {0} of {1}";

            if (bw != null && bw.CancellationPending)
            {
                return;
            }

            bw?.ReportProgress(0, string.Format(msg, 1, _numSamples));

            // The statistics are indexed by the block IDs of the deterministic pass, so that pass
            // must have finished first.
            _stats_results = new StatisticalResults(_blockResults.Select(b => b.BlockID),
                _jointID2JointProperties.Values,
                _materialProperties, _numSamples);


            // This local function hides the class-level IsJointInUse within this method and
            // applies the same test on the analysed block set.
            bool IsJointInUse(string joint_id)
            {
                return _blockDefinitions.Any(block => block.JointFaceID2Meshes.ContainsKey(joint_id));
            }

            IEnumerable<GroundwaterMaterialProperty> GetMaterialPropertiesInUse()
            {
                HashSet<string> usedMaterialIDs = new HashSet<string>();
                // Collects the material IDs of every subvolume of the analysed blocks; the HashSet
                // drops repeated IDs.
                foreach (var sub_vol in _blockDefinitions.SelectMany(b => b.Subvolumes))
                {
                    usedMaterialIDs.Add(sub_vol.MaterialID);
                }

                return _materialProperties.Where(x => usedMaterialIDs.Contains(x.PropertyID));
            }


            // From the inputs, record only the joints that were used in kinematics
            Dictionary<string, MaterialDependentJointProperty> usedJointProperties = new Dictionary<string, MaterialDependentJointProperty>();
            // Only joints that appear on an analysed block are passed to the sampler, so joints
            // that never touch those blocks are not sampled.
            foreach (var kv in _jointID2JointProperties)
            {
                if (IsJointInUse(kv.Key))
                {
                    usedJointProperties[kv.Key] = kv.Value;
                }
            }

            // From the inputs, record only the materials that were used in kinematics
            IEnumerable<GroundwaterMaterialProperty> usedMaterialProperties = GetMaterialPropertiesInUse();

            // The helper receives only the joints and materials in use.
            ProbabilisticHelper prob_helper = new ProbabilisticHelper(_samplingMethod, _numSamples, usedJointProperties, usedMaterialProperties);

            // With no random properties, every sample would match the deterministic pass, so those
            // results are recorded _numSamples times instead of being recomputed.
            if (!prob_helper.AnyStats)
            {
                for (int sample = 0; sample < _numSamples; ++sample)
                {
                    _stats_results.AddRun(_blockResults,
                        usedJointProperties.Values,
                        usedMaterialProperties,
                        sample);

                    if (bw != null && bw.CancellationPending)
                    {
                        return;
                    }

                    // Progress uses integer division: sample 49 of 200 gives 49 * 100 / 200 = 24
                    // percent.
                    bw?.ReportProgress((sample) * 100 / _numSamples, string.Format(msg, Math.Min(sample + 1, _numSamples), _numSamples));
                }

                // Probabilities are recorded against the deterministic block list in both
                // branches.
                _stats_results.RecordProbabilitiesOfFailure(_blockResults, _numSamples);
                return;
            }

            // Collects per-sample failures so the loop keeps going after a sample with block
            // errors.
            List<ProbabilisticBlockKinematicEngineException> outer_exceptions = new List<ProbabilisticBlockKinematicEngineException>();
            for (int sample = 0; sample < _numSamples; ++sample)
            {
                // Both property sets are taken for the same sample index, so joints and materials
                // of one sample are recorded together.
                Dictionary<string, MaterialDependentJointProperty> jointID2SampleJointProperty = prob_helper.GetJointID2SampleJointProperty(sample);
                GroundwaterMaterialProperty[] sampleMaterialProperties = prob_helper.GetSampleMaterialStrengths(sample);

                IList<BlockResults> blockResults = null;
                try
                {
                    // The out parameter writes directly to blockResults, so when the aggregate
                    // exception escapes after the list has been created, the list with the blocks
                    // computed so far is still recorded below.
                    RunSingleSample(jointID2SampleJointProperty, sampleMaterialProperties, sample, out blockResults);
                }
                catch (AggregateSuccessiveFailureBlockKinematicEngineException e)
                {
                    // Wraps the aggregate with its sample index so each failing sample can be
                    // traced afterwards.
                    outer_exceptions.Add(new ProbabilisticBlockKinematicEngineException("Could not compute kinematics for some blocks in sample", e, sample));
                }

                _stats_results.AddRun(blockResults,
                    jointID2SampleJointProperty.Values,
                    sampleMaterialProperties,
                    sample);

                // Cancellation is checked after the sample is recorded, so a cancelled run keeps
                // the samples done so far but skips the failure probabilities.
                if (bw != null && bw.CancellationPending)
                {
                    return;
                }

                bw?.ReportProgress((sample) * 100 / _numSamples, string.Format(msg, Math.Min(sample + 1, _numSamples), _numSamples));
            }

            _stats_results.RecordProbabilitiesOfFailure(_blockResults, _numSamples);
            if (outer_exceptions.Any())
            {
                // Thrown only after failure probabilities are recorded, so the statistics stay
                // available to the caller.
                throw new AggregateProbabilisticBlockKinematicEngineException("Could not compute kinematics for some blocks in some samples", outer_exceptions);
            }
        }

        /// <summary>
        /// Builds the surface of each block and configures one ExternalForceCompute with gravity,
        /// geology, seismic, water, traction, bolt, shotcrete and support pressure inputs, in that
        /// order.
        /// </summary>
        private void SetupExternalForces(IEnumerable<BlockDefinition> blocks,
            IEnumerable<GeologyVolume> geologyVolumes,
            IEnumerable<WaterSurface> waterSurfaces,
            IEnumerable<IWaterPressureGrid2D> waterGrids2D,
            IEnumerable<IWaterPressureGrid3D> waterGrids3D,
            bool useRuWater,
            ISeismicLoad seismicLoad,
            IEnumerable<Tuple<AreaLoad, eDesignFactor>> areaLoads,
            IEnumerable<Tuple<LineLoad, eDesignFactor>> lineLoads,
            IEnumerable<Tuple<PointLoad, eDesignFactor>> pointLoads,
            IEnumerable<IIntersectableBolt> bolts,
            IEnumerable<IBoltProperty> boltProperties,
            IEnumerable<SupportPressure> supportPressures,
            IEnumerable<ShotcreteLayer> shotcreteLayers,
            IEnumerable<ShotcreteProperty> shotcreteProperties,
            Vector3D gravityDirection,
            RFCBackgroundWorker bw = null)
        {
            // Rebuilt on every call, so a repeated SetModelerInfo replaces the surfaces; a
            // repeated block ID keeps the last surface.
            _blockID2BlockSurface = new Dictionary<string, BlockSurface3D>();
            foreach (BlockDefinition block in blocks)
            {
                _blockID2BlockSurface[block.BlockID] = block.GetBlockSurface();
            }

            _external_forces_compute = new ExternalForceCompute(_designStandards);

            // Gravity is set first, before any of the other loads are set up.
            _external_forces_compute.SetGravityVector(gravityDirection);

            _external_forces_compute.SetGeologyVolumes(geologyVolumes);
            _external_forces_compute.SetSeismicLoading(seismicLoad);
            _external_forces_compute.SetupWaterSurfaces(waterSurfaces, bw);
            _external_forces_compute.SetupWaterPressureGrids(waterGrids2D, waterGrids3D, bw);
            // Ru-based water pressure is added from the geology volumes only when requested, on
            // top of any surfaces or grids set up above.
            if (useRuWater)
            {
                _external_forces_compute.SetupRuWaterPressure(geologyVolumes);
            }
            _external_forces_compute.SetupTractions(areaLoads, lineLoads, pointLoads, bw);

            _external_forces_compute.SetupBolts(bolts, boltProperties);
            _external_forces_compute.SetupShotcrete(shotcreteLayers, shotcreteProperties, bw);

            _external_forces_compute.SetupSupportPressures(supportPressures, bw);
        }

        /*
         * Single sample loop
         */
        void RunSingleSample(Dictionary<string, MaterialDependentJointProperty> jointID2JointProperties, IEnumerable<GroundwaterMaterialProperty> materialProperties,
            int sample, out IList<BlockResults> blockResults, bool recordDetailedResults = false, RFCBackgroundWorker bw = null)
        {
            // ToDictionary throws ArgumentException when two material properties share a
            // PropertyID.
            var pID2GMP = materialProperties.ToDictionary(p => p.PropertyID, p => p);

            // Precompute area, volume, weight, and centroid, and add to the collection of blockResults
            List<BlockKinematicEngineException> precompute_exceptions = new List<BlockKinematicEngineException>();
            // Created before any block is processed, so the caller's out variable holds this list
            // even when an exception follows.
            blockResults = new List<BlockResults>(_blockDefinitions.Count);
            foreach (BlockDefinition block in _blockDefinitions)
            {
                BlockResults block_result = new BlockResults(block.BlockID);

                try
                {
                    // Computes area, volume, weight and centroid from the subvolumes; an error is
                    // recorded, and the block still enters the list.
                    block_result.Precompute(pID2GMP, block.Subvolumes, _minBlockVolume, _designStandards);
                }
                catch (KinematicEngineException kee)
                {
                    precompute_exceptions.Add(new BlockKinematicEngineException(kee.Message, kee, block_result.BlockID));
                }

                blockResults.Add(block_result);
            }
            // Every block is tried first, so the aggregate lists all failing blocks; iteration -1
            // marks the precompute step.
            if (precompute_exceptions.Any())
            {
                throw new AggregateSuccessiveFailureBlockKinematicEngineException("Could not precompute kinematics for some blocks", precompute_exceptions, -1);
            }


            /*
             * start the iterations for successive failure
             */

            // create a block collection to facilitate operations on blocks for successive failure
            BlockCollection blocks = new BlockCollection(_blockDefinitions, blockResults);

            // determine all of the blocks we will be performing analysis for
            // freeFaceBlocks contains blocks with a free face
            List<BlockDefinition> freeFaceBlocks = _freeFaceBlockDefinitions.Where(b => blocks.GetComputedBlock(b.BlockID)?.IsSmall == false).ToList();
            List<string> freeFaceBlockIds = freeFaceBlocks.Select(b => b.BlockID).ToList();

            // Successive failure needs adjacency data and may analyse blocks beyond this first
            // free-face set in later iterations.
            if (_isSuccessiveFailure)
            {
                SuccessiveFailure(blocks, jointID2JointProperties, materialProperties, freeFaceBlockIds, recordDetailedResults, bw);
            }
            else
            {
                List<BlockKinematicEngineException> blockKinematicEngineExceptions;
                RunSingleStage(blocks, freeFaceBlockIds, jointID2JointProperties, materialProperties,
                    1, recordDetailedResults, bw, out blockKinematicEngineExceptions);

                // A cancelled stage returns null exceptions, which this null check covers.
                if (blockKinematicEngineExceptions != null && blockKinematicEngineExceptions.Any())
                {
                    throw new AggregateSuccessiveFailureBlockKinematicEngineException("Could not compute kinematics for some blocks", blockKinematicEngineExceptions, 1);
                }
            }

            // Runs after all stages so failed depths use the final failing set; an aggregate
            // thrown above skips it.
            Postcompute(blocks);
        }

        /*
         * Run a single stage - there will be a single stage for non-successive failure runs, and one per failure iteration for succesive runs
         */
        private void RunSingleStage(BlockCollection blocks, List<string> block_ids_for_analysis,
            Dictionary<string, MaterialDependentJointProperty> jointID2JointProperties, IEnumerable<GroundwaterMaterialProperty> materialProperties,
            int failureIteration, bool recordDetailedResults, RFCBackgroundWorker bw, out List<BlockKinematicEngineException> blockKinematicEngineExceptions,
            List<string> failed_block_ids = null, HashSet<string> errorAdjacentBlocks = null)
        {
            // Assigned first so the out parameter is set on early cancellation returns; callers
            // treat null as no errors.
            blockKinematicEngineExceptions = null;

            string msg = "Computing kinematics on block {0} of {1} - failureIteration {2}";

            // One lock guards the shared exception list, the failure flags set in the error paths
            // and the progress counter inside the parallel loop.
            object block_lock = new object();
            int num_blocks_computed = 0;
            int num_blocks = block_ids_for_analysis.Count;

            if (bw != null && bw.CancellationPending)
            {
                return;
            }

            // The first report shows block 1 before any block finishes.
            bw?.ReportProgress(0, string.Format(msg, 1, num_blocks, failureIteration));

            List<BlockKinematicEngineException> exceptions = new List<BlockKinematicEngineException>();
            Parallel.ForEach(block_ids_for_analysis, block_id =>
            {
                // Merged blocks are included in this lookup, so a block ID replaced by a merged
                // block earlier resolves to the merged definition.
                BlockDefinition block = blocks.GetBlockDefinition(block_id, ignoreMergedBlocks: false);
                BlockResults block_results = blocks.GetComputedBlock(block_id);

                // failed_block_ids is passed on to joint setup for each joint.
                List<KinematicsJoint<IJointShearStrength>> joints = GetJoints(block, block_results, jointID2JointProperties, recordDetailedResults, failed_block_ids);

                // Compute kinematics on the block
                try
                {
                    // Blocks next to a block that errored in the previous iteration are not
                    // computed; if still removable they are marked failing in this iteration and
                    // reported as errors.
                    if (errorAdjacentBlocks != null && errorAdjacentBlocks.Contains(block_id))
                    {
                        lock (block_lock)
                        {
                            // The removable flag comes from an earlier computation of this result.
                            if (block_results.IsRemovable)
                            {
                                block_results.IsFailing = true;
                                block_results.FailureIteration = failureIteration;
                            }
                            exceptions.Add(new BlockKinematicEngineException("Could not compute block", new KinematicEngineException("Adjacent block in previous failure iteration not computed"), block.BlockID));
                        }
                    }
                    else
                    {
                        // ComputeBlock runs outside the lock; each parallel task works on its own
                        // block result.
                        ComputeBlock(block_results, block, joints, materialProperties, recordDetailedResults);
                    }
                }
                catch (KinematicEngineException e)
                {
                    lock (block_lock)
                    {
                        // Only removable blocks are marked failing on error.
                        if (block_results.IsRemovable)
                        {
                            block_results.IsFailing = true;
                            block_results.FailureIteration = failureIteration;
                        }
                        exceptions.Add(new BlockKinematicEngineException("Could not compute block", e, block.BlockID));
                    }
                }

                // With only free-face joints there is nothing to slide on, so the block takes the
                // lowest factor of safety among its adjacent blocks; a block with no adjacency
                // keeps its computed value.
                if (joints.Count(j => !j.IsFreeFace) == 0)
                {
                    List<AdjacentBlockJointID> adj_blocks = GetAdjacentBlocks(block);
                    if (adj_blocks != null && adj_blocks.Count > 0)
                    {
                        block_results.FactorOfSafety = blocks.FindMinAdjacentFactorOfSafety(adj_blocks);
                    }
                }

                // Stamps the current iteration on any failing block, including those whose flag
                // was set by ComputeBlock.
                if (block_results.IsFailing)
                {
                    block_results.FailureIteration = failureIteration;
                }

                //Report Progress of Parallel Operation

                lock (block_lock)
                {
                    // update the progress bar
                    int num_blocks_computed_current = ++num_blocks_computed;
                    if (bw != null && bw.CancellationPending)
                    {
                        return;
                    }
                    // The percentage counts finished blocks while the message shows the next one:
                    // after 3 of 12, it reports 25 percent and "block 4 of 12".
                    bw?.ReportProgress(num_blocks_computed_current * 100 / num_blocks, string.Format(msg, Math.Min(num_blocks_computed_current + 1, num_blocks), num_blocks, failureIteration));
                }
            });

            /*
             * Perform post-block kinematic computations
             */
            //create a bag of block ids to determine all of the blocks we will be performing min factor of safety for
            var smallBlockIds = blocks.GetSmallBlockIds();
            // Post-processing runs sequentially after the parallel loop, so merged blocks are
            // built from completed neighbour results.
            msg = $"Post-processing - failureIteration {failureIteration}";
            for (int i = 0; i < smallBlockIds.Count; i++)
            {
                if (bw != null && bw.CancellationPending)
                {
                    return;
                }
                bw?.ReportProgress((i) * 100 / smallBlockIds.Count, msg);

                string blockID = smallBlockIds[i];

                HashSet<AdjacentBlockJointID> adjJointIDs = null;
                // _adjacentBlocks may be null outside successive failure; adjJointIDs then stays
                // null for the lookup below.
                _adjacentBlocks?.TryGetValue(blockID, out adjJointIDs);

                // Larger neighbours are tried first, and the first removable merge ends the search
                // for this small block.
                List<string> adjacentNonRemovableBlockIdsSortedByDecreasingVolume = blocks.GetAdjacentNonRemovableBlockIdsSortedByDecreasingVolume(blockID, adjJointIDs);
                if (adjacentNonRemovableBlockIdsSortedByDecreasingVolume != null)
                {
                    // Loop through sorted neighbour volumes
                    foreach (string adjacentNonRemovableBlockId in adjacentNonRemovableBlockIdsSortedByDecreasingVolume)
                    {
                        // Retrieve block definition of merged block
                        MegaBlockDefinition removableMergedBlock = blocks.GetMergedBlock(adjacentNonRemovableBlockId, blockID);

                        // Get joints for merged block
                        var merged_block_joints_for_checking = GetJoints(removableMergedBlock, null, jointID2JointProperties, recordDetailedResults, failed_block_ids);
                        // Free-face joints are excluded because removability depends only on the
                        // bounding joint half-spaces.
                        var removableMergeJointNormals = merged_block_joints_for_checking.Where(j => !j.IsFreeFace).Select(j => j.InwardNormal).ToList();

                        // Passing null results makes GetJoints skip storing BlockJoints for this
                        // trial merge.
                        bool isMergedBlockRemovable = BlockTheoryRemovability.IsBlockRemovable(removableMergeJointNormals);

                        // Merged Block CanBeRemoved?
                        if (isMergedBlockRemovable)
                        {
                            // (b1) Add block to block collection of blockResults
                            blocks.AddMergedBlock(removableMergedBlock, adjacentNonRemovableBlockId);
                            // Once added, the merged block's results are stored under the
                            // neighbour's ID.
                            BlockResults mergedBlockResult = blocks.GetComputedBlock(adjacentNonRemovableBlockId);

                            // (b2) Get joints
                            var merged_block_joints = GetJoints(removableMergedBlock, mergedBlockResult, jointID2JointProperties, recordDetailedResults, failed_block_ids);

                            // (b3) Compute block
                            try
                            {
                                // The merged block goes through the full removability, force and
                                // factor of safety chain.
                                ComputeBlock(mergedBlockResult, removableMergedBlock, merged_block_joints, materialProperties, recordDetailedResults);
                            }
                            catch (KinematicEngineException e)
                            {
                                // Mirrors the parallel error path but without the lock, since this
                                // loop is sequential.
                                if (mergedBlockResult.IsRemovable)
                                {
                                    mergedBlockResult.IsFailing = true;
                                    mergedBlockResult.FailureIteration = failureIteration;
                                }
                                exceptions.Add(new BlockKinematicEngineException("Could not compute block", e, mergedBlockResult.BlockID));
                            }

                            // (b4) Check if block failed 
                            if (mergedBlockResult.IsFailing)
                            {
                                // (b5) if block fails, set failure iteration
                                mergedBlockResult.FailureIteration = failureIteration;
                                // Both branches stop after the first removable merge, so each
                                // small block is merged at most once per stage.
                                break;
                            }
                            else
                            {
                                // (b6) if block passes, break inner loop of merged blocks and move to the next block
                                break;
                            }
                        }
                    }
                }
            }

            // Assigned only at the end; a stage cancelled earlier leaves the out value null.
            blockKinematicEngineExceptions = exceptions;
        }

        /// <summary>
        /// Passes the block's free-face meshes and vertices to ComputeBlockResults.
        /// </summary>
        private void ComputeBlock(BlockResults blockResults, BlockDefinition blockDefinition, List<KinematicsJoint<IJointShearStrength>> kinematicJoints, IEnumerable<GroundwaterMaterialProperty> materialProperties, bool recordDetailedResults)
        {
            ComputeBlockResults(blockResults, kinematicJoints, blockDefinition.FreeFaceID2Meshes, blockDefinition.Vertices, materialProperties, recordDetailedResults);
        }

        /// <summary>
        /// Runs the per-block chain: free-face area, removability, active forces, sliding direction
        /// with bolt and seismic iteration, factor of safety, and for failing blocks the required
        /// support pressure. Each early return stores stable or non-removable results.
        /// </summary>
        private void ComputeBlockResults(BlockResults blockResults, List<KinematicsJoint<IJointShearStrength>> joints, KeyedList<string, MaterialMesh> freeFaceID2MaterialMeshes, KeyedHashset<Point3D, string> vertices, IEnumerable<GroundwaterMaterialProperty> materialProperties, bool recordDetailedResults)
        {
            // get free face area
            List<Mesh> allFreeFaceMeshes = null;
            if (freeFaceID2MaterialMeshes != null)
            {
                // Only the key for the current setting is read, so underground runs ignore
                // daylight faces and the reverse.
                if (_isUnderground)
                {
                    if (freeFaceID2MaterialMeshes.TryGetValue("EXCAVATION_UNDERGROUND_FACE", out var t))
                    {
                        allFreeFaceMeshes = t.Select(m => m.Mesh).ToList();
                    }
                }
                else
                {
                    if (freeFaceID2MaterialMeshes.TryGetValue("EXCAVATION_FACE", out var t))
                    {
                        allFreeFaceMeshes = t.Select(m => m.Mesh).ToList();
                    }
                }
            }

            // Geometric joint properties are recorded only in detailed runs.
            if (recordDetailedResults)
            {
                foreach (var joint in joints)
                {
                    joint.ComputeAndRecordGeometricProperties(allFreeFaceMeshes);
                }
            }

            // When free-face meshes exist, their area replaces any earlier value.
            if (allFreeFaceMeshes != null && allFreeFaceMeshes.Any())
            {
                blockResults.FreeFaceArea = Block.ComputeFreeFaceArea(allFreeFaceMeshes);
            }
            else if (blockResults.FreeFaceArea == 0 && !joints.Any(j => j.IsFreeFace))
            {
                blockResults.SetResultsForNonRemovableBlock();
                return;
            }

            //Step 1 exclude the free face joints and check whether the block is removable
            var nonFreeFaceJoints = joints.Where(j => !j.IsFreeFace);
            // Removability is judged only from the inward normals of the bounding joints.
            blockResults.IsRemovable = BlockTheoryRemovability.IsBlockRemovable(nonFreeFaceJoints.Select(j => j.InwardNormal).ToList());

            if (!blockResults.IsRemovable)
            {
                blockResults.SetResultsForNonRemovableBlock();
                return;
            }

            //Step 2.1 compute forces
            var blockForceCompute = new BlockForceCompute(blockResults.BlockID, _external_forces_compute,
                new HashSet<string> { "EXCAVATION_UNDERGROUND_FACE" },
                new HashSet<string> { "EXCAVATION_UNDERGROUND_FACE", "EXCAVATION_FACE" },
                _isMetric);

            // The free-face meshes are converted to the dictionary form that the force routines
            // take.
            var materialMeshesDict = BlockGeneratorUtility.ConvertMaterialMeshKeyedList(freeFaceID2MaterialMeshes);

            // Material properties are keyed by PropertyID again here because this method receives
            // them as a sequence; a duplicate ID throws.
            var activeForce = blockForceCompute.ComputeActiveForces(blockResults.Weight, joints, materialMeshesDict, _blockID2BlockSurface[blockResults.BlockID], materialProperties.ToDictionary(p => p.PropertyID, p => p));

            // Step 2.2 compute the sliding direction
            var slidingInfo = SlidingDirectionCompute.ComputeSlidingDirection(activeForce, nonFreeFaceJoints);
            // An invalid direction means the active force gives no sliding mode; the direction is
            // still stored and the block is set stable.
            if (!slidingInfo.IsValid())
            {
                blockResults.SlidingDirection = slidingInfo.sliding_direction;
                blockResults.SetResultsForStableBlock();
                return;
            }

            // Step 2.3 - iterate to compute:
            //   - reinforcement forces (rock bolt)
            //   - seismic forces
            // to converge on the sliding direction
            Vector3D converged_active_forces = null;
            int i_iter;
            // Bolt and seismic forces depend on the sliding direction and change it in turn, so
            // they are recomputed until two directions agree.
            for (i_iter = 0; i_iter < MAX_ITER_FORCES_VS_SLIDING_DIR; ++i_iter)
            {
                var previous_sliding_direction = slidingInfo.sliding_direction;

                // Both loads are computed against the direction from the previous pass, then added
                // to the fixed active force.
                var activeBoltForceVector = blockForceCompute.ComputeActiveBoltForceVector(slidingInfo, _blockID2BlockSurface[blockResults.BlockID]);
                var activeSeismicForceVector = blockForceCompute.ComputeSeismicForceVectorAlongSlidingDirection(blockResults.Weight, slidingInfo);

                converged_active_forces = activeForce + activeBoltForceVector + activeSeismicForceVector;

                // The new direction is taken from the total force on the same bounding joints.
                slidingInfo = SlidingDirectionCompute.ComputeSlidingDirection(converged_active_forces, nonFreeFaceJoints);
                if (!slidingInfo.IsValid())
                {
                    blockResults.SlidingDirection = slidingInfo.sliding_direction;
                    blockResults.SetResultsForStableBlock();
                    return;
                }

                var current_sliding_direction = slidingInfo.sliding_direction;

                // Agreement within 1e-3 counts as converged; the loop runs at most 20 times.
                if (Vector3D.AreCoincident(previous_sliding_direction, current_sliding_direction, 1e-3))
                {
                    break; // convergence criteria reached
                }
            }
            // i_iter reaches the limit only when no pass met the tolerance; such blocks are set
            // stable with no sliding joints recorded.
            if (i_iter == MAX_ITER_FORCES_VS_SLIDING_DIR)
            {
                blockResults.SetResultsForStableBlock();
                return;
            }

            blockResults.SlidingDirection = slidingInfo.sliding_direction;
            // Sliding joints are stored only after convergence.
            blockResults.SlidingJoints = slidingInfo.GetAllSlidingJoints().ToArray();

            // Step 2.4 - iterate through the joints to obtain resisting forces to compute factor of safety, required support pressures to obtain desired factor of safety and stability
            var passiveForce = blockForceCompute.ComputePassiveForces(materialMeshesDict, slidingInfo, _blockID2BlockSurface[blockResults.BlockID]);

            // Uses the converged total active force and the passive force for this direction, with
            // bolts included; the out values are stored as resisting and driving forces.
            blockResults.FactorOfSafety = FactorOfSafetyCompute.ComputeFactorOfSafety(out double resistingForce, out double drivingForce, joints, slidingInfo, converged_active_forces, passiveForce, _designStandards, includeBolts:true);
            blockResults.ResistingForce = resistingForce;
            blockResults.DrivingForce = drivingForce;
            // Strictly below: with a design value of 1.5, a factor of 1.49 fails and 1.5 passes.
            blockResults.IsFailing = blockResults.FactorOfSafety < _designFS;

            if (!blockResults.IsFailing)
            {
                // Stable blocks need no support.
                blockResults.RequiredSupportPressure = 0.0;
                return;
            }

            // A zero free-face area would make kh infinite, so the pressure search is skipped and
            // RequiredSupportPressure is left unchanged.
            if (blockResults.FreeFaceArea != 0)
            {
                // Worked example: design factor 1.5, weight 300 and free-face area 20 give kh =
                // 1.5 * 300 / 20 = 22.5, in the units of weight per area.
                double kh = _designFS * blockResults.Weight / blockResults.FreeFaceArea;
                if (FactorOfSafetyCompute.ComputeRequiredSupportPressure(out double p, _designFS, allFreeFaceMeshes, kh, joints, slidingInfo, converged_active_forces, passiveForce, _designStandards))
                {
                    blockResults.RequiredSupportPressure = p;
                }
                else
                {
                    blockResults.RequiredSupportPressure = -2; // Inestimable 
                }
            }
        }

        /*
         * Run the successive failure algorithm
         */
        void SuccessiveFailure(BlockCollection blockCollection,
            Dictionary<string, MaterialDependentJointProperty> jointID2JointProperty, IEnumerable<GroundwaterMaterialProperty> materialProperties,
            List<string> first_blocks_for_analysis,
            bool recordDetailedResults, RFCBackgroundWorker bw)
        {
            // Determine if a block
            // - fails
            // - creates new block removals
            // - is an 'orphan' failed block due to an unremoved adjacent block; the 'orphan' can become removable later
            // (1) start the loop, counting iterations
            // (2) run the next set of blocks for analysis
            //     + progress bar needed for this step
            // (3) determine blocks that failed. failed blocks are always new block removals since they are removable. these are added to the block removal list
            //     + record the failure iteration as the current iteration count
            //     + mark the block as failing
            // (4) determine blocks to analyze next loop

            // next loop iteration
            int successiveFailureIteration = 1;

            //blocks to analyze for curreent successive failure iteration
            List<string> cur_blocks_for_analysis = first_blocks_for_analysis;

            //block ids failed in previous sucessive failure iteration
            List<string> prev_failed_block_ids = null; // needed to check for removability

            // ids of orphan blocks that will require post-processing
            HashSet<string> orphan_ids = new HashSet<string>();

            // Collects errors from every iteration so the loop keeps going after a stage with
            // block errors.
            List<BlockKinematicEngineException> outer_exceptions = new List<BlockKinematicEngineException>();

            // ids of the blocks that could not be computed in any failure iteration
            HashSet<string> all_error_block_ids = new HashSet<string>();

            // ids of the orphan blocks of all failure iterations
            HashSet<string> all_orphan_ids = new HashSet<string>();

            /*
             * Do successive analyses
             */
            while (cur_blocks_for_analysis.Count() != 0)
            {
                /*
                 * Run a single successive failure iteration. Update data and record when blocks fail. Determine the next set of blocks to analyze
                 */

                List<BlockKinematicEngineException> iterationExceptions;
                // orphan_ids holds the neighbours of blocks that errored in the previous
                // iteration; the first iteration passes an empty set.
                RunSingleStage(blockCollection, cur_blocks_for_analysis, jointID2JointProperty, materialProperties,
                    successiveFailureIteration, recordDetailedResults, bw, out iterationExceptions, prev_failed_block_ids, orphan_ids);
                // Cleared right after use so it can be refilled with this iteration's neighbours.
                orphan_ids.Clear();

                if (iterationExceptions != null && iterationExceptions.Any())
                {
                    outer_exceptions.AddRange(iterationExceptions);

                    // Record the blocks adjacent to the blocks that could not be computed
                    IEnumerable<string> error_block_ids = iterationExceptions.Select(e => e.BlockID);
                    foreach (string failing_block_id in error_block_ids)
                    {
                        // Every neighbour of an errored block becomes an orphan for the next
                        // iteration, whatever its own state.
                        if (_adjacentBlocks.TryGetValue(failing_block_id, out var failed_block_adj_joint_ids))
                        {
                            orphan_ids.AddRange(failed_block_adj_joint_ids.Select(a => a.BlockID));
                        }
                    }

                    // Errored blocks are remembered for all iterations so the last stage does not
                    // retry them.
                    all_error_block_ids.AddRange(error_block_ids);
                    all_orphan_ids.AddRange(orphan_ids);
                }

                // The failed set is read after the stage so the next stage sees this iteration's
                // failures.
                prev_failed_block_ids = blockCollection.GetFailedBlockIDs();

                //identify the next blocks to analyze
                List<string> next_blocks_for_analysis = blockCollection.GetNextBlocksToAnalyze(successiveFailureIteration, _adjacentBlocks);

                cur_blocks_for_analysis = next_blocks_for_analysis;

                //increment the iteration count
                ++successiveFailureIteration;
            }

            // Analyze the blocks that remain uncomputed, except the blocks that could not be computed
            var uncomputed_block_ids = blockCollection.GetUncomputedBlockIds().Except(all_error_block_ids).ToList();

            List<BlockKinematicEngineException> blockKinematicEngineExceptions;
            // all_orphan_ids covers every iteration, so every neighbour of an errored block is
            // reported here instead of being computed.
            RunSingleStage(blockCollection, uncomputed_block_ids, jointID2JointProperty, materialProperties,
                successiveFailureIteration, recordDetailedResults, bw, out blockKinematicEngineExceptions,
                prev_failed_block_ids, all_orphan_ids);

            if (blockKinematicEngineExceptions != null)
                outer_exceptions.AddRange(blockKinematicEngineExceptions);

            if (outer_exceptions != null && outer_exceptions.Any())
            {
                // The aggregate carries the number of the last stage run.
                throw new AggregateSuccessiveFailureBlockKinematicEngineException("Could not compute kinematics for some blocks in some failure iteration(s)", outer_exceptions, successiveFailureIteration);
            }
        }

        /// <summary>
        /// Builds one kinematics joint per joint face of the block, with the plane, meshes and
        /// properties of that joint, and sets up its adjacency. Both lookups throw
        /// KeyNotFoundException for a joint missing from either dictionary.
        /// </summary>
        List<KinematicsJoint<IJointShearStrength>> GetJoints(BlockDefinition block, BlockResults block_results,
            Dictionary<string, MaterialDependentJointProperty> _jointID2JointProperty, bool recordDetailedResults,
            List<string> failed_block_ids = null)
        {
            //Get all the block adjacency that belong to a certain combined block
            var blockAdj = GetAdjacentBlocks(block);

            /*
             * (1) compute fundamental joint information needed for kinematics
             * (2) evaluate if a joint can be neighbour
             */
            List<BlockJoint> blockJoints = new List<BlockJoint>();

            List<KinematicsJoint<IJointShearStrength>> joints = new List<KinematicsJoint<IJointShearStrength>>();
            foreach (var pair in block.JointFaceID2Meshes)
            {
                string jointID = pair.Key;
                List<MaterialMesh> meshes = pair.Value;
                var jointP = _jointID2JointPlaneEquations[jointID];
                var jointProperties = _jointID2JointProperty[jointID];

                //create kinematics joint
                KinematicsJoint<IJointShearStrength> joint = new KinematicsJoint<IJointShearStrength>(jointID, jointP, meshes.ConvertMaterialMeshList(), jointProperties);


                // Setup neighbour to the joint
                System.Collections.Generic.IEnumerable<AdjacentBlockJointID> block_jointAdjacency = blockAdj;
                // Each joint only sees adjacency entries on its own joint ID.
                if (block_jointAdjacency != null)
                {
                    block_jointAdjacency = block_jointAdjacency.Where(id => id.JointID == jointID);
                }

                // failed_block_ids is passed on so the adjacency setup can take failed neighbours
                // into account.
                joint.SetupAdjacencies(out var jointResult, out var freeFaceResult, recordDetailedResults, block_jointAdjacency, failed_block_ids);
                if (jointResult != null)
                {
                    blockJoints.Add(jointResult);
                }
                if (freeFaceResult != null)
                {
                    blockJoints.Add(freeFaceResult);
                }

                joints.Add(joint);
            }

            // BlockJoints is stored only when a result object is given; trial merges pass null and
            // leave results untouched.
            if (block_results != null)
            {
                block_results.BlockJoints = blockJoints.ToArray();
            }
            return joints;
        }

        /// <summary>
        /// Returns an empty list, not null, when no adjacency map is set.
        /// </summary>
        private List<AdjacentBlockJointID> GetAdjacentBlocks(BlockDefinition block)
        {
            List<AdjacentBlockJointID> adjacentBlocks = new List<AdjacentBlockJointID>();

            if (_adjacentBlocks != null)
            {
                // A merged block gathers the adjacencies of all its members, dropping entries on
                // meshes removed in the merge.
                if (block is MegaBlockDefinition megablock)
                {
                    foreach (var block_id in megablock.BlockIDsMerged)
                    {
                        HashSet<AdjacentBlockJointID> adjacents = null;
                        _adjacentBlocks?.TryGetValue(block_id, out adjacents);

                        if (adjacents != null)
                        {
                            // An entry is kept when its joint has no removed meshes or its mesh is
                            // not among them.
                            var keptAdjacents = adjacents.Where(id =>
                                !megablock.JointFaceID2MeshIDsRemoved.ContainsKey(id.JointID) ||
                                !megablock.JointFaceID2MeshIDsRemoved[id.JointID].Contains(id.MaterialMeshID));
                            adjacentBlocks.AddRange(keptAdjacents);
                        }
                    }
                }
                else
                {
                    HashSet<AdjacentBlockJointID> adjacents = null;
                    _adjacentBlocks?.TryGetValue(block.BlockID, out adjacents);

                    if (adjacents != null)
                    {
                        adjacentBlocks.AddRange(adjacents);
                    }
                }
            }

            return adjacentBlocks;
        }

        /// <summary>
        /// Chooses between the underground and daylight subsets; successive failure does not change
        /// this starting set.
        /// </summary>
        private List<BlockDefinition> _freeFaceBlockDefinitions
        {
            get
            {
                if (_isUnderground)
                {
                    return _excavationBlockDefinitions;
                }
                return _daylightBlockDefinitions;
            }
        }

        /// <summary>
        /// Successive failure analyses every block, since failures can expose blocks without an
        /// original free face; otherwise only the free-face subset is used.
        /// </summary>
        private List<BlockDefinition> _blockDefinitions {
            get
            {
                if (_isSuccessiveFailure)
                {
                    return _allBlockDefinitions;
                }
                if (_isUnderground)
                {
                    return _excavationBlockDefinitions;
                }
                return _daylightBlockDefinitions;
            }
        }

        /// <summary>
        /// A joint counts as used when any analysed block has a face on it.
        /// </summary>
        private bool IsJointInUse(string joint_id)
        {
            return _blockDefinitions.Any(block => block.JointFaceID2Meshes.ContainsKey(joint_id));
        }

        /// <summary>
        /// Returns the base material properties referenced by a subvolume of an analysed block, in
        /// their original order.
        /// </summary>
        private IEnumerable<GroundwaterMaterialProperty> GetMaterialPropertiesInUse()
        {
            HashSet<string> usedMaterialIDs = new HashSet<string>();
            foreach (var sub_vol in _blockDefinitions.SelectMany(b => b.Subvolumes))
            {
                usedMaterialIDs.Add(sub_vol.MaterialID);
            }

            return _materialProperties.Where(x => usedMaterialIDs.Contains(x.PropertyID));
        }
    }
}
