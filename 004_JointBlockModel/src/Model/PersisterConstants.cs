namespace JointBlock_Model.Model
{
    /// <summary>
    /// This class provides a central spot to store any constants that relate to the 
    /// serialization/desserialization of a project file or the management of file versions on the
    /// Joint Block side.
    /// </summary>
    public class PersisterConstants
    {

        #region Serialization Keys & Constants

        /// <summary>
        /// Key text and version number are written to project files, so changing either breaks
        /// reading existing files.
        /// </summary>
        public const string JOINTBLOCK_SYNTHETIC_JOINT_PARAMS_VERSION_LABEL = "ROCSLOPE_LINE_PARAMS_VERSION_LABEL";
        public const double JOINTBLOCK_SYNTHETIC_JOINT_PARAMS_VERSION = 1.001;
        public const string JOINTBLOCK_DIPS_IMPORT_DEFAULT_EXT = ".dips8";
        /// <summary>
        /// Filter string in the standard dialog form of description and pattern pairs separated by
        /// bars.
        /// </summary>
        public const string JOINTBLOCK_DIPS_IMPORT_FILTER = "Dips9 results files (*.dipsresults)|*.dipsresults|" +
            "Dips files (*.dip, *.dips6, *.dips7, *.dips8)|*.dip;*.dips6;*.dips7;*.dips8|" +
            "All Files (*.*)|*.*";

        #endregion // Serialization Keys & Constants
    }
}
