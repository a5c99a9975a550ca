/*
 * Runs the block analysis for every stage of the project and stores what it returns. Compute
 * converts the graph's external volume leaves (reprofile nodes excluded) into engine volumes,
 * builds the joint maps from the graph's joint nodes, and links trimmed joints to their trim
 * volumes. GetStageInput, with AddLoad and the converters below it, turns each stage's applied
 * properties and library data into one engine input. The results are cleared and the compute flag
 * set to invalid before the run, and they are marked valid only after Store and the log text
 * finish. The error logs are attached and written to a file whether the run succeeds or fails.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AlroRio.Model;
using AlroRio.Model.Results;
using BlockEngineGeometry;
using BlockGenerator;
using BlockKinematicEngine;
using devDept.Eyeshot.Entities;
using EntityOperators.Map;
using JointBlock_Model;
using JointBlock_Model.Model;
using JointGenerator;
using KinematicEngine.Data;
using KinematicEngine.ExternalForces.Supports;
using KinematicEngine.Statistics;
using RFC;
using KD = KinematicEngine.Data;

namespace SolveTor
{
    /// <summary>
    /// The analysis driver's project side: the graph and the property library become the engine
    /// inputs of every stage (StagedBlockAnalysis), and what the engines give is stored in the unit
    /// and combined block results, with the error logs.
    /// </summary>
    public partial class SolveTorProject
    {
        /// <summary>
        /// The program's Compute command: analyses every stage on the long-action handler. On success
        /// the results are valid; "ResultsRefreshed" is raised either way, and the next save writes
        /// the result files with the project.
        /// </summary>
        public void Compute()
        {
            // The long action is set up before it starts; the work then runs in the private
            // Compute overload, which gets the background worker from the handler's sender.
            LongActionHandler.SetupLongAction("Computing", true);
            // The worker is passed on to analysis.Run.
            LongActionHandler.DoLongAction((sender, e) => Compute(sender as RFCBackgroundWorker));
        }

        void Compute(RFCBackgroundWorker bw)
        {
            var settings = analysisSettings;
            // The stage list is a snapshot taken once, so building the inputs, Store and the log
            // loop all see the same stages in the same order.
            var stages = Stages.ToList();

            // volumeNodes and volumes are parallel lists: a node is added only when its conversion
            // succeeds, so index i of each is the same volume. A node that fails conversion is
            // left out of the engine volumes and out of every stage input, because GetStageInput
            // walks volumeNodes.
            var volumeNodes = new List<GeometryNode>();
            var volumes = new List<VolumeGeometryObject>();
            // A tunnel's reprofile divides the rock (the rock inside it is excavated); it is no volume of its own, also read from a file, where it holds the role "Geology".
            foreach (var gn in AlroRioGraph.getExternalVolumeLeaves().Where(v => !(v is ReprofileNode)))
                if (ExternalToVolumeGeometryObjectConverter.TryConvertNodeToVolumeGeometryObject(gn, out var vo))
                {
                    volumeNodes.Add(gn);
                    volumes.Add(vo);
                }

            // jointMap turns engine joint IDs back into a graph node and an index, which the
            // missing-property error and Store use. jointInfoMap supplies the JointInfo list for
            // the engine and the lookup by original node UID used for trims.
            var (jointMap, jointInfoMap) = JointMapBuilder.FromCurrentState(AlroRioGraph.getOriginalJointSurfaceGeometryNodes(),
                AlroRioGraph.getOriginalMeasuredJointNodes(), AlroRioGraph.getOriginalSyntheticJointNodes(), jointInfoHelper, AlroRioGraph.GlobalOffset);
            var joints = jointInfoMap.GetJointInfos().ToList();

            // A trimmed joint set keeps to the volumes it was trimmed to.
            var volumeByUID = volumes.ToDictionary(v => v.UID);
            // Each joint of a trimmed set's original node is linked to every trim volume ID that
            // matches a converted volume; IDs with no converted volume are skipped. A leaf counts
            // only when its parent is a JointsTrimOperationNode whose first parent is a
            // GeometryNode with joint infos.
            var trims = new KeyedHashset<string, VolumeGeometryObject>();
            foreach (var trimmed in AlroRioGraph.getLeafJointNodes().Where(n => n is JointBlock_Model.IJointsTrimmedNodeInterface))
                if ((trimmed.ParentOperation as JointsTrimOperationNode)?.Parents?.FirstOrDefault() is GeometryNode original
                    && jointInfoMap.TryGetJointInfos(original.UID, out var trimmedJoints))
                    foreach (var joint in trimmedJoints)
                        foreach (var uid in ((JointBlock_Model.IJointsTrimmedNodeInterface)trimmed).trimExternalVolumeIDs)
                            if (volumeByUID.TryGetValue(uid, out var volume))
                                trims.Add(joint.JointID, volume);

            // Only the MN, kN and Tonnes unit systems set IsMetric; any other unit system runs as
            // non-metric.
            var unitSystem = settings.unitSystem;
            // Optional inputs stay null when unused: trims when no joint was linked to a volume,
            // and design factors when no design standard is in use or none is selected.
            var analysis = new StagedBlockAnalysis
            {
                MergeTolerance = settings.blockMergeTolerance,
                TrimJointID2ExternalVolumes = trims.Count > 0 ? trims : null,
                DesignFactors = settings.designStandardSettings.DesignStandardInUse ? settings.designStandardSettings.SelectedDesignStandard?.PartialFactors : null,
                DesignFS = settings.designFOS,
                MinBlockVolume = settings.minBlockVolume,
                IsMetric = unitSystem == Units.UnitSystem.MN || unitSystem == Units.UnitSystem.kN || unitSystem == Units.UnitSystem.Tonnes,
                GravityDirection = settings.GravityDirection,
                SuccessiveFailure = settings.SuccessiveFailure,
                Probabilistic = settings.statsSettings.is_probabilistic,
                SamplingMethod = settings.statsSettings.samplingMethod == StatisticsSettings.SamplingMethod.MONTE_CARLO ? KinematicEngine.Statistics.eSamplingMethod.MonteCarlo : KinematicEngine.Statistics.eSamplingMethod.LatinHyperCube,
                NumSamples = settings.statsSettings.num_samples,
                CombinedBlocks = settings.is_combined_blocks_on,
                CombinedBlocksWithinDepth = settings.useMaxFailureDepthBlocksForCombinedBlocks,
                CombinedBlocksMaxDepth = settings.maxFailureDepthForCombinedBlocks,
            };
            // strengths resolves an engine joint ID to its library IJointStrength; a null result
            // means the joint has no joint property.
            var strengths = new JointEngineIDToIJointStrengthMap(jointMap, GetPropertyList());

            // Old results are cleared and the compute flag set to invalid before the run, so a run
            // that fails leaves empty results marked invalid.
            unitBlocksComputedResults.ClearResults();
            combinedBlocksComputedResults.ClearResults();
            UndoRedoManager.setIsComputeValid(UndoRedoManager.eComputeValid.No);
            var blockLog = new BlockEngineErrorLog(this, jointInfoMap);
            var kinematicLog = new KinematicEngineErrorLog();
            // A combined log exists only when combined blocks are on; otherwise the combined
            // results get a null log, and its text adds nothing to the log file.
            var combinedLog = settings.is_combined_blocks_on ? new KinematicEngineErrorLog() : null;
            // A new Guid makes the helper file name unique in the default temp directory; below,
            // only its directory is used, to place the engine log.
            TempBaseFile = Path.Combine(TempFiles.DefaultFileDir, Guid.NewGuid() + "." + PersisterConstants.SOLVETOR_COMPUTE_HELPER_EXTENSION);
            try
            {
                // A joint without a joint property (e.g. a measured joint typed without one) is an input fault of the run.
                if (joints.FirstOrDefault(j => strengths.JointIDToIJointStrength(j.JointID) == null) is JointInfo bare)
                {
                    // The first joint without a property is traced back to its graph node and its
                    // index, so the message names both. Throwing BlockEngineException sends it to
                    // the catch below, which logs it as a critical error, and no stage is run.
                    var (node, index) = jointMap.jointID2IGNIDIndex[bare.JointID];
                    throw new BlockEngineException("Could not compute blocks", new ProcessJointsException(string.Format("Joint {0}-{1} has no joint property", AlroRioGraph.getGraphGeometryNodeFromID(node)?.Name, index)));
                }
                // One input per stage, in stage order; the joints and strengths are shared by all
                // of them.
                var inputs = stages.Select(s => GetStageInput(s, volumeNodes, joints, strengths)).ToList();
                var results = analysis.Run(volumes, joints, inputs, bw);
                // For every unit and combined statistics object, the samples stored under the
                // engine's ConstantWaterPressure name get name_raw set to WaterPressure. This is
                // done for each distinct property ID used in any stage, and it reverses the rename
                // GetStats applied on the way in.
                foreach (var stats in results.Values.SelectMany(r => new[] { r.UnitBlocks?.Stats, r.CombinedBlocks?.Stats }).Where(st => st != null))
                    foreach (var id in inputs.SelectMany(i => i.JointProperties.Values).Select(p => p.PropertyID).Where(id => id != null).Distinct())
                        if (stats.GetSamples(id, nameof(MaterialDependentJointProperty.ConstantWaterPressure)) is StatsSamples samples)
                            samples.name_raw = WaterPressure;
                // Store fills both result containers and the kinematic logs, using each stage's
                // UID and name.
                StagedBlockAnalysis.Store(results, stages.Select(s => (s.UID, s.Name)), jointMap, settings.SuccessiveFailure,
                    unitBlocksComputedResults, combinedBlocksComputedResults, kinematicLog, combinedLog);
                // Deterministic block error text is written only for stages whose unit results
                // were stored.
                foreach (var stage in stages.Where(s => unitBlocksComputedResults.stagedResults.ContainsKey(s.UID)))
                    blockLog.GenerateLogTextDeterministicBlockErrorsPerStage(unitBlocksComputedResults.stagedResults[stage.UID].ComputedBlocks, stage.Name);
                // The flag is set to valid only when nothing above threw.
                UndoRedoManager.setIsComputeValid(UndoRedoManager.eComputeValid.Yes);
            }
            catch (BlockEngineException e)
            {
                // After a critical error the results stay cleared and invalid; execution goes on
                // to attach and write the logs.
                blockLog.GenerateLogTextCriticalError(e);
            }
            catch (AggregateBlockEngineException e)
            {
                // Each inner BlockEngineException is logged, and inner exceptions of other types
                // are not. Exceptions of other types are not caught here, so the log steps below
                // do not run for them.
                foreach (var inner in e.InnerExceptions.OfType<BlockEngineException>())
                    blockLog.GenerateLogTextCriticalError(inner);
            }
            unitBlocksComputedResults.BlockEngineErrorLog = blockLog;
            unitBlocksComputedResults.KinematicEngineErrorLog = kinematicLog;
            combinedBlocksComputedResults.KinematicEngineErrorLog = combinedLog;
            // The log file holds the block, kinematic and combined log text in that order; its
            // path goes into TempFiles on the next line.
            File.WriteAllText(Path.Combine(Path.GetDirectoryName(TempBaseFile), PersisterConstants.SOLVETOR_ENGINE_LOG_FILE), blockLog.LogText + kinematicLog.LogText + combinedLog?.LogText);
            TempFiles.Add(Path.Combine(Path.GetDirectoryName(TempBaseFile), PersisterConstants.SOLVETOR_ENGINE_LOG_FILE));
            // ResultsRefreshed is raised on the GUI thread, after a success or after a caught
            // failure.
            LongActionHandler.ExecOnGUI(() => RaisePropertyChanged("ResultsRefreshed"));
        }

        /// <summary>The engine inputs of a stage: materials and roles of the volumes, joint strengths, water, seismic load and supports.</summary>
        StagedBlockAnalysis.StageInput GetStageInput(Stage stage, List<GeometryNode> volumeNodes, List<JointInfo> joints, JointEngineIDToIJointStrengthMap strengths)
        {
            var input = new StagedBlockAnalysis.StageInput { StageID = stage.UID };
            foreach (var gn in volumeNodes)
            {
                // The material applied to the volume at this stage gives both the material ID and
                // the role; only volumes with the geology role also go into GeologyVolumes, with
                // their mesh.
                var material = gn.AppliedProperties[stage];
                var role = ExternalToVolumeGeometryObjectConverter.ConvertPropertyDataToRole(material);
                input.UID2MaterialInfos[gn.UID] = new MaterialInfo(material?.ID, role);
                if (role == GeometryObject.eRole.ROLE_GEOLOGY)
                    input.GeologyVolumes.Add(new GeologyVolume(gn.Entity as Mesh, material.ID));
            }

            // The cache holds one engine property per strength object, so joints sharing a library
            // property share one instance. For example, 100 joints with 2 properties make 2
            // GetJointProperty calls. The cache lives for one call, so each stage builds its own.
            var properties = new Dictionary<IJointStrength, MaterialDependentJointProperty>();
            foreach (var joint in joints)
            {
                var strength = strengths.JointIDToIJointStrength(joint.JointID);
                if (!properties.TryGetValue(strength, out var property))
                    properties[strength] = property = GetJointProperty(strength);
                input.JointProperties[joint.JointID] = property;
            }

            // Every library material is added at this stage's values, whether or not a volume uses
            // it; UseRuWater becomes true when any of them uses the Ru method.
            foreach (var material in GetPropertyList().OfType<MaterialData>().Select(m => m.getMaterialDataAtStage(stage)))
                input.Materials.Add(new GroundwaterMaterialProperty(material.ID, material.UnitWeight, GetGroundwaterMethod(material), material.RuValue,
                    material.WaterSurfaceID, material.WaterGridID, material.HuValue, GetStats(material)));
            input.UseRuWater = input.Materials.Any(m => m.GroundwaterMethod == eGroundwaterMethod.Ru);
            // Every water surface with a mesh is added. The flag is true unless the surface's data
            // at this stage has the piezo surface role; applied data that is not WaterSurfaceData
            // also gives true.
            foreach (var water in AlroRioGraph.getWaterSurfaces())
                if (water.Entity is Mesh mesh)
                    input.WaterSurfaces.Add(new WaterSurface(water.UID, mesh, analysisSettings.gwSettings.WaterUnitWeight,
                        (water.AppliedProperties[stage] as WaterSurfaceData)?.role_sub_type != CAD3DGraph.PIEZOSURFACE_ROLE));
            // For each grid node, the first PWPPointSetData supplies the points and the values as
            // parallel lists, read as pressures and interpolated by inverse distance.
            foreach (var grid in AlroRioGraph.GeometryNodes.OfType<PWPPointSetNode>())
                if (grid.AppliedProperties.GetFirstOfType<PWPPointSetData>() is PWPPointSetData pwp)
                    input.WaterGrids3D.Add(new WaterPressureGrid3D(grid.UID, ePorePressureType.Pressure, analysisSettings.gwSettings.WaterUnitWeight,
                        eInterpolationType.InverseDistance, pwp.points.Select(p => p.point).ToList(), pwp.points.Select(p => p.value).ToList()));

            var seismic = SeismicLoad;
            // The seismic load applies from its start stage on. Stage factors are used only when
            // enabled, and the orientation is null for the sliding direction type.
            if (seismic != null && this.lessThanOrEqual(seismic.StartStage, stage))
                input.SeismicLoad = StagedBlockAnalysis.GetSeismicLoad(seismic.SeismicCoefficient, seismic.UseStageFactors ? seismic.StageFactors : null, stage,
                    seismic.SeismicType == JointBlockSeismicLoading.SeismicOrientationType.SLIDING_DIRECTION ? null : seismic.Orientation.Vector);

            // Every library bolt property that GetBoltProperty converts is added, whether or not
            // it is applied in this stage.
            foreach (var boltData in GetPropertyList().OfType<BoltDataLE>())
                if (StagedBlockAnalysis.GetBoltProperty(boltData.ID, boltData.ActiveApplication, boltData.GetBoltByType(boltData.BoltType), functionLibrary.UserDefinedSupportFunctions) is IBoltProperty boltProperty)
                    input.BoltProperties.Add(boltProperty);
            // One pass over all nodes sorts them by the property applied at this stage, and the
            // first match wins: bolt data, then support pressure on a mesh, then shotcrete on a
            // mesh, then load conditions.
            foreach (var gn in AlroRioGraph.GeometryNodes)
            {
                var applied = gn.AppliedProperties?[stage];
                if (applied is BoltDataLE boltData)
                    input.AddBolts(boltData.ID, gn);
                else if (gn is SupportPressureGeometryNode && applied is SupportPressureConditions pressure && gn.Entity is Mesh pressed)
                    input.SupportPressures.Add(new SupportPressure(pressed, pressed.Vertices.Select(v => pressure.Magnitude(stage, v, v)).ToList(),
                        pressure.forceApplication == SupportPressureConditions.eForceApplication.ACTIVE ? eForceApplication.Active : eForceApplication.Passive));
                else if (gn is ShotcreteGeometryNode && applied is ShotcreteConditions shotcrete && gn.Entity is Mesh sprayed)
                    input.ShotcreteLayers.Add(new ShotcreteLayer(sprayed, shotcrete.ShotcretePropertyID));
                else if (applied is JointBlockLoadConditions load)
                    AddLoad(input, load, stage, gn.Entity, (gn.ParentOperation as PropertyApplicatorNode)?.SubEntityPieces.ElementAtOrDefault(gn.ParentOperation.Children.IndexOf(gn))?.GetNormal());
            }
            foreach (var shotcrete in GetPropertyList().OfType<ShotcreteData>())
                input.ShotcreteProperties.Add(new ShotcreteProperty(shotcrete.ID, shotcrete.Thickness, shotcrete.ShearStrength, shotcrete.UnitWeight));
            return input;
        }

        /// <summary>
        /// A load on a surface, a line or a point: its magnitude at each vertex along its orientation
        /// (a vector, or the surface's outward or inward normal: for a line or a point, its piece's normal on
        /// the volume's faces there), factored as unfavourable or favourable.
        /// </summary>
        static void AddLoad(StagedBlockAnalysis.StageInput input, JointBlockLoadConditions load, Stage stage, Entity entity, devDept.Geometry.Vector3D pieceNormal)
        {
            // A favourable load takes the STABILIZING_UNIT_WEIGHT factor; any other load action
            // takes SELF_WEIGHT.
            var factor = load.LoadAction == LoadConditions.eLoadAction.FAVOURABLE ? KinematicEngine.eDesignFactor.STABILIZING_UNIT_WEIGHT : KinematicEngine.eDesignFactor.SELF_WEIGHT;
            bool alongNormal = load.OrientationType == LoadConditions.LoadOrientationType.OUTWARD_NORMAL || load.OrientationType == LoadConditions.LoadOrientationType.INWARD_NORMAL;
            // Normal-oriented loads with a piece normal use it, negated for inward loads; all
            // other loads use the load's constant normal. FlipOrientation then negates the result.
            var vector = alongNormal && pieceNormal != null ? (load.OrientationType == LoadConditions.LoadOrientationType.INWARD_NORMAL ? -pieceNormal : pieceNormal) : load.getConstantNormal();
            if (load.FlipOrientation)
                vector = -vector;
            if (entity is Mesh mesh)
            {
                // Vertex normals are weighted by area: each triangle's cross product, whose length
                // is twice its area, is summed into its three vertices, so larger triangles count
                // more. The triangle's winding sets the sign.
                var normals = new devDept.Geometry.Vector3D[mesh.Vertices.Length];
                for (int i = 0; i < normals.Length; i++)
                    normals[i] = new devDept.Geometry.Vector3D(0, 0, 0);
                foreach (var t in mesh.Triangles)
                {
                    var n = devDept.Geometry.Vector3D.Cross(mesh.Vertices[t.V2] - mesh.Vertices[t.V1], mesh.Vertices[t.V3] - mesh.Vertices[t.V1]);
                    normals[t.V1] += n;
                    normals[t.V2] += n;
                    normals[t.V3] += n;
                }
                var tractions = mesh.Vertices.Select((v, i) =>
                {
                    var direction = vector;
                    if (alongNormal)
                    {
                        // A normal-oriented mesh load ignores vector and uses the normalised
                        // vertex normal. The sign is -1 when exactly one of inward and flip holds:
                        // an inward load without flip points in, and an inward load with flip
                        // points out.
                        direction = normals[i] / normals[i].Length * (load.OrientationType == LoadConditions.LoadOrientationType.INWARD_NORMAL ^ load.FlipOrientation ? -1 : 1);
                    }
                    // The traction at a vertex is the load's magnitude there times that vertex's
                    // direction.
                    return load.Magnitude(stage, v, v) * direction;
                }).ToList();
                input.AreaLoads.Add(Tuple.Create(new AreaLoad(mesh, tractions), factor));
            }
            else if (entity is LinearPath path && path.Vertices.Length > 1)
                input.LineLoads.Add(Tuple.Create(new LineLoad(path.Vertices, path.Vertices.Select(v => load.Magnitude(stage, v, v) * vector).ToList()), factor));
            else if (entity is devDept.Eyeshot.Entities.Point point)
                input.PointLoads.Add(Tuple.Create(new PointLoad(point.Position, load.Magnitude(stage, point.Position, point.Position) * vector), factor));
        }

        static eGroundwaterMethod GetGroundwaterMethod(MaterialData material)
        {
            switch (material.groundwaterMethod)
            {
                case GroundwaterSettings.GroundwaterMethod.RU_COEFFICIENT: return eGroundwaterMethod.Ru;
                case GroundwaterSettings.GroundwaterMethod.GRIDS: return eGroundwaterMethod.PressureGrid;
                // Any method other than Ru and grids is Dry when the material has no water surface
                // ID or has the dry condition ID; otherwise it is Groundwater.
                default: return string.IsNullOrEmpty(material.WaterSurfaceID) || material.WaterSurfaceID == "<RS-WaterCondition-Dry>" ? eGroundwaterMethod.Dry : eGroundwaterMethod.Groundwater;
            }
        }

        /// <summary>
        /// The joint water pressure's name in the project (its property, its statistics and the charts); the engine
        /// names it ConstantWaterPressure, and its samples are given back under this name.
        /// </summary>
        const string WaterPressure = "WaterPressure";

        /// <summary>
        /// Copies a property's statistics, renaming the WaterPressure key to the engine's name; a
        /// null property gives an empty handler.
        /// </summary>
        static StatsMapHandler GetStats(IRFCStatsProperty property)
        {
            var stats = new StatsMapHandler();
            foreach (var kv in property?.GetStatsMap() ?? new StatsDictionary())
                stats[kv.Key == WaterPressure ? nameof(MaterialDependentJointProperty.ConstantWaterPressure) : kv.Key] = kv.Value;
            return stats;
        }

        /// <summary>A joint property of the library (or an individual measured joint) as the kinematic engine's joint property.</summary>
        static MaterialDependentJointProperty GetJointProperty(IJointStrength joint)
        {
            // Only JointData supplies HuValue; any other joint strength uses 1.
            var water = new JointWaterPressure(GetWaterPressureMethod(joint.WaterPressureMethod), joint.WaterPressure, joint.WaterSurfaceID, joint.WaterGridID, (joint as JointData)?.HuValue ?? 1);
            // Material-dependent rows are used only when a JointData has its flag set. Otherwise
            // the list is empty, and ByMaterial returns null.
            var byMaterial = (joint as JointData)?.isMaterialDependent == true ? joint.materialDependentShearStrengths : new List<MaterialDependentShearStrength>();
            // Builds a dictionary from material ID to converted shear strength; a row whose
            // strength converts to another type becomes null through the cast.
            Dictionary<string, T> ByMaterial<T>() where T : class, KinematicEngine.IJointShearStrength =>
                byMaterial.Count == 0 ? null : byMaterial.ToDictionary(m => m.MaterialDataID, m => GetShearStrength(m.jointStrengthProperties) as T);
            var strength = GetShearStrength(joint.GetJointStrength());
            var stats = GetStats(joint);
            // The engine property type follows the converted strength. Any other result, including
            // null from GetShearStrength, takes the Mohr-Coulomb branch.
            switch (strength)
            {
                case KD.BartonBandisStrength s: return new BartonBandisMaterialDependentJointStrength(joint.PropID, s, joint.Waviness, water, ByMaterial<KD.BartonBandisStrength>(), stats);
                case KD.HoekBrownStrength s: return new HoekBrownMaterialDependentJointStrength(joint.PropID, s, joint.Waviness, water, ByMaterial<KD.HoekBrownStrength>(), stats);
                case KD.GeneralizedHoekBrownGSIStrength s: return new GeneralizedHoekBrownGSIMaterialDependentJointStrength(joint.PropID, s, joint.Waviness, water, ByMaterial<KD.GeneralizedHoekBrownGSIStrength>(), stats);
                case KD.GeneralizedHoekBrownMbStrength s: return new GeneralizedHoekBrownMbMaterialDependentJointStrength(joint.PropID, s, joint.Waviness, water, ByMaterial<KD.GeneralizedHoekBrownMbStrength>(), stats);
                case KD.PowerCurveStrength s: return new PowerCurveMaterialDependentJointStrength(joint.PropID, s, joint.Waviness, water, ByMaterial<KD.PowerCurveStrength>(), stats);
                default: return new MohrCoulombMaterialDependentJointStrength(joint.PropID, (KD.MohrCoulombStrength)strength, joint.Waviness, water, ByMaterial<KD.MohrCoulombStrength>(), stats);
            }
        }

        static KinematicEngine.IJointShearStrength GetShearStrength(Istrength strength)
        {
            var stats = GetStats(strength as IRFCStatsProperty);
            switch (strength)
            {
                case IBartonBandisStrength s: return new KD.BartonBandisStrength(s.Jrc, s.Jcs, s.Phir, stats);
                case IHoekBrownStrength s: return new KD.HoekBrownStrength(s.IntactCompressiveStrength, s.MbParameter, s.SParameter, stats);
                // The GSI case must come before the general Hoek-Brown case, or GSI-defined
                // strengths would become Mb strengths. The GSI parameters' statistics are merged
                // in, and they overwrite keys that are the same.
                case IGeneralizedHoekBrownStrength s when s.defineType == GeneralizedHoekBrownStrength.eGHBDefineType.DEFINE_USING_GSI:
                    var gsi = s.GetGsiParameters();
                    foreach (var kv in GetStats(gsi as IRFCStatsProperty))
                        stats[kv.Key] = kv.Value;
                    return new KD.GeneralizedHoekBrownGSIStrength(s.IntactCompressiveStrength, gsi.DisturbanceFactorD, gsi.GSI, gsi.IntactRockConstantMI, stats);
                case IGeneralizedHoekBrownStrength s: return new KD.GeneralizedHoekBrownMbStrength(s.IntactCompressiveStrength, s.MbParameter, s.SParameter, s.AParameter, stats);
                case IPowerCurveStrength s: return new KD.PowerCurveStrength(s.PC_a, s.PC_b, s.PC_c, s.PC_d, stats);
                case IMohrCoulombStrength s: return new KD.MohrCoulombStrength(s.Cohesion, s.Phi, stats);
                default: return null;
            }
        }

        /// <summary>
        /// Any method not listed maps to UserProvidedNormalForce.
        /// </summary>
        static KinematicEngine.eWaterPressureMethod GetWaterPressureMethod(GroundwaterSettings.JointWaterPressureMethod method)
        {
            switch (method)
            {
                case GroundwaterSettings.JointWaterPressureMethod.MATERIAL_DEPENDENT: return KinematicEngine.eWaterPressureMethod.MaterialDependent;
                case GroundwaterSettings.JointWaterPressureMethod.WATER_SURFACES: return KinematicEngine.eWaterPressureMethod.GroundwaterSurface;
                case GroundwaterSettings.JointWaterPressureMethod.WATER_GRIDS: return KinematicEngine.eWaterPressureMethod.WaterPressureGrid;
                case GroundwaterSettings.JointWaterPressureMethod.UNIFORM: return KinematicEngine.eWaterPressureMethod.ConstantWaterPressureNormalForce;
                default: return KinematicEngine.eWaterPressureMethod.UserProvidedNormalForce;
            }
        }
    }
}
