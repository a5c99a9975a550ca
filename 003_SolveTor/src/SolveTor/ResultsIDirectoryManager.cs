using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace SolveTor
{
    /// <summary>
    /// Per-file extensions and log names. The two preset sets keep unit-block and combined-block
    /// results side by side in the same stage folders without overwriting each other.
    /// </summary>
    public readonly struct ResultsIoFileNaming
    {
        private ResultsIoFileNaming(
            string blockResultsExtension,
            string kinematicResultsExtension,
            string computedBlocksExtension,
            string boltResultsExtension,
            string waterResultsExtension,
            string kinematicEngineLogFileName,
            string blockEngineLogFileName)
        {
            BlockResultsExtension = blockResultsExtension;
            KinematicResultsExtension = kinematicResultsExtension;
            ComputedBlocksExtension = computedBlocksExtension;
            BoltResultsExtension = boltResultsExtension;
            WaterResultsExtension = waterResultsExtension;
            KinematicEngineLogFileName = kinematicEngineLogFileName;
            BlockEngineLogFileName = blockEngineLogFileName;
        }

        public string BlockResultsExtension { get; }
        public string KinematicResultsExtension { get; }
        public string ComputedBlocksExtension { get; }
        public string BoltResultsExtension { get; }
        public string WaterResultsExtension { get; }
        public string KinematicEngineLogFileName { get; }
        public string BlockEngineLogFileName { get; }
        public static ResultsIoFileNaming UnitBlocks { get; } = new ResultsIoFileNaming(
            blockResultsExtension: "solvetor_blockresults",
            kinematicResultsExtension: "solvetor_results",
            computedBlocksExtension: "solvetor_computedblocks",
            boltResultsExtension: "solvetor_boltresults",
            waterResultsExtension:"solvetor_waterresults",
            kinematicEngineLogFileName: "kinematicengineerrorcodes.txt",
            blockEngineLogFileName: "blockengineerrorcodes.txt"
        );
        public static ResultsIoFileNaming CombinedBlocks { get; } = new ResultsIoFileNaming(
            blockResultsExtension: "solvetor_combinedblocks_blockresults",
            kinematicResultsExtension: "solvetor_combinedblocks_results",
            computedBlocksExtension: "solvetor_combinedblocks_computedblocks",
            boltResultsExtension: "solvetor_combinedblocks_boltresults",
            waterResultsExtension: "solvetor_combinedblocks_waterresults",
            kinematicEngineLogFileName: "combinedblocks_kinematicengineerrorcodes.txt",
            blockEngineLogFileName: "combinedblocks_blockengineerrorcodes.txt"
        );

    }

    public sealed class ResultsIODirectoryManager
    {
        private readonly string rootDir;
        private readonly string mainFileName;
        private readonly ResultsIoFileNaming _naming;

        /// <summary>
        /// Results live in a folder named after the project file, beside it. For example,
        /// C:\p\Tunnel.rt gives \\?\C:\p\Tunnel.
        /// </summary>
        public ResultsIODirectoryManager(string fullProjectFileName, ResultsIoFileNaming naming)
        {
            _naming = naming;
            // The prefix is added before the path is split, so every derived path carries it and
            // avoids the classic path-length limit. The input is expected to be an absolute local
            // path.
            fullProjectFileName = AddLongPathPrefix(fullProjectFileName);
            mainFileName = Path.GetFileNameWithoutExtension(fullProjectFileName);
            this.rootDir = Path.Combine(Path.GetDirectoryName(fullProjectFileName), mainFileName);
        }

        /// <summary>
        /// Clears all results files in the '[FileName]' directory
        /// </summary>
        public void ClearAllResultsFiles()
        {
            if (Directory.Exists(this.rootDir))
            {
                // Deletes recursively, which removes every stage, the error logs and the joint map
                // together.
                Directory.Delete(this.rootDir, true);
            }
        }


        /// <summary>
        /// Returns all valid results Stages that can be found at the results file location. 
        /// </summary>
        public IEnumerable<string> GetAllStages()
        {
            if (Directory.Exists(this.rootDir))
            {
                // Every subfolder is reported as a stage name, whether or not it contains any
                // result files.
                return Directory.EnumerateDirectories(rootDir).Select(x => Path.GetFileName(x));
            }
            return Enumerable.Empty<string>();
        }

        /// <summary>
        /// Returns the results root directory, located in the same directory as the project file '[FileName]'
        /// </summary>
        public string GetResultsRoot()
        {
            return rootDir;
        }

        /// <summary>
        /// Returns the path to the block results file for the stage '[FileName]/[StageName]/[FileName].[BlockResultsExtension]'
        /// </summary>
        public string GetResultsBlocksFilePath(string stageName)
        {
            return GetStagedFileNameWithExtension(stageName, _naming.BlockResultsExtension);
        }

        /// <summary>
        /// Returns the path to the kinematic results file for the stage '[FileName]/[StageName]/[FileName].[KinematicResultsExtension]'
        /// </summary>
        public string GetResultsKinematicsFilePath(string stageName)
        {
            return GetStagedFileNameWithExtension(stageName, _naming.KinematicResultsExtension);
        }

        /// <summary>
        /// Returns the path to the computed blocks file for the stage '[FileName]/[StageName]/[FileName].[ComputedBlocksExtension]'
        /// </summary>
        public string GetComputedBlocksFilePath(string stageName)
        {
            return GetStagedFileNameWithExtension(stageName, _naming.ComputedBlocksExtension);
        }

        /// <summary>
        /// Returns the file path to the log file for the results of ran kinematic results
        /// </summary>
        public string GetKinematicEngineErrorLogFilePath()
        {
            // The log files and the joint map sit directly in the results root, not in a stage
            // folder.
            return Path.Combine(rootDir, _naming.KinematicEngineLogFileName);
        }

        /// <summary>
        /// Returns the file path to the log file for the results of ran blocks
        /// </summary>
        public string GetBlockEngineErrorLogFilePath()
        {
            return Path.Combine(rootDir, _naming.BlockEngineLogFileName);
        }

        /// <summary>
        /// Returns the file path to the bolt intersection results
        /// </summary>
        public string GetBoltResultsFilePath(string stageName)
        {
            return GetStagedFileNameWithExtension(stageName, _naming.BoltResultsExtension);
        }

        /// <summary>
        /// Returns the file path to the water pressure results
        /// </summary>
        public string GetWaterResultsFilePath(string stageName)
        {
            return GetStagedFileNameWithExtension(stageName, _naming.WaterResultsExtension);
        }

        /// <summary>
        /// Returns the name of the file path to the joint map file
        /// </summary>
        public string GetJointMapFilePath()
        {
            return Path.Combine(rootDir, "JointMapping.JointMap");
        }

        string GetStagedFileNameWithExtension(string stageName, string extension)
        {
            // Example: with project Tunnel, stage S1 and extension solvetor_results, the path is
            // <root>\S1\Tunnel.solvetor_results.
            return Path.Combine(rootDir, stageName, Path.GetFileNameWithoutExtension(mainFileName) + "." + extension);
        }

        private static String AddLongPathPrefix(String input) {
            return "\\\\?\\" + input;
        }
    }
}
