/*
 * Holds the constant labels, file-format version numbers, file extensions and fixed file names
 * used when the solver's project, display and result files are written and read. The class extends
 * RFCPersisterConstants, so these values sit beside the inherited ones and can be reached through
 * the same type. Each version number has a matching label constant that names it in a file's
 * metadata.
 */
using System.Linq;
using RFC;

namespace SolveTor
{
    /// <summary>
    /// File formatting/type constants.
    /// </summary>
    public class PersisterConstants : RFCPersisterConstants
    {
        #region Public Fields

        public const string SOLVETOR_ASSEMBLY_VERSION_LABEL = "SOLVETOR_ASSEMBLY_VERSION";

        /// <summary>
        /// Version number for the main solver file, stored under SOLVETOR_FILE_VERSION_LABEL.
        /// </summary>
        public const double SOLVETOR_FILE_VERSION = 1.001;

        public const string SOLVETOR_FILE_VERSION_LABEL = "SOLVETOR_FILE_VERSION";

        public const string SOLVETOR_ZIP_EXTENSION = "solvetor";

        /// <summary>
        /// The project extension is a separate value from SOLVETOR_ZIP_EXTENSION, so the two file
        /// types are told apart by extension.
        /// </summary>
        public const string SOLVETOR_PROJECT_EXTENSION = "alrorio";
        public const string SOLVETOR_GEOM_EXTENSION = "solvetor_geom";

        public const string SOLVETOR_DISPLAY_FILE_VERSION_LABEL = "SOLVETOR_DISPLAY_FILE_VERSION";

        public const double SOLVETOR_DISPLAY_FILE_VERSION = 1.0;

        public const string SOLVETOR_DISPLAY_OPTIONS = "solvetor_display";

        public const string SOLVETOR_ENGINE_LOG_FILE = "engine.log";

        public const string SOLVETOR_ENGINE_CRC_FILE = "engine.crc";

        public const string SOLVETOR_ENGINE_ERR_FILE = "engine.err";

        public const string SOLVETOR_COMPUTE_HELPER_EXTENSION = "solvetor_comphelper";

        public const string SOLVETOR_COMPUTE_CRC_EXTENSION = "solvetor_compute.crc";

        public const string RALTEVIO_SOLVETORRESULT_VERSION_LABEL = "SOLVETOR_RESULT_VERSION";

        /// <summary>
        /// ResultsNode.cs writes this under RALTEVIO_SOLVETORRESULT_VERSION_LABEL with the format
        /// "F3", which keeps all three decimals of 1.001. It is written in both the joint map file
        /// and the .Geom result file.
        /// </summary>
        public const double RALTEVIO_SOLVETORRESULT_VERSION = 1.001;

        /// <summary>
        /// Extension for the Eyeshot Entities saved from SolveTor when writing a .Geom file.
        /// </summary>
        public const string RALTEVIO_SOLVETORRESULT_GEOM_OBJECT_EXTENSION = "solvetorresobj";

        /// <summary>
        /// Extensions and log file names for unit-block results.
        /// </summary>
        public const string SOLVETOR_KINEMATIC_RESULTS_EXTENSION = "solvetor_results";
        public const string SOLVETOR_COMPUTED_BLOCKS_EXTENSION = "solvetor_computedblocks";
        public const string SOLVETOR_BLOCK_RESULTS_EXTENSION = "solvetor_blockresults";
        public const string SOLVETOR_BOLTRESULTS = "solvetor_boltresults";
        public const string SOLVETOR_WATERRESULTS = "solvetor_waterresults";
        public const string SOLVETOR_KINEMATIC_ENGINE_LOG_FILE = "kinematicengineerrorcodes.txt";
        public const string SOLVETOR_BLOCK_ENGINE_LOG_FILE = "blockengineerrorcodes.txt";

        /// <summary>
        /// This label's text is the same as the constant's own name, as is the shotcrete label
        /// below.
        /// </summary>
        public const string SOLVETOR_SUPPORT_PRESSURE_VERSION_LABEL = "SOLVETOR_SUPPORT_PRESSURE_VERSION_LABEL";

        public const double SOLVETOR_SUPPORT_PRESSURE_VERSION = 1;

        public const string SOLVETOR_SHOTCRETE_VERSION_LABEL = "SOLVETOR_SHOTCRETE_VERSION_LABEL";

        public const double SOLVETOR_SHOTCRETE_VERSION = 1;

        /// <summary>
        /// These entries mirror the unit-block names above, each with "combinedblocks" added, so
        /// the two result sets never share a file name.
        /// </summary>
        public const string SOLVETOR_COMBINED_KINEMATIC_RESULTS_EXTENSION = "solvetor_combinedblocks_results";
        public const string SOLVETOR_COMBINED_COMPUTED_BLOCKS_EXTENSION = "solvetor_combinedblocks_computedblocks";
        public const string SOLVETOR_COMBINED_BLOCK_RESULTS_EXTENSION = "solvetor_combinedblocks_blockresults";
        public const string SOLVETOR_COMBINED_BOLTRESULTS = "solvetor_combinedblocks_boltresults";
        public const string SOLVETOR_COMBINED_WATERRESULTS = "solvetor_combinedblocks_waterresults";
        public const string SOLVETOR_COMBINED_KINEMATIC_ENGINE_LOG_FILE = "combinedblocks_kinematicengineerrorcodes.txt";
        public const string SOLVETOR_COMBINED_BLOCK_ENGINE_LOG_FILE = "combinedblocks_blockengineerrorcodes.txt";

        public const string SOLVETOR_PROJECT_SETTINGS_DEFAULTS_FILENAME = "SolveTorProjectSettingsDefaults.txt";
        #endregion Public Fields

    }


}
