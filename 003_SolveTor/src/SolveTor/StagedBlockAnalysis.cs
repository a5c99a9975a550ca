using System;
using System.Collections.Generic;
using System.Linq;
using BlockEngineGeometry;
using BlockGenerator;
using BlockKinematicEngine;
using BlockKinematicEngine.Statistics;
using devDept.Geometry;
using EntityOperators.Map;
using JointBlock_Model;
using JointGenerator;
using KinematicEngine;
using KinematicEngine.Data;
using KinematicEngine.ExternalForces.Supports;
using RFC;
using AlroRio.Model.Results;

namespace SolveTor
{
    /// <summary>
    /// The engine side of an analysis, free of WPF: the block generator divides the external volumes
    /// by the joints once and maps the division onto each stage's materials; the kinematic engine then
    /// analyses each stage's blocks with that stage's inputs and, when combined blocks are on, the
    /// blocks glued from the clusters of blocks it did not find removable.
    /// </summary>
    public class StagedBlockAnalysis
    {
        /// <summary>
        /// One stage: the material and role of each external volume, and the kinematic engine's inputs
        /// (joint properties by engine joint ID, materials by material ID).
        /// </summary>
        public class StageInput
        {
            public string StageID;
            public Dictionary<string, MaterialInfo> UID2MaterialInfos = new Dictionary<string, MaterialInfo>();
            public Dictionary<string, MaterialDependentJointProperty> JointProperties = new Dictionary<string, MaterialDependentJointProperty>();
            public List<GroundwaterMaterialProperty> Materials = new List<GroundwaterMaterialProperty>();
            public List<GeologyVolume> GeologyVolumes = new List<GeologyVolume>();
            public List<WaterSurface> WaterSurfaces = new List<WaterSurface>();
            public List<IWaterPressureGrid2D> WaterGrids2D = new List<IWaterPressureGrid2D>();
            public List<IWaterPressureGrid3D> WaterGrids3D = new List<IWaterPressureGrid3D>();
            public bool UseRuWater;
            public ISeismicLoad SeismicLoad;
            public List<Tuple<AreaLoad, eDesignFactor>> AreaLoads = new List<Tuple<AreaLoad, eDesignFactor>>();
            public List<Tuple<LineLoad, eDesignFactor>> LineLoads = new List<Tuple<LineLoad, eDesignFactor>>();
            public List<Tuple<PointLoad, eDesignFactor>> PointLoads = new List<Tuple<PointLoad, eDesignFactor>>();
            public List<IIntersectableBolt> Bolts = new List<IIntersectableBolt>();
            public List<IBoltProperty> BoltProperties = new List<IBoltProperty>();
            public List<SupportPressure> SupportPressures = new List<SupportPressure>();
            public List<ShotcreteLayer> ShotcreteLayers = new List<ShotcreteLayer>();
            public List<ShotcreteProperty> ShotcreteProperties = new List<ShotcreteProperty>();

            /// <summary>The bolts of a bolt pattern's or imported-bolt node, under their property ID when the stage has that property.</summary>
            public void AddBolts(string propertyID, GeometryNode node)
            {
                if (!BoltProperties.Any(p => p.PropertyID == propertyID))
                    return;
                if (node is BoltForceDiagramGeometryNode bolts)
                    for (int i = 0; i < Math.Min(bolts.StartLocations.Count, bolts.EndLocations.Count); i++)
                        Bolts.Add(new IntersectableBolt(propertyID, bolts.StartLocations[i], bolts.EndLocations[i]));
                else if (node is RFC.Bolts.ImportedBoltGeometryNode imported)
                    foreach (var b in imported.BoltGeometryDataList)
                        Bolts.Add(new IntersectableBolt(propertyID, new Point3D(b.StartX, b.StartY, b.StartZ), new Point3D(b.EndX, b.EndY, b.EndZ)));
            }
        }

        /// <summary>
        /// A bolt property of the library, by the bolt it is set to, as the kinematic engine's bolt property; a
        /// user-defined bolt takes its support function's forces against the distance from the collar.
        /// </summary>
        public static IBoltProperty GetBoltProperty(string id, bool active, Bolt bolt, IEnumerable<RFC.UserDefSupport.UserDefinedSupport> functions)
        {
            var application = active ? eForceApplication.Active : eForceApplication.Passive;
            switch (bolt)
            {
                case SimpleBoltForce b: return new SimpleForceBoltProperty(id, application, b.Force);
                case MechanicallyAnchoredBolt b: return new EndAnchoredBoltProperty(id, application, b.TensileCapacity, b.PlateCapacity, b.AnchorCapacity);
                case SplitSet b: return new FrictionBoltProperty(id, application, b.TensileCapacity, b.PlateCapacity, b.BondStrength);
                case SwellexBolt b: return new FrictionBoltProperty(id, application, b.TensileCapacity, b.PlateCapacity, b.BondStrength);
                case SoilNailBaseBolt b: return new GroutedBoltProperty(id, application, b.TensileCapacity, b.BondStrength);
                case UserDefinedBolt b:
                    var points = functions?.FirstOrDefault(f => f.UUID == b.UserDefSupportID)?.Points ?? new List<RFC.UserDefSupport.UserDefSupportPoints>();
                    return new UserDefinedBoltProperty(id, application, points.Select(p => p.Displacement).ToList(), points.Select(p => p.Force).ToList());
                default: return null;
            }
        }

        /// <summary>
        /// The seismic load at a stage: its coefficient or, with stage factors, the one in force at the stage; along the
        /// direction given, else in the sliding direction; none for a zero coefficient.
        /// </summary>
        public static ISeismicLoad GetSeismicLoad(double coefficient, RFC.StageFactors.StageDictionary<SeismicLoadingStageFactors> stageFactors, Stage stage, Vector3D direction)
        {
            if (stageFactors != null)
                coefficient = stageFactors[stage].SeismicCoefficient;
            return coefficient == 0 ? null : direction == null ? (ISeismicLoad)new SeismicLoadDirectionUnknown(coefficient) : new SeismicLoadDirectionKnown(coefficient, direction);
        }

        /// <summary>What the kinematic engine gave for one set of blocks; Error holds its aggregate exception, if any.</summary>
        public class KinematicResults
        {
            public IList<BlockResults> Blocks;
            public StatisticalResults Stats;
            public BoltResultsV2 Bolts;
            public WaterPressureResults Water;
            public AggregateException Error;
        }

        /// <summary>A stage's blocks (the combined ones in Blocks.MegablockDefs) and their analyses.</summary>
        public class StageResults
        {
            public BlockEngineResults Blocks;
            public bool IsUnderground;
            public KinematicResults UnitBlocks;
            public KinematicResults CombinedBlocks;
        }

        public IList<SearchLimit> SearchLimits;
        public KeyedHashset<string, VolumeGeometryObject> TrimJointID2ExternalVolumes;
        public double MergeTolerance = 1e-06;
        public Dictionary<eDesignFactor, double> DesignFactors;
        public double DesignFS = 1;
        public double MinBlockVolume;
        public bool IsMetric = true;
        public Vector3D GravityDirection = new Vector3D(0, 0, -1);
        public bool SuccessiveFailure;
        public bool Probabilistic;
        public KinematicEngine.Statistics.eSamplingMethod SamplingMethod;
        public int NumSamples;
        public bool CombinedBlocks;
        public bool CombinedBlocksWithinDepth;
        public double CombinedBlocksMaxDepth = 20;

        /// <summary>
        /// Blocks for every stage, then kinematics per stage. A failure of the block generator throws
        /// (BlockEngineException, AggregateBlockEngineException); the kinematic engine's errors stay
        /// with the stage's results.
        /// </summary>
        public Dictionary<string, StageResults> Run(IList<VolumeGeometryObject> externalVolumes, IList<JointInfo> joints,
            IList<StageInput> stages, RFCBackgroundWorker bw = null)
        {
            var stageInfos = stages.Select(s => new StageInfo(s.StageID, s.UID2MaterialInfos)).ToList();
            if (!BlockEngine.RunStagesParallel(stageInfos, externalVolumes, SearchLimits, joints, out var blocks, bw, MergeTolerance,
                trimJointID2ExternalVolumes: TrimJointID2ExternalVolumes))
                throw new BlockEngineException("Could not compute blocks", null);

            var planes = joints.ToDictionary(j => j.JointID, j => j.PlaneEq);
            var results = new Dictionary<string, StageResults>();
            foreach (var stage in stages)
            {
                var stageBlocks = blocks[stage.StageID];
                var result = results[stage.StageID] = new StageResults { Blocks = stageBlocks };
                if (stageBlocks?.BlockDefs == null)
                    continue;
                // An excavation in the stage makes the blocks on its faces the ones analysed; otherwise those on the slope.
                result.IsUnderground = stage.UID2MaterialInfos.Values.Any(m => m.Role == GeometryObject.eRole.ROLE_EXCAVATION);
                var all = stageBlocks.BlockDefs.ToList();
                BlockEngine.GetAdjacentBlocks(all, out var adjacency);
                result.UnitBlocks = Analyse(stage, all, planes, result.IsUnderground, SuccessiveFailure ? adjacency ?? new KeyedHashset<string, AdjacentBlockJointID>() : null, bw);

                stageBlocks.MegablockDefs = CombinedBlocks ? Combine(all, result.UnitBlocks.Blocks, adjacency, planes, result.IsUnderground, bw) : null;
                stageBlocks.MegablocksComputed = stageBlocks.MegablockDefs != null;
                if (stageBlocks.MegablocksComputed)
                    result.CombinedBlocks = Analyse(stage, stageBlocks.MegablockDefs.Cast<BlockDefinition>().ToList(), planes, result.IsUnderground, null, bw);
            }
            return results;
        }

        /// <summary>
        /// Puts what Run gave into the project's result holders, stage by stage in the given order: the
        /// blocks by SetStagedResults, the kinematic results by ComputeKinematics, the kinematic engine's
        /// errors into the logs. A null combinedLog leaves the combined blocks out.
        /// </summary>
        public static void Store(Dictionary<string, StageResults> results, IEnumerable<(string id, string name)> stages, JointMap jointMap, bool isSuccessiveFailure,
            UnitBlocksComputedResults unitResults, CombinedBlocksComputedResults combinedResults, KinematicEngineErrorLog unitLog, KinematicEngineErrorLog combinedLog)
        {
            var computed = stages.Where(s => results[s.id].Blocks != null).ToList();
            unitResults.SetStagedResults(computed.Select(s => (s.id, results[s.id].Blocks)), jointMap);
            if (combinedLog != null)
                combinedResults.SetStagedResults(computed.Select(s => (s.id, (IList<BlockDefinition>)results[s.id].Blocks.MegablockDefs.Cast<BlockDefinition>().ToList())));
            foreach (var (id, name) in computed)
            {
                Store(unitResults.stagedResults[id], results[id].UnitBlocks, unitLog, name, isSuccessiveFailure);
                if (combinedLog != null)
                    Store(combinedResults.stagedResults[id], results[id].CombinedBlocks, combinedLog, name, false);
            }
        }

        static void Store(ResultsForAStage target, KinematicResults results, KinematicEngineErrorLog log, string stageName, bool isSuccessiveFailure)
        {
            if (results?.Blocks == null)
                return;
            target.ComputeKinematics(results.Blocks, results.Stats, results.Bolts, results.Water);
            var modelerBlockID = ErrorLogHelpers.TryGetConvert<string, int>((string blockID, out int id) =>
            {
                var found = target.ComputedBlocks.TryGetValue(blockID, out var block);
                id = found ? block.ModelerBlockID : 0;
                return found;
            });
            if (results.Error is AggregateProbabilisticBlockKinematicEngineException probabilistic)
                log.GenerateLogTextProbabilisticBlockErrorsPerStage(probabilistic, isSuccessiveFailure, stageName, modelerBlockID);
            else if (results.Error is AggregateSuccessiveFailureBlockKinematicEngineException deterministic)
                log.GenerateLogTextDeterministicBlockErrorsPerStage(deterministic, isSuccessiveFailure, stageName, modelerBlockID);
            else
                log.GenerateLogTextSuccess(stageName);
        }

        /// <summary>
        /// The combined blocks: the clusters of blocks the kinematic engine did not find removable (held
        /// in place, or behind other blocks) that can move together in some sliding direction (the
        /// engine's search), each glued into one mega block.
        /// </summary>
        List<MegaBlockDefinition> Combine(List<BlockDefinition> blocks, IList<BlockResults> unitResults,
            KeyedHashset<string, AdjacentBlockJointID> adjacency, Dictionary<string, PlaneEquation> planes, bool isUnderground, RFCBackgroundWorker bw)
        {
            var removable = new HashSet<string>(unitResults.Where(r => r.IsRemovable).Select(r => r.BlockID));
            var candidates = blocks.Where(b => !removable.Contains(b.BlockID)).ToList();
            var megaBlocks = new List<MegaBlockDefinition>();
            if (candidates.Count < 2 || adjacency == null)
                return megaBlocks;
            var directions = BlockTheoryEngine.DeduplicateSlidingDirectionsForCombinedBlocks(
                BlockTheoryEngine.GenerateSlidingDirectionsForCombinedBlocks(candidates, adjacency, planes));
            var byID = candidates.ToDictionary(b => b.BlockID);
            foreach (var ids in BlockTheoryEngine.MaxCombinedBlocksInDirections(candidates, adjacency, planes, directions,
                applyDistanceThreshold: CombinedBlocksWithinDepth, distanceThreshold: CombinedBlocksMaxDepth, isUnderground: isUnderground, bw: bw))
            {
                if (ids.Count > 1 && BlockEngine.ComputeMegaBlocks(ids.Select(id => byID[id]).ToList(), out var glued, out _))
                    megaBlocks.AddRange(glued);
            }
            return megaBlocks;
        }

        KinematicResults Analyse(StageInput s, List<BlockDefinition> blocks, Dictionary<string, PlaneEquation> planes, bool isUnderground,
            KeyedHashset<string, AdjacentBlockJointID> successiveFailureAdjacency, RFCBackgroundWorker bw)
        {
            var engine = new BlockTheoryEngine();
            engine.SetModelerInfo(s.JointProperties, s.Materials, DesignFactors, DesignFS, MinBlockVolume, IsMetric, blocks, s.GeologyVolumes,
                s.WaterSurfaces, s.WaterGrids2D, s.WaterGrids3D, s.UseRuWater, s.SeismicLoad, s.AreaLoads, s.LineLoads, s.PointLoads,
                s.Bolts, s.BoltProperties, s.SupportPressures, s.ShotcreteLayers, s.ShotcreteProperties, GravityDirection, bw);
            engine.SetBlockEngineInfo(blocks, planes, isUnderground);
            if (successiveFailureAdjacency != null)
                engine.SetSuccessiveFailureInfo(successiveFailureAdjacency);
            if (Probabilistic)
                engine.SetProbabilisticInfo(SamplingMethod, NumSamples);
            var results = new KinematicResults();
            try
            {
                engine.Run(bw);
            }
            catch (AggregateException e) when (e is AggregateSuccessiveFailureBlockKinematicEngineException || e is AggregateProbabilisticBlockKinematicEngineException)
            {
                results.Error = e;
            }
            results.Blocks = engine.KinematicBlockResults;
            results.Stats = engine.GetStatsResults();
            results.Bolts = engine.BoltResults;
            results.Water = engine.WaterPressureResults;
            return results;
        }
    }
}
