/*
 * Runs a fixed chain of geometry stages that turns external volumes and joint definitions into
 * block definitions. The external shells are prepared first, then joints are processed against
 * them, the volumes are divided by the joint surfaces, and the pieces are mapped into block
 * definitions. Blocks are then validated, and the material meshes flagged invalid are socketed.
 * Each stage is built from properties of earlier stage objects and read only after its Run
 * returns, so the order is fixed. ComputeAllOnce runs the chain once. The three parallel variants
 * share whichever leading stages do not vary between runs, record results under one lock, and
 * raise collected failures together at the end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using BlockEngineGeometry;
using devDept.Eyeshot.Entities;
using EntityOperators.Map;
using CM2Util;
using JointGenerator;
using RFC;

namespace BlockGenerator
{
    public static class BlockEngineConfiguration
    {
        /// <summary>
        /// Builds and runs every stage in order and packs the outputs into a result. A
        /// BlockEngineProcessException from any stage propagates unwrapped, so callers decide how
        /// to wrap it. The worker is forwarded to each stage Run and to joint geometry creation.
        /// </summary>
        private static BlockEngineResults ConfigureComputeAllOnce(IList<VolumeGeometryObject> externalVolumes,
                                                                  IList<JointInfo> jointInfos, IList<SearchLimit> searchLimits, double mergeTolerance,
                                                                  RemeshSettings.FeaturePreservation featurePreservation,
                                                                  KeyedHashset<string, VolumeGeometryObject> trimJointID2ExternalVolumes,
                                                                  RFCBackgroundWorker bw = null)
        {
           var processConformalExternal = new ProcessConformalExternal(externalVolumes, searchLimits);
           processConformalExternal.Run(bw);

           // Joint geometry is processed against three outputs of the external stage: the external
           // shell, the excavation shell and the disjoint cutter volumes.
           var processJoints = new ProcessJoints(JointHelper.CreateJointGeometryObjects(jointInfos, bw),
                                                 processConformalExternal.ExternalShell, processConformalExternal.ExcavationShell,
                                                 processConformalExternal.DisjointCutterVolumes);
           processJoints.Run(bw);

           // Division uses the caller's original external volumes together with the processed
           // joint surfaces. trimJointID2ExternalVolumes may be null here, because the public
           // entry points default it to null.
           var processConformalDivide = new ProcessConformalDivide(externalVolumes, processJoints.ProcessedJointSurfaces,
                                                                   mergeTolerance, featurePreservation, trimJointID2ExternalVolumes);
           processConformalDivide.Run(bw);

           var processConformalMap = new ProcessConformalMap(processConformalDivide.DividedJointSurfaces,
                                                             processConformalDivide.DividedExternalVolumes);
           processConformalMap.Run(bw);

           // The non-terrain surface comes from the first stage, so that stage's output is
           // consumed at both ends of the chain.
           var processBlocks = new ProcessBlocks(processConformalMap.BlockDefinitions, processConformalExternal.NonTerrainSurface, searchLimits);
           processBlocks.Run(bw);

           // Only the meshes that ProcessBlocks reported as invalid reach socketing.
           var meshSocketProcessor = new ProcessConformalSockets(processBlocks.InvalidDaylightMaterialMeshes,
                                                                 processBlocks.InvalidExcavationMaterialMeshes);
           meshSocketProcessor.Run(bw);

           // The socketed pieces are copied into lists, and the null-conditional keeps a field
           // null when the socket stage yields null. MegablockDefs stays null and
           // MegablocksComputed stays false from the constructor.
           var blockEngineResults = new BlockEngineResults
           {
               BlocksComputed          = true,
               JointInfos              = jointInfos,
               BlockDefs               = processBlocks.ValidBlockDefinitions,
               SlopeSocketedMatMeshes  = meshSocketProcessor.SocketedDaylightSurfacePieces?.ToList(),
               ExcavationSocketedMatMeshes = meshSocketProcessor.SocketedExcavationSurfacePieces?.ToList()
           };
           return blockEngineResults;
        }

        /// <summary>
        /// Public single-run entry. Only BlockEngineProcessException is converted, into a
        /// BlockEngineException that keeps it as the inner exception; any other exception passes
        /// through unchanged.
        /// </summary>
        public static BlockEngineResults ComputeAllOnce(IList<VolumeGeometryObject> externalVolumes,
                                                        IList<JointInfo> jointInfos, IList<SearchLimit> searchLimits,
                                                        double mergeTolerance, RemeshSettings.FeaturePreservation featurePreservation,
                                                        KeyedHashset<string, VolumeGeometryObject> trimJointID2ExternalVolumes = null,
                                                        RFCBackgroundWorker bw = null)
        {
            BlockEngineResults blockEngineResults = null;
            try
            {
                blockEngineResults = ConfigureComputeAllOnce(externalVolumes, jointInfos, searchLimits, mergeTolerance, featurePreservation,
                                                             trimJointID2ExternalVolumes, bw);
            }
            catch (BlockEngineProcessException bepe)
            {
                // The process exception is printed to the console before it is wrapped and
                // rethrown.
                Console.WriteLine(bepe);
                throw new BlockEngineException("Could not compute blocks", bepe);
            }
            return blockEngineResults;
        }

        /// <summary>
        /// The lists are indexed in step with runIDs, so externalVolumes and jointInfos need at
        /// least runIDs.Count entries. searchLimits may be null as a whole, and then every run
        /// receives null limits. A duplicate run ID makes Dictionary.Add throw, and Parallel.For
        /// surfaces that wrapped in an AggregateException.
        /// </summary>
        public static Dictionary<string, BlockEngineResults> ComputeAllParallel(IList<string> runIDs,
                                                                                IList<IList<VolumeGeometryObject>> externalVolumes,
                                                                                IList<IList<JointInfo>> jointInfos,
                                                                                IList<IList<SearchLimit>> searchLimits,
                                                                                double mergeTolerance,
                                                                                RemeshSettings.FeaturePreservation featurePreservation,
                                                                                KeyedHashset<string, VolumeGeometryObject> trimJointID2ExternalVolumes = null,
                                                                                bool resumeOnParallelError = true,
                                                                                RFCBackgroundWorker bw = null)
        {
            // This one lock guards runExceptions, runID2Results, counter and the progress reports,
            // all of which are shared by the loop iterations.
            object sync       = new object();
            var    runExceptions = new List<BlockEngineException>(runIDs.Count);
            var    runID2Results = new Dictionary<string, BlockEngineResults>(runIDs.Count);
            var counter = 0;
            var numRuns = runIDs.Count;
            Parallel.For(0, runIDs.Count, i =>
            {
                var runID = runIDs[i];
                BlockEngineResults blockEngineResults = null;
                try
                {
                    // The worker is not passed in here, so stages do not report progress during
                    // parallel runs; only the per-run report below does.
                    blockEngineResults = ConfigureComputeAllOnce(externalVolumes[i], jointInfos[i],
                                                             searchLimits?[i], mergeTolerance, featurePreservation,
                                                             trimJointID2ExternalVolumes);
                }
                catch (BlockEngineProcessException bepe)
                {
                    // When resumeOnParallelError is false, the exception escapes the loop body,
                    // and Parallel.For surfaces it inside an AggregateException rather than an
                    // AggregateBlockEngineException.
                    var blockEngineException = new BlockEngineException("Could not compute blocks for run", bepe, runID);
                    if (!resumeOnParallelError) throw blockEngineException;
                    lock (sync)
                    {
                        runExceptions.Add(blockEngineException);
                    }
                }
                // A failed run is stored with a null result. In this method any failure leads to
                // the aggregate throw below, so the dictionary is returned only when every run
                // succeeded.
                lock (sync)
                {
                    runID2Results.Add(runID, blockEngineResults);
                    // Cancellation is checked only after a run's result is recorded. The
                    // TaskCanceledException leaves Parallel.For wrapped in an AggregateException.
                    if (bw is { CancellationPending: true }) throw new TaskCanceledException();
                    // Progress uses counter, the number of completed runs, not the index i, so the
                    // percentage rises no matter which runs finish first. For example, the third
                    // completion out of 4 reports (2+1)*100/4 = 75.
                    bw?.ReportProgress(((counter + 1) * 100) / numRuns, "Computing sample " + (counter + 1)  + " out of " + numRuns);
                    counter++;
                }
            });

            // Reached with failures only when resumeOnParallelError is true. Successful results
            // are then discarded, and the failures are thrown together.
            if (runExceptions.Any()) throw new AggregateBlockEngineException("Could not compute blocks for some runs", runExceptions);

            return runID2Results;
        }

        /// <summary>
        /// Uses one set of external volumes and search limits with many joint sets. The external
        /// stage runs once, and its outputs are shared by every iteration, which then runs joints,
        /// divide, map, blocks and sockets for jointInfos[i].
        /// </summary>
        public static Dictionary<string, BlockEngineResults> ComputeJointsParallel(IList<string> runIDs,
                                                                                   IList<VolumeGeometryObject> externalVolumes,
                                                                                   IList<IList<JointInfo>> jointInfos,
                                                                                   IList<SearchLimit> searchLimits,
                                                                                   double mergeTolerance,
                                                                                   RemeshSettings.FeaturePreservation featurePreservation,
                                                                                   KeyedHashset<string, VolumeGeometryObject> trimJointID2ExternalVolumes = null,
                                                                                   bool resumeOnParallelError = true,
                                                                                   RFCBackgroundWorker bw = null)
        {
            // These locals hold the external stage outputs outside the try so that the loop lambda
            // can capture them.
            Shell externalShell           = null;
            Shell excavationShell         = null;
            IEnumerable<Mesh> disjointCutterVolumes = null;
            Mesh nonTerrainSurface = null;
            try
            {
                var processConformalExternal = new ProcessConformalExternal(externalVolumes, searchLimits);
                processConformalExternal.Run(bw);

                externalShell = processConformalExternal.ExternalShell;
                excavationShell = processConformalExternal.ExcavationShell;
                disjointCutterVolumes = processConformalExternal.DisjointCutterVolumes;
                nonTerrainSurface = processConformalExternal.NonTerrainSurface;
            }
            catch (BlockEngineProcessException bepe)
            {
                Console.WriteLine(bepe);
                throw new BlockEngineException("Could not compute blocks", bepe);
            }

            object sync       = new object();
            var    numRuns = runIDs.Count;
            var    runExceptions = new List<BlockEngineException>(numRuns);
            var    runID2Results = new Dictionary<string, BlockEngineResults>(numRuns);
            var    counter = 0;
            Parallel.For(0, runIDs.Count, i =>
            {
                var runID = runIDs[i];
                BlockEngineResults blockEngineResults = null;
                try
                {
                    // Each iteration builds its own stage objects. The worker reaches
                    // CreateJointGeometryObjects but not the stage Run calls.
                    var processJoints = new ProcessJoints(JointHelper.CreateJointGeometryObjects(jointInfos[i], bw),
                                                          externalShell, excavationShell, disjointCutterVolumes);
                    processJoints.Run();

                    // Every iteration divides the same shared externalVolumes list with its own
                    // joint surfaces.
                    var processConformalDivide = new ProcessConformalDivide(externalVolumes, processJoints.ProcessedJointSurfaces,
                                                                            mergeTolerance, featurePreservation, trimJointID2ExternalVolumes);
                    processConformalDivide.Run();

                    var processConformalMap = new ProcessConformalMap(processConformalDivide.DividedJointSurfaces,
                                                                      processConformalDivide.DividedExternalVolumes);
                    processConformalMap.Run();
                    var processBlocks = new ProcessBlocks(processConformalMap.BlockDefinitions, nonTerrainSurface, searchLimits);
                    var valid = false;
                    // When search limits are present, ProcessBlocks.Run executes under the shared
                    // lock, so only one run at a time is in this stage. Without limits it runs
                    // concurrently.
                    if (searchLimits != null && searchLimits.Any())
                    {
                        lock (sync)
                        {
                            valid = processBlocks.Run();
                        }
                    }
                    else
                    {
                        valid = processBlocks.Run();
                    }

                    // If block processing returns false, socketing is skipped and the result stays
                    // null. That null is stored for the run ID and returned without any exception.
                    if (valid)
                    {
                        var meshSocketProcessor = new ProcessConformalSockets(processBlocks.InvalidDaylightMaterialMeshes,
                                                                              processBlocks.InvalidExcavationMaterialMeshes);
                        meshSocketProcessor.Run();

                        blockEngineResults = new BlockEngineResults
                        {
                            BlocksComputed = true,
                            JointInfos = jointInfos[i],
                            BlockDefs = processBlocks.ValidBlockDefinitions,
                            SlopeSocketedMatMeshes = meshSocketProcessor.SocketedDaylightSurfacePieces?.ToList(),
                            ExcavationSocketedMatMeshes = meshSocketProcessor.SocketedExcavationSurfacePieces?.ToList()
                        };
                    }
                }
                catch (BlockEngineProcessException bepe)
                {
                    var blockEngineException = new BlockEngineException("Could not compute blocks for run", bepe, runID);
                    if (!resumeOnParallelError) throw blockEngineException;
                    lock (sync)
                    {
                        runExceptions.Add(blockEngineException);
                    }
                }
                lock (sync)
                {
                    runID2Results.Add(runID, blockEngineResults);
                    if (bw is { CancellationPending: true }) throw new TaskCanceledException();
                    // Uses the same completed-run progress formula as ComputeAllParallel.
                    bw?.ReportProgress(((counter + 1) * 100) / numRuns, "Computing joint realization " + (counter + 1)  + " out of " + numRuns);
                    counter++;
                }
            });

            if (runExceptions.Any()) throw new AggregateBlockEngineException("Could not compute blocks for some runs", runExceptions);

            return runID2Results;
        }

        /// <summary>
        /// Runs the external, joint and divide stages once. Then, for each stage info with its
        /// material assignments remapped to the divided volumes, it runs map, blocks and sockets.
        /// Results are keyed by StageID.
        /// </summary>
        public static Dictionary<string, BlockEngineResults> ComputeStagesParallel(
            IList<StageInfo> undividedStageInfos,
            IList<VolumeGeometryObject> externalVolumes,
            IList<JointInfo> jointInfos,
            IList<SearchLimit> searchLimits,
            double mergeTolerance,
            RemeshSettings.FeaturePreservation featurePreservation,
            KeyedHashset<string, VolumeGeometryObject> trimJointID2ExternalVolumes = null,
            bool resumeOnParallelError = true,
            RFCBackgroundWorker bw = null)
        {
            List<VolumeGeometryObject> dividedExternalVolumes = null;
            IEnumerable<GeometryObject> dividedJointSurfaces = null;
            Mesh nonTerrainSurface = null;
            Dictionary<string, string> dividedUID2UndividedUIDs = null;
            // A process exception in the shared stages is wrapped and thrown. Unlike the other
            // entry points, it is not printed first.
            try
            {
                var processConformalExternal = new ProcessConformalExternal(externalVolumes, searchLimits);
                processConformalExternal.Run(bw);
                nonTerrainSurface = processConformalExternal.NonTerrainSurface;

                var processJoints = new ProcessJoints(JointHelper.CreateJointGeometryObjects(jointInfos, bw),
                                                      processConformalExternal.ExternalShell, processConformalExternal.ExcavationShell,
                                                      processConformalExternal.DisjointCutterVolumes);
                processJoints.Run(bw);

                var processConformalDivide = new ProcessConformalDivide(externalVolumes, processJoints.ProcessedJointSurfaces,
                                                                        mergeTolerance, featurePreservation, trimJointID2ExternalVolumes);
                processConformalDivide.Run(bw);
                // The divided volumes are materialized once so that every stage iteration reads
                // the same list.
                dividedExternalVolumes = processConformalDivide.DividedExternalVolumes.ToList();
                dividedJointSurfaces = processConformalDivide.DividedJointSurfaces;
                // This map from divided UIDs to undivided UIDs is what lets stage material
                // assignments, written against undivided volumes, be translated to the divided
                // ones.
                dividedUID2UndividedUIDs = processConformalDivide.DividedUID2UndividedUIDs;
            }
            catch (BlockEngineProcessException bepe)
            {
                throw new BlockEngineException("Could not compute blocks", bepe);
            }

            // A failed translation returns null instead of throwing, so callers must handle a null
            // dictionary as well as exceptions.
            if (!StageHelper.UpdateStageInfillMaterialAssignments(undividedStageInfos, dividedUID2UndividedUIDs,
                                                                  out var dividedStageInfos)) return null;

            object sync = new object();
            var numRuns = dividedStageInfos.Count;
            var runExceptions = new List<BlockEngineException>(numRuns);
            var runID2Results = new Dictionary<string, BlockEngineResults>(numRuns);
            var counter = 0;
            // Iterates the divided stage infos, not the caller's list. A duplicate StageID makes
            // the Add below throw.
            Parallel.ForEach(dividedStageInfos, s =>
            {
                var stageID = s.StageID;
                BlockEngineResults blockEngineResults = null;
                try
                {
                    // When no volume assignment can be made for a stage, the stage is recorded
                    // with a null result and no exception.
                    if (StageHelper.GetStageMaterialAssignmentToVolumes(s.UID2MaterialInfos, dividedExternalVolumes,
                                                                        out var stageDividedExternalVolumes))
                    {
                        var processConformalMap = new ProcessConformalMap(dividedJointSurfaces, stageDividedExternalVolumes);
                        processConformalMap.Run();
                        var processBlocks = new ProcessBlocks(processConformalMap.BlockDefinitions, nonTerrainSurface, searchLimits);
                        // Unlike ComputeJointsParallel, the return value of Run is ignored here,
                        // so socketing and the result always follow block processing.
                        if (searchLimits != null && searchLimits.Any())
                        {
                            lock (sync)
                            {
                                processBlocks.Run();
                            }
                        }
                        else
                        {
                            processBlocks.Run();
                        }

                        var meshSocketProcessor = new ProcessConformalSockets(processBlocks.InvalidDaylightMaterialMeshes,
                                                                              processBlocks.InvalidExcavationMaterialMeshes);
                        meshSocketProcessor.Run();

                        // Every stage result references the same jointInfos list that was passed
                        // in.
                        blockEngineResults = new BlockEngineResults
                        {
                            BlocksComputed = true,
                            JointInfos = jointInfos,
                            BlockDefs = processBlocks.ValidBlockDefinitions,
                            SlopeSocketedMatMeshes = meshSocketProcessor.SocketedDaylightSurfacePieces?.ToList(),
                            ExcavationSocketedMatMeshes = meshSocketProcessor.SocketedExcavationSurfacePieces?.ToList()
                        };
                    }
                }
                catch (BlockEngineProcessException bepe)
                {
                    var blockEngineException = new BlockEngineException("Could not compute blocks for run", bepe, stageID);
                    if (!resumeOnParallelError) throw blockEngineException;
                    lock (sync)
                    {
                        runExceptions.Add(blockEngineException);
                    }
                }
                lock (sync)
                {
                    runID2Results.Add(stageID, blockEngineResults);
                    if (bw is { CancellationPending: true }) throw new TaskCanceledException();
                    bw?.ReportProgress(((counter + 1) * 100) / numRuns, "Computing stage " + (counter + 1) + " out of " + numRuns);
                    counter++;
                }
            });

            if (runExceptions.Any()) throw new AggregateBlockEngineException("Could not compute blocks for some runs", runExceptions);

            return runID2Results;
        }
    }
}
