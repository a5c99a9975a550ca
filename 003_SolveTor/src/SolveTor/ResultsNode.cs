/*
 * Stores and reloads the block results that the solver computes, stage by stage.
 * UnitBlocksComputedResults builds per-stage results with one ComputedBlockFactory, saves them to
 * a results directory with the joint maps and engine error logs, and reloads them later.
 * CombinedBlocksComputedResults starts its block numbering where the unit results stopped, and
 * takes its joint maps and per-stage joint infos from the unit results. This means the unit
 * results should be set or loaded before the combined ones. AllComputedResults forwards to the
 * project's current unit results and can write entities to a .Geom file. ComputedBlock carries the
 * data for one block and persists only its ids and colour.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using RFC;
using devDept.Eyeshot.Entities;
using BlockGenerator;
using BlockKinematicEngine;
using BlockKinematicEngine.Statistics;
using AlroRio.Model.Results;
using System.Drawing;
using AlroRio.Model;
using System.IO;
using CSharpFunctionalExtensions;
using Entity = devDept.Eyeshot.Entities.Entity; // CSharpFunctionalExtensions has an Entity too
using KinematicEngine;
using CM2Util;
using System.IO.Compression;
using JointBlock_Model.Model;
using JointGenerator;

namespace SolveTor
{
    /// <summary>
    /// A graph node in the result role. It is passed no extra objects (two null arguments), and its
    /// file label is fixed to NodeFileLabel.
    /// </summary>
    public class ResultsNode : GeometryNode
    {

        #region Public Static Fields

        /// <summary>
        /// Names of the three sub-objects in the joint map file.
        /// UnitBlocksComputedResults.ResultsSave writes them in the order measured, synthetic,
        /// added surface, and ResultsLoad looks them up by these same labels.
        /// </summary>
        public static readonly string ENGINE_ID_SYNTHETIC_DATA_FILE_LABEL = "ENGINE_ID_SYNTHETIC_DATA_FILE_LABEL";
        public static readonly string ENGINE_ID_MEASURED_DATA_FILE_LABEL = "ENGINE_ID_MEASURED_DATA_FILE_LABEL";
        public static readonly string ENGINE_ID_ADDED_SURFACE_DATA_FILE_LABEL = "ENGINE_ID_ADDED_SURFACE_DATA_FILE_LABEL";

        #endregion Public Static Fields

        #region Public Constructors

        /// <summary>
        /// initializeLater is passed straight to GeometryNode. Role and FileLabel are set after the
        /// base constructor has run.
        /// </summary>
        public ResultsNode(string uid, string name, CAD3DGraph graph,bool initializeLater) :
                        base(uid,name, null,  null, graph,true,initializeLater)
        {
            Role = CAD3DGraph.RESULT_ROLE;
            FileLabel = NodeFileLabel;
        }

        #endregion Public Constructors

        #region Public Fields


        public const string NodeFileLabel = "ResultsNode";

        #endregion Public Fields
    }

    /// <summary>
    /// Class used to store results to be serialized.
    /// </summary>
    public abstract class StagedComputedResultsBase
    {
        /// <summary>
        /// Common surface shared by the unit, combined and forwarding result holders.
        /// </summary>
        public abstract StagedResultsCollection stagedResults { get; }
        public abstract JointMap jointMaps { get; }

        public abstract BlockEngineErrorLog BlockEngineErrorLog { get; set; }

        public abstract KinematicEngineErrorLog KinematicEngineErrorLog { get; set; }

        public abstract void ClearResults();
    }

    /// <summary>
    /// Owns the unit-block results. These are the only holder here with its own joint maps and its
    /// own running NextModelerBlockId.
    /// </summary>
    public class UnitBlocksComputedResults : StagedComputedResultsBase
    {
        public const int MIN_ITERATION = 1;

        private StagedResultsCollection _stagedResults;
        public override StagedResultsCollection stagedResults
        {
            get
            {
                return _stagedResults;
            }
        }

        private JointMap _jointMaps;

        public override JointMap jointMaps
        {
            get
            {
                return _jointMaps;
            }
        }

        public override BlockEngineErrorLog BlockEngineErrorLog { get; set; }

        public override KinematicEngineErrorLog KinematicEngineErrorLog { get; set; }

        /// <summary>
        /// Drops the staged results and resets numbering to 1. The joint maps and both error logs
        /// are kept.
        /// </summary>
        public override void ClearResults()
        {
            _stagedResults = null;
            NextModelerBlockId = 1;
        }

        /// <summary>
        /// Sets new computed from wrapped block data
        /// </summary>
        /// <param name="sortedStagedBlockResults"> sorted world block results per stage</param>
        /// <param name="theJointMappingUsedToCreateThoseResults">Joint mapping used to create the results</param>
        public void SetStagedResults(IEnumerable<(string stageId, BlockGenerator.BlockEngineResults Value)> sortedStagedBlockResults,
            JointMap theJointMappingUsedToCreateThoseResults)
        {
            // One factory is passed to every stage, so its counter carries over between stages.
            // For example, if one stage's blocks take ids 1–3, the next stage continues from 4.
            var cbf = new ComputedBlock.ComputedBlockFactory();
            // The input is enumerated here and again by the loop, so it must yield the same stage
            // ids both times. Each stage slot must exist before ComputeBlocks is called on it.
            _stagedResults = new StagedResultsCollection(sortedStagedBlockResults.Select(x => x.stageId));
            foreach (var stageWithResults in sortedStagedBlockResults)
            {
                _stagedResults[stageWithResults.stageId].ComputeBlocks(stageWithResults.Value, cbf);
            }
            // Stores the factory's next free id, so that combined results can continue numbering
            // after the last unit block.
            NextModelerBlockId = cbf.GetNextModelerID();
            _jointMaps = theJointMappingUsedToCreateThoseResults;
        }

        /// <summary>
        /// Writes every stage, then the joint map file, then the two error logs, all under the
        /// UnitBlocks naming. A missing map or log deletes any old file at that path, so a later
        /// load cannot pick up stale data. Exceptions from writing stages or the map file
        /// propagate. The method returns true if it reaches its end.
        /// </summary>
        public bool ResultsSave(string location)
        {
            var ioManager = new ResultsIODirectoryManager(location, ResultsIoFileNaming.UnitBlocks);

            if (_stagedResults != null)
            {
                foreach (ResultsForAStage stagedResult in _stagedResults)
                {
                    // The combined results pass true here. Unit results pass false.
                    stagedResult.Write(ioManager,false);
                }
            }

            // The path is resolved before the null check because the else branch needs it to
            // delete the old file.
            string jointMapFilePath = ioManager.GetJointMapFilePath();
            if (_jointMaps != null)
            {

                if (!Directory.Exists(Path.GetDirectoryName(jointMapFilePath)))
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(jointMapFilePath));
                }

                // serialize as a New file ... replace anything already there.
                using (Stream stream = File.Open(jointMapFilePath, FileMode.Create))
                {
                    string DataContractXMLSchemaUsed;
                    SerialHierarchicalDocumentWithMetadata docWriter = new SerialHierarchicalDocumentWithMetadata();
                    // The version metadata is added before beginSave. The title "Test" must match
                    // the one ResultsLoad asks for.
                    docWriter.addVersionMetadata(PersisterConstants.RALTEVIO_SOLVETORRESULT_VERSION_LABEL, PersisterConstants.RALTEVIO_SOLVETORRESULT_VERSION,"F3");
                    var titleElement = docWriter.beginSave(stream, "Test", out DataContractXMLSchemaUsed);

                    SerialHierarchicalObjectElement root_soe = titleElement.beginWriteNewObject("Test");
                    // Each map is written as its count followed by key/value pairs. For example,
                    // two entries give 2, k1, v1, k2, v2, and the loader reads exactly count
                    // pairs.
                    SerialHierarchicalObjectElement dataMap = root_soe.beginWriteNewObject(ResultsNode.ENGINE_ID_MEASURED_DATA_FILE_LABEL);
                    dataMap.Write(_jointMaps.jointEngineIDToMeasuredJointPropID.Count);
                    foreach (var map in _jointMaps.jointEngineIDToMeasuredJointPropID)
                    {
                        dataMap.Write(map.Key);
                        dataMap.Write(map.Value);
                    }
                    // Closing on root_soe ends the child map object just written. The same pattern
                    // repeats for the next two maps.
                    root_soe.endWriteNewObject();

                    dataMap = root_soe.beginWriteNewObject(ResultsNode.ENGINE_ID_SYNTHETIC_DATA_FILE_LABEL);
                    dataMap.Write(_jointMaps.jointEngineIDToSyntheticJointPropID.Count);
                    foreach (var map in _jointMaps.jointEngineIDToSyntheticJointPropID)
                    {
                        dataMap.Write(map.Key);
                        dataMap.Write(map.Value);
                    }
                    root_soe.endWriteNewObject();


                    dataMap = root_soe.beginWriteNewObject(ResultsNode.ENGINE_ID_ADDED_SURFACE_DATA_FILE_LABEL);
                    dataMap.Write(_jointMaps.jointEngineIDToAddedSurfaceJointPropID.Count);
                    foreach (var map in _jointMaps.jointEngineIDToAddedSurfaceJointPropID)
                    {
                        dataMap.Write(map.Key);
                        dataMap.Write(map.Value);
                    }
                    root_soe.endWriteNewObject();


                    // Closes the "Test" root before the document is finished.
                    titleElement.endWriteNewObject();
                    docWriter.endSave(false);
                }
            }
            else
            {
                // No joint maps: any earlier map file is removed.
                if (File.Exists(jointMapFilePath))
                {
                    File.Delete(jointMapFilePath);
                }
            }
            // The kinematic log is written when it is set. Otherwise any old file at its path is
            // removed.
            string blockEngineErrorLogPath = ioManager.GetKinematicEngineErrorLogFilePath();
            if (KinematicEngineErrorLog != null)
            {
                if (!Directory.Exists(Path.GetDirectoryName(blockEngineErrorLogPath)))
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(blockEngineErrorLogPath));
                }
                //when this returns the corresponding stream is streamReader disposed.
                WriteKinematicEngineErrorLog(blockEngineErrorLogPath);
            }
            else
            {
                if (File.Exists(blockEngineErrorLogPath))
                {
                    File.Delete(blockEngineErrorLogPath);
                }
            }

            // The block engine log follows the same write-or-delete rule.
            string kinematicEngineErrorLogPath = ioManager.GetBlockEngineErrorLogFilePath();
            if (BlockEngineErrorLog != null)
            {
                if (!Directory.Exists(Path.GetDirectoryName(kinematicEngineErrorLogPath)))
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(kinematicEngineErrorLogPath));
                }
                //when this returns the corresponding stream is streamReader disposed.
                WriteBlockEngineErrorLog(kinematicEngineErrorLogPath);
            }
            else
            {
                if (File.Exists(kinematicEngineErrorLogPath))
                {
                    File.Delete(kinematicEngineErrorLogPath);
                }
            }


            return true;
        }

        /// <summary>
        /// Loads the staged results, the joint maps and the engine error logs found at location.
        /// </summary>
        /// <param name="location">Location of the results</param>
        /// <param name="isSuccessiveFailure"></param>
        public bool ResultsLoad(string location, bool isSuccessiveFailure, out string warning,
            List<JointSurfaceGeometryNode> userJointNodes, List<MeasuredJointsNode> measuredJointNodes,
            List<SyntheticJointsNode> syntheticJointNodes, JointInfoHelper jointInfoHelper)
        {
            // Replaces the staged results with whatever stages the directory holds, then loads the
            // joint maps, then the block log and the kinematic log. A false return carries a
            // message in warning. Anything loaded before the failure stays in place.
            warning = "";

            //others pass in this information, but here it is part of the Project.
            var ioManager = new ResultsIODirectoryManager(location, ResultsIoFileNaming.UnitBlocks);

            // If no stages are found, _stagedResults still becomes an empty collection. The
            // combined loader instead returns early in that case.
            var allStages = ioManager.GetAllStages();

            _stagedResults = new StagedResultsCollection(allStages);

            foreach (string stage in allStages)
            {
                _stagedResults[stage].ReadResults(ioManager, isSuccessiveFailure, false);

            }
            
            // The factory counter is not saved, so the next id is rebuilt from the loaded blocks.
            NextModelerBlockId = CalculateNextModelerBlockIdFromStagedResults();

            string jointMapFilePath = ioManager.GetJointMapFilePath();

            // If there is no map file, or it has no "Test" root, _jointMaps keeps its previous
            // value.
            if (File.Exists(jointMapFilePath))
            {
                using (Stream stream = File.Open(jointMapFilePath, FileMode.Open))
                {
                    string DataContractXMLSchemaUsed;

                    SerialHierarchicalDocumentWithMetadata docReader = new SerialHierarchicalDocumentWithMetadata();

                    var titleElement = docReader.beginLoad(stream, "Test", out DataContractXMLSchemaUsed);

                    SerialHierarchicalObjectElement root_soe = titleElement.ReadObjectElement("Test");
                    if (root_soe != null)
                    {
                        // The dictionary keeps the last value for a repeated key. The list records
                        // every key in file order, repeats included.
                        var tempjointEngineIDToMeasuredJointPropID = new Dictionary<string, string>();
                        var tempmeasuredJointsPropID_set = new List<string>();
                        SerialHierarchicalObjectElement data = root_soe.ReadObjectElement(ResultsNode.ENGINE_ID_MEASURED_DATA_FILE_LABEL);
                        if (data != null)
                        {
                            int count = data.ReadInt32();
                            for (int jndex = 0; jndex < count; jndex++)
                            {
                                var key = data.ReadString();
                                var value = data.ReadString();
                                tempjointEngineIDToMeasuredJointPropID[key] = value;
                                tempmeasuredJointsPropID_set.Add(key);
                            }
                        }

                        var tempjointEngineIDToSyntheticJointPropID = new Dictionary<string, string>();
                        var tempsyntheticJointsPropID_set = new List<string>();
                        data = root_soe.ReadObjectElement(ResultsNode.ENGINE_ID_SYNTHETIC_DATA_FILE_LABEL);
                        if (data != null)
                        {
                            int count = data.ReadInt32();
                            for (int jndex = 0; jndex < count; jndex++)
                            {
                                var key = data.ReadString();
                                var value = data.ReadString();
                                tempjointEngineIDToSyntheticJointPropID[key] = value;
                                tempsyntheticJointsPropID_set.Add(key);
                            }
                        }

                        var tempjointEngineIDToAddedSurfaceJointPropID = new Dictionary<string, string>();
                        var tempaddedSurfaceJointsPropID_set = new List<string>();
                        data = root_soe.ReadObjectElement(ResultsNode.ENGINE_ID_ADDED_SURFACE_DATA_FILE_LABEL);
                        if (data != null)
                        {
                            int count = data.ReadInt32();
                            for (int jndex = 0; jndex < count; jndex++)
                            {
                                var key = data.ReadString();
                                var value = data.ReadString();
                                tempjointEngineIDToAddedSurfaceJointPropID[key] = value;
                                tempaddedSurfaceJointsPropID_set.Add(key);
                            }
                        }
                        // A JointMap is built even if some sections were absent; those maps and
                        // lists are simply empty.
                        _jointMaps = new JointMap(tempjointEngineIDToAddedSurfaceJointPropID,
                        tempjointEngineIDToMeasuredJointPropID,
                        tempjointEngineIDToSyntheticJointPropID, userJointNodes, measuredJointNodes, syntheticJointNodes,
                        tempaddedSurfaceJointsPropID_set, tempmeasuredJointsPropID_set, tempsyntheticJointsPropID_set, jointInfoHelper);
                    }
                }
            }
            // The block log is read first. If it fails, the method returns at once and the
            // kinematic log is not tried.
            string blockengineErrorLogPath = ioManager.GetBlockEngineErrorLogFilePath();
            if (File.Exists(blockengineErrorLogPath))
            {
                try
                {
                    ReadBlockEngineErrorLog(blockengineErrorLogPath);
                }
                catch
                {
                    warning = "Block Engine error log could not be loaded.";
                    return false;
                }
            }
            string kinematicEngineErrorLogPath = ioManager.GetKinematicEngineErrorLogFilePath();
            if (File.Exists(kinematicEngineErrorLogPath))
            {
                try
                {
                    ReadKinematicEngineErrorLog(kinematicEngineErrorLogPath);
                }
                catch
                {
                    warning = "Kinematic Engine error log could not be loaded.";
                    return false;
                }
            }



            return true;
        }

        /// <summary>
        /// Returns the highest ModelerBlockID across all stages plus one. Stages whose
        /// ComputedBlocks is null are skipped. For example, ids 2, 7 and 5 give 8. No results or no
        /// blocks give 1.
        /// </summary>
        private int CalculateNextModelerBlockIdFromStagedResults()
        {
            var modelerBlockId = 0;
            if (_stagedResults == null)
                return 1;
            foreach (ResultsForAStage stagedResult in _stagedResults)
            {
                if (stagedResult.ComputedBlocks == null)
                    continue;
                foreach (ComputedBlock block in stagedResult.ComputedBlocks)
                {
                    if (block.ModelerBlockID > modelerBlockId)
                    {
                        modelerBlockId = block.ModelerBlockID;
                    }
                }
            }
            return modelerBlockId + 1;
        }

        /// <summary>
        /// Starts at 1. SetStagedResults, ResultsLoad and ClearResults set it, and
        /// CombinedBlocksComputedResults reads it as its starting id.
        /// </summary>
        public int NextModelerBlockId { get; private set; } = 1;

        /// <summary>
        /// Writes the whole log text to the file and discards any exception. ResultsSave calls it
        /// only when the log is set.
        /// </summary>
        public void WriteBlockEngineErrorLog(string filePath)
        {
            try
            {
                File.WriteAllText(filePath, BlockEngineErrorLog.LogText);
            }
            catch (Exception)
            {
            }
        }
        public void WriteKinematicEngineErrorLog(string filePath)
        {
            try
            {
                File.WriteAllText(filePath, KinematicEngineErrorLog.LogText);
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// On success, replaces the log with one built from the file's full text. On an exception,
        /// the property keeps its previous value.
        /// </summary>
        private void ReadBlockEngineErrorLog(string filePath)
        {
            try
            {
                string logText = File.ReadAllText(filePath);
                BlockEngineErrorLog = new BlockEngineErrorLog(logText);
            }
            catch (Exception)
            {
            }
        }
        private void ReadKinematicEngineErrorLog(string filePath)
        {
            try
            {
                string logText = File.ReadAllText(filePath);
                KinematicEngineErrorLog = new KinematicEngineErrorLog(logText);
            }
            catch (Exception)
            {
            }
        }
    }
    /// <summary>
    /// Results for combined blocks, built on top of a UnitBlocksComputedResults instance. Joint
    /// maps and per-stage joint infos come from that instance rather than being stored here.
    /// </summary>
    public class CombinedBlocksComputedResults : StagedComputedResultsBase
    {
        private readonly UnitBlocksComputedResults _unitBlocksComputedResults;
        public CombinedBlocksComputedResults(UnitBlocksComputedResults unitBlocksComputedResults)
        {
            _unitBlocksComputedResults = unitBlocksComputedResults;
        }

        private StagedResultsCollection _stagedResults;
        public override StagedResultsCollection stagedResults
        {
            get
            {
                return _stagedResults;
            }
        }

        public override JointMap jointMaps
        {
            get
            {
                return _unitBlocksComputedResults.jointMaps;
            }
        }

        public override BlockEngineErrorLog BlockEngineErrorLog { get; set; }

        public override KinematicEngineErrorLog KinematicEngineErrorLog { get; set; }

        /// <summary>
        /// Only the staged results are dropped. The error logs remain.
        /// </summary>
        public override void ClearResults()
        {
            _stagedResults = null;
        }

        /// <summary>
        /// Sets new computed from wrapped block data
        /// </summary>
        /// <param name="sortedStagedBlockResults"> sorted combined block definitions per stage</param>
        public void SetStagedResults(IEnumerable<(string stageId, IList<BlockGenerator.BlockDefinition> Value)> sortedStagedBlockResults)
        {
            var cbf = new ComputedBlock.ComputedBlockFactory();
            // Combined block ids continue after the unit blocks so the two never collide. For
            // example, if the unit blocks end at 40, NextModelerBlockId is 41 and the first
            // combined block gets 41. Without unit results, numbering starts at 1.
            cbf.SetModelerStartingID(_unitBlocksComputedResults?.NextModelerBlockId ?? 1);
            _stagedResults = new StagedResultsCollection(sortedStagedBlockResults.Select(x => x.stageId));
            foreach (var stageWithResults in sortedStagedBlockResults)
            {
                _stagedResults[stageWithResults.stageId].ComputeBlocks(stageWithResults.Value, cbf);
                // Each stage is bound right after its blocks are computed, so every stage that is
                // built has a joint info source.
                BindCombinedStageJointInfosToUnitStage(stageWithResults.stageId);
            }
        }

        /// <summary>
        /// Writes stages and logs with the CombinedBlocks naming. No joint map file is written,
        /// since the maps belong to the unit results.
        /// </summary>
        public bool ResultsSave(string location)
        {
            var ioManager = new ResultsIODirectoryManager(location, ResultsIoFileNaming.CombinedBlocks);

            if (_stagedResults != null)
            {
                foreach (ResultsForAStage stagedResult in _stagedResults)
                {
                    stagedResult.Write(ioManager,true);
                }
            }

            string blockEngineErrorLogPath = ioManager.GetKinematicEngineErrorLogFilePath();
            if (KinematicEngineErrorLog != null)
            {
                if (!Directory.Exists(Path.GetDirectoryName(blockEngineErrorLogPath)))
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(blockEngineErrorLogPath));
                }
                //when this returns the corresponding stream is streamReader disposed.
                WriteKinematicEngineErrorLog(blockEngineErrorLogPath);
            }
            else
            {
                if (File.Exists(blockEngineErrorLogPath))
                {
                    File.Delete(blockEngineErrorLogPath);
                }
            }

            string kinematicEngineErrorLogPath = ioManager.GetBlockEngineErrorLogFilePath();
            if (BlockEngineErrorLog != null)
            {
                if (!Directory.Exists(Path.GetDirectoryName(kinematicEngineErrorLogPath)))
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(kinematicEngineErrorLogPath));
                }
                //when this returns the corresponding stream is streamReader disposed.
                WriteBlockEngineErrorLog(kinematicEngineErrorLogPath);
            }
            else
            {
                if (File.Exists(kinematicEngineErrorLogPath))
                {
                    File.Delete(kinematicEngineErrorLogPath);
                }
            }
            return true;
        }

        public bool ResultsLoad(string location, bool isSuccessiveFailure, out string warning)
        {
            warning = "";
            //others pass in this information, but here it is part of the Project.
            var ioManager = new ResultsIODirectoryManager(location, ResultsIoFileNaming.CombinedBlocks);

            IEnumerable<string> allStages = ioManager.GetAllStages();
            // No combined stages on disk: returns true and leaves any current staged results
            // untouched.
            if (!allStages.Any())
            {
                return true;
            }

            _stagedResults = new StagedResultsCollection(allStages);

            foreach (string stage in allStages)
            {
                _stagedResults[stage].ReadResults(ioManager, isSuccessiveFailure, true);
                // Binding after each read gives loaded stages the same joint info source as
                // freshly computed ones.
                BindCombinedStageJointInfosToUnitStage(stage);
            }
            string blockengineErrorLogPath = ioManager.GetBlockEngineErrorLogFilePath();
            if (File.Exists(blockengineErrorLogPath))
            {
                try
                {
                    ReadBlockEngineErrorLog(blockengineErrorLogPath);
                }
                catch
                {
                    warning = "Combined Block Engine error log could not be loaded.";
                    return false;
                }
            }
            string kinematicEngineErrorLogPath = ioManager.GetKinematicEngineErrorLogFilePath();
            if (File.Exists(kinematicEngineErrorLogPath))
            {
                try
                {
                    ReadKinematicEngineErrorLog(kinematicEngineErrorLogPath);
                }
                catch
                {
                    warning = "Combined Kinematic Engine error log could not be loaded.";
                    return false;
                }
            }
            return true;
        }

        
        /// <summary>
        /// Installs a provider that looks up the unit stage with the same id each time it is
        /// called, not once at binding. It therefore sees whatever unit results exist at that
        /// moment. It yields null when the unit results, their staged results or that stage are
        /// missing.
        /// </summary>
        private void BindCombinedStageJointInfosToUnitStage(string stageId)
        {
            _stagedResults[stageId].SetJointInfosProvider(() =>
            {
                ResultsForAStage results = null;
                // The ?? operator binds tighter than ?:, so the lookup result, or false when any
                // part is null, selects the branch.
                return _unitBlocksComputedResults?.stagedResults?.TryGetValue(stageId, out results) ?? false
                    ? results.JointInfos
                    : null;
            });
            return;
        }

        public void WriteBlockEngineErrorLog(string filePath)
        {
            try
            {
                File.WriteAllText(filePath, BlockEngineErrorLog.LogText);
            }
            catch (Exception)
            {
            }
        }
        public void WriteKinematicEngineErrorLog(string filePath)
        {
            try
            {
                File.WriteAllText(filePath, KinematicEngineErrorLog.LogText);
            }
            catch (Exception)
            {
            }
        }
        private void ReadBlockEngineErrorLog(string filePath)
        {
            try
            {
                string logText = File.ReadAllText(filePath);
                BlockEngineErrorLog = new BlockEngineErrorLog(logText);
            }
            catch (Exception)
            {
            }
        }
        private void ReadKinematicEngineErrorLog(string filePath)
        {
            try
            {
                string logText = File.ReadAllText(filePath);
                KinematicEngineErrorLog = new KinematicEngineErrorLog(logText);
            }
            catch (Exception)
            {
            }
        }
    }

    /// <summary>
    /// Holds no results of its own. Every member reads or writes _proj.unitBlocksComputedResults on
    /// each call, so a replaced unit results object is seen at once.
    /// </summary>
    public class AllComputedResults : StagedComputedResultsBase
    {
        private readonly SolveTorProject _proj;
        public AllComputedResults(SolveTorProject proj)
        {
            _proj = proj;
        }

        public override StagedResultsCollection stagedResults
        {
            get
            {
                return _proj.unitBlocksComputedResults.stagedResults;
            }
        }

        public override JointMap jointMaps
        {
            get
            {
                return _proj.unitBlocksComputedResults.jointMaps;
            }
        }

        public override BlockEngineErrorLog BlockEngineErrorLog
        {
            get
            {
                return _proj.unitBlocksComputedResults.BlockEngineErrorLog;
            }
            set
            {
                _proj.unitBlocksComputedResults.BlockEngineErrorLog = value;
            }
        }

        public override KinematicEngineErrorLog KinematicEngineErrorLog
        {
            get
            {
                return _proj.unitBlocksComputedResults.KinematicEngineErrorLog;
            }
            set
            {
                _proj.unitBlocksComputedResults.KinematicEngineErrorLog = value;
            }
        }

        /// <summary>
        /// Clears only the unit results. Any combined results are left as they are.
        /// </summary>
        public override void ClearResults()
        {
            _proj.unitBlocksComputedResults.ClearResults();
        }

        /// <summary>
        /// Applies the project's global offset to each entity before writing it to filePath as a
        /// .Geom document through EyeshotBinWriter.
        /// </summary>
        public static bool SaveResultsAsGeom(string filePath, SolveTorProject proj, IEnumerable<Entity> entities)
        {
            var location_entities = new List<Entity>();
            foreach (var ent in entities)
            {
                var location_ent = proj.GeomGraph.ApplyGlobalOffset(ent, true);
                // EyeshotBinWriter which writes out meshes has some bug in computing a bounding box - so we make a new mesh with the same data
                if (location_ent is Mesh originalMesh)
                    location_ent = new Mesh(originalMesh.Vertices, originalMesh.Triangles);
                location_entities.Add(location_ent);
            }
            // With no entities, it returns false before any file is opened.
            if (location_entities == null || location_entities.Count == 0)
            {
                return false;
            }

            // serialize as a New file ... replace anything already there.
            var GEOM_document = new SerialHierarchicalDocumentWithMetadata();
            // The writer version goes in before the document is opened. The result version is
            // added only once a root element exists.
            GEOM_document.addVersionMetadata("EYESHOT_FILE_WRITER_VERSION_LABEL", 1.005, "F3");
            string DataContractXMLSchemaUsed;
            var GEOM_root = GEOM_document.beginSaveToFile(filePath, PersisterConstants.RALTEVIO_SOLVETORRESULT_GEOM_OBJECT_EXTENSION, out DataContractXMLSchemaUsed, FileMode.Create, FileAccess.ReadWrite, FileShare.None);
            // If no root is returned, nothing is written, but endSave still runs and the method
            // returns true.
            if (GEOM_root != null)
            {
                GEOM_document.addVersionMetadata(PersisterConstants.RALTEVIO_SOLVETORRESULT_VERSION_LABEL, PersisterConstants.RALTEVIO_SOLVETORRESULT_VERSION, "F3");

                new EyeshotBinWriter(GEOM_document, GEOM_root, proj).WriteElements(location_entities.ToArray());
            }
            GEOM_document.endSave(false);
            return true;
        }
    }

    /// <summary>
    /// Data for one computed block. The constructors are protected, so outside code gets instances
    /// through ComputedBlockFactory, ReadComputedBlock or a subclass.
    /// </summary>
    public class ComputedBlock
    {
        protected ComputedBlock(string blockID, int modelerBlockID)
        {
            BlockID = blockID;
            ModelerBlockID = modelerBlockID;
        }

        /// <summary>
        /// Constructor the same as above but will initialize all the kinematic properties information
        /// </summary>
        protected ComputedBlock(string blockID, int modelerBlockID, Color randomColor, BlockResults kinematicBlockResults)
        {
            BlockID = blockID;
            ModelerBlockID = modelerBlockID;
            RandomColor = randomColor;
            KinematicBlockResults = kinematicBlockResults;
        }
        /// <summary>
        /// Replaces the kinematic results of the block
        /// </summary>
        /// <param name="kinematicBlockResults">The results to update</param>
        public void UpdateKinematicBlockResults(BlockResults kinematicBlockResults)
        {
            KinematicBlockResults = kinematicBlockResults;
        }
        public void UpdateBlockDef(BlockDefinition BlockDef)
        {
            this.BlockDef = BlockDef;
        }

        public void UpdateStats(StatisticalResults StatsResults)
        {
            this.StatsResults = StatsResults;
        }

        public void UpdateWaterPressure(BlockWaterPressureContour jointsWaterPressureData)
        {
            this.jointsWaterPressureData = jointsWaterPressureData;
        }

        /// <summary>
        /// Clears the kinematic, statistical and water pressure data. BlockDef and the colour are
        /// kept.
        /// </summary>
        public void ClearKinematicResults()
        {
            KinematicBlockResults = null;
            StatsResults = null;
            jointsWaterPressureData = null;
        }

        public void UpdateRandomColor(Color randomColor)
        {
            RandomColor = randomColor;
        }


        /// <summary>
        /// Holds the computed kinematic properties of the current block
        /// </summary>
        public BlockResults KinematicBlockResults { get; private set; }
        public string BlockID { get; }
        public int ModelerBlockID { get; }

        public BlockDefinition BlockDef { get; private set; }

        public StatisticalResults StatsResults { get; private set; }
        public BlockWaterPressureContour jointsWaterPressureData { get; private set; }
        public Color RandomColor { get; private set; }

        /// <summary>
        /// Stores only R, G and B in a "RandomColor" sub-object. The alpha value is not saved.
        /// </summary>
        static private void WriteColor(Color color, SerialHierarchicalObjectElement _sho)
        {
            var color_sho = _sho.beginWriteNewObject("RandomColor");
            color_sho.Write(color.R);
            color_sho.Write(color.G);
            color_sho.Write(color.B);
            _sho.endWriteNewObject();
        }

        /// <summary>
        /// Color.FromArgb with three values returns an opaque colour. If the sub-object is missing,
        /// the colour defaults to black.
        /// </summary>
        static private Color ReadColor(SerialHierarchicalObjectElement sho)
        {
            var color_sho = sho.ReadObjectElement("RandomColor");
            if (color_sho != null)
            {
                var R = color_sho.ReadByte();
                var G = color_sho.ReadByte();
                var B = color_sho.ReadByte();
                return Color.FromArgb(R, G, B);
            }
            else
            {
                return Color.Black;
            }
        }

        /// <summary>
        /// Only the modeler id, BlockID and colour are saved. Results, statistics, BlockDef and
        /// water pressure must be supplied again after loading. Reading must follow the same order:
        /// int, string, colour.
        /// </summary>
        static public void WriteComputedBlock(ComputedBlock computedBlock, SerialHierarchicalObjectElement sho)
        {
            sho.Write(computedBlock.ModelerBlockID);
            sho.Write(computedBlock.BlockID);
            WriteColor(computedBlock.RandomColor, sho);
        }
        static public ComputedBlock ReadComputedBlock(SerialHierarchicalObjectElement sho)
        {
            int modelerBlockID = sho.ReadInt32();
            string blockID = sho.ReadString();
            Color randomColor = ReadColor(sho);
            var cb = new ComputedBlock(blockID, modelerBlockID);
            cb.UpdateRandomColor(randomColor);
            return cb;
        }

        /// <summary>
        /// Hands out ModelerBlockIDs from a counter that starts at 1. Each BuildNextBlock uses the
        /// current value and then increments it. For example, after SetModelerStartingID(5), two
        /// builds give 5 and 6, and GetNextModelerID returns 7.
        /// </summary>
        public class ComputedBlockFactory
        {
            private int _startingID = 1;
            public ComputedBlockFactory()
            {
            }

            public ComputedBlock BuildNextBlock(string blockID)
            {
                return new ComputedBlock(blockID, _startingID++);
            }

            public void SetModelerStartingID(int startingID)
            {
                _startingID = startingID;
            }

            public int GetNextModelerID()
            {
                return _startingID;
            }
        }
    }
}
