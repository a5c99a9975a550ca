/*
 * Holds one stage's block and kinematic results in memory and moves them to and from a set of
 * per-stage files. Block definitions arrive through ComputeBlocks or are read back from disk, and
 * SetUpBlockCollection wraps each definition in a ComputedBlock built by a factory.
 * ComputeKinematics or the kinematics reader then attach per-block kinematic, statistical and
 * water pressure results to those ComputedBlocks by block ID. Two flags record whether each half
 * of the results is present, and Write uses them to decide, file by file, whether to save or
 * delete. ReadResults reads files in a fixed order because the later readers look blocks up in the
 * collection that the computed-blocks file restores.
 */
using System;
using System.IO;
using System.Linq;
using RFC;
using BlockGenerator;
using JointGenerator;
using BlockKinematicEngine;
using BlockKinematicEngine.FileIO;
using System.Collections.Generic;
using BlockGenerator.IO;
using KE = KinematicEngine;

namespace SolveTor{
    public class ResultsForAStage{
        /// <summary>
        /// When set through SetJointInfosProvider, this takes precedence over the joint infos
        /// carried inside BlockEngineResults.
        /// </summary>
        private Func<IList<JointInfo>> _jointInfosProvider;

        public string StageID { get; }
        /// <summary>
        /// Set by both ComputeBlocks overloads and by a block results read that returns data; Write
        /// saves the computed-blocks and block results files only while it is true.
        /// </summary>
        public bool BlockEngineResultsAvailable { get; private set; } = false;
        public BlockEngineResults BlockEngineResults { get; private set; }
        /// <summary>
        /// ReadResults narrows this list to excavation blocks unless isSuccessiveFailure is set, so
        /// after a read it can hold fewer entries than ComputedBlocks.
        /// </summary>
        public IList<BlockDefinition> BlockDefs { get; set; }
        public IList<JointInfo> JointInfos {
            // Falls back to BlockEngineResults when no provider is set or the provider returns
            // null, and yields null when both are missing, as after a combined-blocks read, which
            // leaves BlockEngineResults untouched.
            get => _jointInfosProvider?.Invoke() ?? BlockEngineResults?.JointInfos;
        }

        /// <summary>
        /// Set by ComputeKinematics; after a file read it is true only if at least one matched
        /// block has a factor of safety other than double.MaxValue.
        /// </summary>
        public bool KinematicEngineResultsAvailable { get; private set; } = false;
        public ComputedBlockCollection ComputedBlocks { get; private set; }
        public BlockKinematicEngine.Statistics.StatisticalResults StatisticalBlockResults { get; private set; }
        
        
        public KE.BoltResultsV2 BoltResults { get; private set; }
        public KE.WaterPressureResults WaterPressureResults { get; private set; }

        public string KinematicEngineErrorLog { get; private set; }
        public string BlockEngineErrorLog { get; private set; }

        #region file tags
        /// <summary>
        /// The readers look elements up by these same labels, so any change here must be made for
        /// reads and writes together or saved files stop loading.
        /// </summary>
        const string RESULTS_FILE_ROOT_LABEL = "SOLVETOR_RESULTS_ROOT";
        const string RESULTS_FILE_BLOCKS_LABEL = "SOLVETOR_RESULTS_BLOCKS";
        const string RESULTS_FILE_STATS_LABEL = "SOLVETOR_RESULTS_STATS";

        /// <summary>
        /// Per-entry tags get the entry index appended, so the first kinematic entry is blockinfo0
        /// and the second blockinfo1.
        /// </summary>
        const string RESULTS_FILE_BLOCKS_BLOCK_LABEL = "blockinfo";

        /// <summary>
        /// Indexed the same way: computedBlock0, computedBlock1 and so on, in collection order.
        /// </summary>
        const string RESULTS_FILE_COMPUTEDBLOCK_LABEL = "computedBlock";
        #endregion

        /// <summary>
        /// Only the stage ID is set; all results start empty and both availability flags start
        /// false.
        /// </summary>
        public ResultsForAStage(string stageID){
            StageID = stageID;
        }


        /// <summary>
        /// Returns a new filtered list, or null when no definitions are loaded; an empty list means
        /// definitions exist but none qualifies.
        /// </summary>
        public IList<BlockDefinition> GetValidExcavationBlocks() {
            if (BlockDefs == null) return null;
            return BlockDefs.Where(b => BlockHelper.IsExcavationBlock(b)).ToList();
        }

        public IList<BlockDefinition> GetValidDaylightBlocks() {
            if (BlockDefs == null) return null;
            return BlockDefs.Where(b => BlockHelper.IsDaylightingBlock(b)).ToList();
        }

        /// <summary>
        /// Unlike the two filters, this returns the stored list itself rather than a copy.
        /// </summary>
        public IList<BlockDefinition> GetAllValidBlocks() {
            if (BlockDefs == null) return null;
            return BlockDefs;
        }

        /// <summary>
        /// Replaces BlockDefs and builds a fresh ComputedBlocks collection, so kinematic results
        /// attached to the previous collection's blocks are no longer reachable from this stage.
        /// </summary>
        public void ComputeBlocks(BlockEngineResults blockEngineResults, ComputedBlock.ComputedBlockFactory factory){
            this.BlockEngineResults = blockEngineResults;
            BlockDefs = BlockEngineResults?.BlockDefs;
            SetUpBlockCollection(factory);
            BlockEngineResultsAvailable = true;
        }

        /// <summary>
        /// Leaves BlockEngineResults as it was, so JointInfos and the unit-block write in Write
        /// keep using any earlier BlockEngineResults.
        /// </summary>
        public void ComputeBlocks(IList<BlockDefinition> BlockDefs, ComputedBlock.ComputedBlockFactory factory){
            this.BlockDefs = BlockDefs;
            SetUpBlockCollection(factory);
            BlockEngineResultsAvailable = true;
        }

        /// <summary>
        /// Every file is optional, and an exception while reading one is swallowed, leaving
        /// whatever that reader set before it threw. combinedBlocksResults selects the block
        /// results format and has to match the mode the stage was written with.
        /// </summary>
        public void ReadResults(ResultsIODirectoryManager locationManager, bool isSuccessiveFailure, bool combinedBlocksResults = false) {
            // Read first because it recreates ComputedBlocks, which every later step looks blocks
            // up in by ID.
            var combinedBlocksFilePath = locationManager.GetComputedBlocksFilePath(StageID);
            if(System.IO.File.Exists(combinedBlocksFilePath)){
                try{
                    ReadBlocks(combinedBlocksFilePath);
                }catch{}
            }

            var blockEngineFilePath = locationManager.GetResultsBlocksFilePath(StageID);
            if(System.IO.File.Exists(blockEngineFilePath)){
                try{
                    ReadBlocksResults(blockEngineFilePath, combinedBlocksResults);
                }catch{}
            }
            
            // Filtering runs after the block results read, so it applies to the definitions just
            // loaded; for example, 10 definitions of which 6 are excavation blocks leave 6 when
            // isSuccessiveFailure is false.
            var blocks = isSuccessiveFailure ? GetAllValidBlocks() : GetValidExcavationBlocks();
            // ToList copies the list, so BlockDefs no longer shares a list with
            // BlockEngineResults.
            BlockDefs = blocks?.ToList();

            // Gives each restored ComputedBlock the definition from the block results file in
            // place of the one saved with it.
            if (blocks != null && ComputedBlocks != null)
            foreach(var b in blocks){
                // Only blocks already present in ComputedBlocks are refreshed. The merge is skipped
                // when ReadBlocks did not load ComputedBlocks.
                if(ComputedBlocks.TryGetValue(b.BlockID, out var computedBlock)){
                    computedBlock.UpdateBlockDef(b);
                }
            }


            // The kinematics reader attaches results by block ID through ComputedBlocks, so it has
            // to run after the computed-blocks read.
            var kinematicEnginefilePath = locationManager.GetResultsKinematicsFilePath(StageID);
            if(System.IO.File.Exists(kinematicEnginefilePath)){
                try{
                    ReadKinematicsResults(kinematicEnginefilePath);
                }catch{}
            }
            // Bolt results are stored for the whole stage and are not copied into ComputedBlocks.
            kinematicEnginefilePath = locationManager.GetBoltResultsFilePath(StageID);
            if(System.IO.File.Exists(kinematicEnginefilePath))
            {
                try
                {
                    ReadBlockBoltIntersections(kinematicEnginefilePath);
                } catch { }
            }

            // The water reader also copies each block's pressure data into its ComputedBlock.
            kinematicEnginefilePath = locationManager.GetWaterResultsFilePath(StageID);
            if(System.IO.File.Exists(kinematicEnginefilePath))
            {
                try
                {
                    ReadBlockWaterResults(kinematicEnginefilePath);
                } catch { }
            }
            
        }


        /// <summary>
        /// Copies the sequence into a new list; passing null clears BlockDefs.
        /// </summary>
        public void SetBlockDefs(IEnumerable<BlockDefinition> blockDefs) {
            BlockDefs = blockDefs?.ToList();
        }

        /// <summary>
        /// The provider is invoked on every read of JointInfos; its result is not cached.
        /// </summary>
        public void SetJointInfosProvider(Func<IList<JointInfo>> jointInfosProvider){
            _jointInfosProvider = jointInfosProvider;
        }

        /// <summary>
        /// Each result's BlockID is looked up in ComputedBlocks, so ComputeBlocks has to run first.
        /// waterPressureResults is queried for every block and so cannot be null here.
        /// </summary>
        public void ComputeKinematics(IList<BlockKinematicEngine.BlockResults> results, BlockKinematicEngine.Statistics.StatisticalResults StatisticalBlockResults, KE.BoltResultsV2 boltResults, KE.WaterPressureResults waterPressureResults){
            foreach(var block in results){
                ComputedBlocks[block.BlockID].UpdateKinematicBlockResults(block);
                // Statistics are optional per call, but a null value is still stored below and
                // replaces earlier statistics.
                if(StatisticalBlockResults != null) ComputedBlocks[block.BlockID].UpdateStats(StatisticalBlockResults);
                if(waterPressureResults.TryGetBlockWaterPressureData(block.BlockID, out var contour))
                {
                    ComputedBlocks[block.BlockID].UpdateWaterPressure(contour);
                }
            }

            // Stage-wide objects and the flag are set only after the loop, so an exception
            // mid-loop leaves the flag unchanged even though some blocks were already updated.
            this.BoltResults = boltResults;
            this.StatisticalBlockResults = StatisticalBlockResults;
            WaterPressureResults = waterPressureResults;
            KinematicEngineResultsAvailable = true;
        }

        /// <summary>
        /// Keeps ComputedBlocks and the definitions, so a later Write still saves the computed
        /// blocks but deletes the kinematics and water files.
        /// </summary>
        public void ClearKinematicResults(){
            KinematicEngineResultsAvailable = false;
            StatisticalBlockResults = null;
            BoltResults = null;
            WaterPressureResults = null;
            if(ComputedBlocks != null) foreach(var block in ComputedBlocks){
                block.ClearKinematicResults();
            }
        }

        /// <summary>
        /// Saves each part whose flag is set, creating its folder first if needed. For the
        /// computed-blocks, kinematics, water and block results files, an absent part has its file
        /// deleted so that ReadResults does not load data from an earlier run.
        /// </summary>
        public void Write(ResultsIODirectoryManager locationManager, bool combinedBlocksResults = false) {
            var combinedBlocksFilePath = locationManager.GetComputedBlocksFilePath(StageID);
            // ComputedBlocks is checked as well as the flag because WriteBlocks iterates it.
            if(BlockEngineResultsAvailable && ComputedBlocks != null){
                if(!Directory.Exists(Path.GetDirectoryName(combinedBlocksFilePath))) Directory.CreateDirectory(Path.GetDirectoryName(combinedBlocksFilePath));
                WriteBlocks(combinedBlocksFilePath);
            }else{
                if(File.Exists(combinedBlocksFilePath)) File.Delete(combinedBlocksFilePath);
            }

            var kinematicsfilePath = locationManager.GetResultsKinematicsFilePath(StageID);
            if(KinematicEngineResultsAvailable){
                if(!Directory.Exists(Path.GetDirectoryName(kinematicsfilePath))) Directory.CreateDirectory(Path.GetDirectoryName(kinematicsfilePath));
                WriteKinematicsResults(kinematicsfilePath);
            }else{
                if(File.Exists(kinematicsfilePath)) File.Delete(kinematicsfilePath);
            }

            kinematicsfilePath = locationManager.GetBoltResultsFilePath(StageID);
            if(KinematicEngineResultsAvailable)
            {
                if(!Directory.Exists(Path.GetDirectoryName(kinematicsfilePath))) Directory.CreateDirectory(Path.GetDirectoryName(kinematicsfilePath));
                WriteBlockBoltIntersections(kinematicsfilePath);
            }

            kinematicsfilePath = locationManager.GetWaterResultsFilePath(StageID);
            if(KinematicEngineResultsAvailable)
            {
                if(!Directory.Exists(Path.GetDirectoryName(kinematicsfilePath))) Directory.CreateDirectory(Path.GetDirectoryName(kinematicsfilePath));
                WriteBlockWaterResults(kinematicsfilePath);
            }else{
                if(File.Exists(kinematicsfilePath)) File.Delete(kinematicsfilePath);
            }

            var filePath = locationManager.GetResultsBlocksFilePath(StageID);
            // The mode chosen here decides the file's format, and ReadBlocksResults parses it
            // differently per mode, so reads must pass the same flag.
            if(BlockEngineResultsAvailable){
                if(!Directory.Exists(Path.GetDirectoryName(filePath))) Directory.CreateDirectory(Path.GetDirectoryName(filePath));
                if(combinedBlocksResults)
                {
                    // Only MegaBlockDefinition entries are saved in combined mode; other
                    // definitions in BlockDefs are left out of this file.
                    var combinedBlocks = BlockDefs?.OfType<MegaBlockDefinition>().ToList();
                    WriteCombinedBlocksResults(filePath, combinedBlocks);
                }
                else
                {
                    // Saves BlockEngineResults, not BlockDefs, so definitions set through
                    // SetBlockDefs or the list overload of ComputeBlocks are not written here.
                    WriteUnitBlocksResults(filePath, this.BlockEngineResults);
                }
            }else{
                if(File.Exists(filePath)) File.Delete(filePath);
            }
        }

        /// <summary>
        /// Combined mode yields only definitions and leaves BlockEngineResults alone, while unit
        /// mode replaces BlockEngineResults and takes BlockDefs from it. In both modes the flag
        /// follows whether the formatter returned anything.
        /// </summary>
        void ReadBlocksResults(string filePath, bool combinedBlocksResults){
            var formatter = new BlockGeneratorFileIO();
            if (combinedBlocksResults)
            {
                var blockDefs = formatter.ReadCombinedBlocksResults(filePath);
                SetBlockDefs(blockDefs);
                BlockEngineResultsAvailable = blockDefs != null;
            }
            else
            {
                BlockEngineResults = formatter.ReadResults(filePath);
                BlockDefs = BlockEngineResults?.BlockDefs;
                BlockEngineResultsAvailable = BlockEngineResults != null;
            }
        }

        /// <summary>
        /// Reads the layout WriteBlocks produces: a count followed by entries tagged computedBlock0
        /// to computedBlockN-1. Missing entries are skipped, so the collection can be smaller than
        /// the count, and if the blocks element is absent ComputedBlocks keeps its previous value.
        /// </summary>
        void ReadBlocks(string filePath){
            using (Stream stream = File.Open(filePath, FileMode.Open)) {
                string tag;
                SerialHierarchicalDocumentWithMetadata documentWithMetadata = new SerialHierarchicalDocumentWithMetadata();
                SerialHierarchicalObjectElement root = documentWithMetadata.beginLoad(stream, RESULTS_FILE_ROOT_LABEL, out tag);

                SerialHierarchicalObjectElement computedBlocksRoot = root.ReadObjectElement(RESULTS_FILE_BLOCKS_LABEL);
                if (computedBlocksRoot != null) {
                    int numBlocks = computedBlocksRoot.ReadInt32();
                    var blocks = new List<ComputedBlock>(numBlocks);
                    for (int i = 0; i < numBlocks; i++) {
                        SerialHierarchicalObjectElement subElement = computedBlocksRoot.ReadObjectElement(string.Format("{0}{1}", RESULTS_FILE_COMPUTEDBLOCK_LABEL, i));
                        if (subElement != null) {
                            var block = ComputedBlock.ReadComputedBlock(subElement);
                            blocks.Add(block);
                        }
                    }
                    ComputedBlocks = new ComputedBlockCollection(blocks);
                }
                documentWithMetadata.endLoad();
            }
        }

        /// <summary>
        /// Reads the layout WriteKinematicsResults produces: a count of blockinfo entries followed
        /// by an optional stats element.
        /// </summary>
        void ReadKinematicsResults(string filePath) {
            using (Stream stream = File.Open(filePath, FileMode.Open)) {
                string tag;
                SerialHierarchicalDocumentWithMetadata documentWithMetadata = new SerialHierarchicalDocumentWithMetadata();
                SerialHierarchicalObjectElement root = documentWithMetadata.beginLoad(stream, RESULTS_FILE_ROOT_LABEL, out tag);

                bool kinematicRetrieved = false;

                var blocksRoot = root.ReadObjectElement(RESULTS_FILE_BLOCKS_LABEL);
                if (blocksRoot != null) {
                    var numBlocks = blocksRoot.ReadInt32();
                    for (int i = 0; i < numBlocks; i++) {
                        var blockResultsElement = blocksRoot.ReadObjectElement(string.Format("{0}{1}", RESULTS_FILE_BLOCKS_BLOCK_LABEL, i));
                        if (blockResultsElement != null) {
                            var block = BlockResultsIO.ReadBlockResults(blockResultsElement);

                            // A null entry aborts the whole read; blocks updated before it keep
                            // their new results while the flag is cleared.
                            if(block == null) {
                                this.KinematicEngineResultsAvailable = false;
                                throw(new Exception("Computed Block is null"));
                            }

                            // Results whose block ID is not in ComputedBlocks are dropped.
                            if(ComputedBlocks.TryGetValue(block.BlockID, out var computedBlock)){
                                computedBlock.UpdateKinematicBlockResults(block);

                                if(computedBlock.KinematicBlockResults != null){
                                    // double.MaxValue counts as no computed factor of safety; for
                                    // example, blocks with 1.2, MaxValue and MaxValue give true,
                                    // while all MaxValue gives false.
                                    kinematicRetrieved |= computedBlock.KinematicBlockResults.FactorOfSafety != double.MaxValue;
                                }
                            }
                        }
                    }
                }

                KinematicEngineResultsAvailable = kinematicRetrieved;

                var stat = root.ReadObjectElement(RESULTS_FILE_STATS_LABEL);
                if(stat != null){
                    StatisticalBlockResults = BlockKinematicEngine.Statistics.StatisticalResults.IO.Read(stat);

                    // Statistics go to every ComputedBlock, not only to the blocks that had
                    // entries above.
                    foreach(ComputedBlock block in ComputedBlocks) block.UpdateStats(StatisticalBlockResults);
                }

                documentWithMetadata.endLoad();
            }
        }



        /// <summary>
        /// Builds one ComputedBlock per definition, in BlockDefs order, calling the factory once
        /// with each definition's ID; BlockDefs must not be null.
        /// </summary>
        void SetUpBlockCollection(ComputedBlock.ComputedBlockFactory blockFactory) {
            var blocks = new List<ComputedBlock>(BlockDefs.Count);
            foreach (var blockDef in BlockDefs) {
                var newBlock = blockFactory.BuildNextBlock(blockDef.BlockID);
                newBlock.UpdateBlockDef(blockDef);
                blocks.Add(newBlock);
            }

            ComputedBlocks = new ComputedBlockCollection(blocks);
        }

        /// <summary>
        /// Write failures propagate to the caller, and a partially written file may remain on disk.
        /// </summary>
        void WriteBlocks(string filePath) {
            try {
                using (Stream stream = File.Open(filePath, FileMode.Create)) {
                    string tag;
                    SerialHierarchicalDocumentWithMetadata documentWithMetadata = new SerialHierarchicalDocumentWithMetadata();
                    documentWithMetadata.addVersionMetadata(PersisterConstants.RALTEVIO_SOLVETORRESULT_VERSION_LABEL, PersisterConstants.RALTEVIO_SOLVETORRESULT_VERSION, "F3");
                    SerialHierarchicalObjectElement root = documentWithMetadata.beginSave(stream, RESULTS_FILE_ROOT_LABEL, out tag);

                    SerialHierarchicalObjectElement computedBlocksRoot = root.beginWriteNewObject(RESULTS_FILE_BLOCKS_LABEL);

                    // The count goes first so that ReadBlocks knows how many indexed entries to
                    // look for.
                    computedBlocksRoot.Write(ComputedBlocks.Count);
                    for (int i = 0; i < ComputedBlocks.Count; i++) {
                        SerialHierarchicalObjectElement subElement = computedBlocksRoot.beginWriteNewObject(string.Format("{0}{1}", RESULTS_FILE_COMPUTEDBLOCK_LABEL, i));
                        var block = ComputedBlocks[i];
                        ComputedBlock.WriteComputedBlock(block, subElement);
                        computedBlocksRoot.endWriteNewObject();
                    }

                    root.endWriteNewObject();
                    documentWithMetadata.endSave();
                }
            } catch (Exception) {
                throw;
            }
        }

        void WriteKinematicsResults(string filePath) {
            try {
                using (Stream stream = File.Open(filePath, FileMode.Create)) {
                    String tag;
                    SerialHierarchicalDocumentWithMetadata documentWithMetadata = new SerialHierarchicalDocumentWithMetadata();
                    documentWithMetadata.addVersionMetadata(PersisterConstants.RALTEVIO_SOLVETORRESULT_VERSION_LABEL, PersisterConstants.RALTEVIO_SOLVETORRESULT_VERSION, "F3");
                    SerialHierarchicalObjectElement root = documentWithMetadata.beginSave(stream, RESULTS_FILE_ROOT_LABEL, out tag);

                    SerialHierarchicalObjectElement blocksRoot = root.beginWriteNewObject(RESULTS_FILE_BLOCKS_LABEL);

                    // Writes, in BlockDefs order, only blocks found both in BlockDefs and in
                    // ComputedBlocks that carry kinematic results; for example, 5 definitions of
                    // which 3 have results give a count of 3 with tags blockinfo0 to blockinfo2.
                    var resultsAvailable = (BlockDefs ?? new List<BlockDefinition>()).Where(def => ComputedBlocks.TryGetValue(def.BlockID, out var _))
                        .Select(def => ComputedBlocks[def.BlockID])
                        .Where(block => block.KinematicBlockResults != null)
                        .ToList();

                    blocksRoot.Write(resultsAvailable.Count);
                    for (int i = 0; i < resultsAvailable.Count; i++) {
                        SerialHierarchicalObjectElement subElement = blocksRoot.beginWriteNewObject(string.Format("{0}{1}", RESULTS_FILE_BLOCKS_BLOCK_LABEL, i));
                        var result = resultsAvailable[i].KinematicBlockResults;
                        BlockResultsIO.WriteBlockResults(result, subElement);
                        blocksRoot.endWriteNewObject();
                    }


                    root.endWriteNewObject();



                    // The stats element is begun on every write; ReadKinematicsResults reads
                    // statistics only when it finds this element.
                    blocksRoot = root.beginWriteNewObject(RESULTS_FILE_STATS_LABEL);

                    BlockKinematicEngine.Statistics.StatisticalResults.IO.Write(StatisticalBlockResults, blocksRoot);

                    root.endWriteNewObject();


                    documentWithMetadata.endSave();
                }
            } catch (Exception) {
                throw;
            }
        }

        /// <summary>
        /// Like WriteBlocks and WriteKinematicsResults, the bolt and water writers let exceptions
        /// propagate to the caller of Write.
        /// </summary>
        void WriteBlockBoltIntersections(string filePath)
        {
            // The bolt serializer writes directly into the root element, with no count or indexed
            // entries around it.
            using (Stream stream = File.Open(filePath, FileMode.Create))
            {
                var document = new SerialHierarchicalDocumentWithMetadata();
                document.addVersionMetadata(PersisterConstants.RALTEVIO_SOLVETORRESULT_VERSION_LABEL, PersisterConstants.RALTEVIO_SOLVETORRESULT_VERSION, "F3");
                var root = document.beginSave(stream, RESULTS_FILE_ROOT_LABEL, out string _);

                KinematicEngine.FileIO.BoltResultsFileIO.WriteBoltResultsTwo(BoltResults, root);

                document.endSave();
            }
        }

        void WriteBlockWaterResults(string filePath)
        {
            using (Stream stream = File.Open(filePath, FileMode.Create))
            {
                var document = new SerialHierarchicalDocumentWithMetadata();
                document.addVersionMetadata(PersisterConstants.RALTEVIO_SOLVETORRESULT_VERSION_LABEL, PersisterConstants.RALTEVIO_SOLVETORRESULT_VERSION, "F3");
                var root = document.beginSave(stream, RESULTS_FILE_ROOT_LABEL, out string _);

                KinematicEngine.FileIO.WaterPressureResultsFileIO.WriteWaterPressureResults(WaterPressureResults, root);

                document.endSave();
            }
        }

        /// <summary>
        /// Reads the layout of WriteBlockBoltIntersections and replaces BoltResults as a whole.
        /// </summary>
        void ReadBlockBoltIntersections(string filePath)
        {
            using (Stream stream = File.Open(filePath, FileMode.Open))
            {
                var document = new SerialHierarchicalDocumentWithMetadata();
                var root = document.beginLoad(stream, RESULTS_FILE_ROOT_LABEL, out string _);

                BoltResults = KinematicEngine.FileIO.BoltResultsFileIO.ReadBoltResultsTwo(root);
                document.endLoad();
            }
        }

        /// <summary>
        /// Unlike the bolt reader, this also copies each block's pressure data into ComputedBlocks,
        /// so it needs that collection loaded.
        /// </summary>
        void ReadBlockWaterResults(string filePath)
        {
            using (Stream stream = File.Open(filePath, FileMode.Open))
            {
                var document = new SerialHierarchicalDocumentWithMetadata();
                var root = document.beginLoad(stream, RESULTS_FILE_ROOT_LABEL, out string _);

                WaterPressureResults = KinematicEngine.FileIO.WaterPressureResultsFileIO.ReadWaterPressureResults(root);

                foreach (var block in ComputedBlocks)
                {
                    if (WaterPressureResults.TryGetBlockWaterPressureData(block.BlockID, out var contour))
                    {
                        ComputedBlocks[block.BlockID].UpdateWaterPressure(contour);
                    }
                }

                document.endLoad();
            }
        }

        void WriteUnitBlocksResults(string filePath, BlockEngineResults blockEngineResults)
        {
            var formatter = new BlockGeneratorFileIO();
            formatter.WriteResults(filePath, blockEngineResults);
        }
        /// <summary>
        /// Public and virtual, so a subclass can change how combined blocks are saved.
        /// </summary>
        public virtual void WriteCombinedBlocksResults(string filePath, List<MegaBlockDefinition> BlockDefs)
        {
            var formatter = new BlockGeneratorFileIO();
            formatter.WriteCombinedBlocksResults(filePath, BlockDefs);
        }
    }
}
