/*
 * UnWedge-specific settings added to the shared base settings and filled by
 * UnWedgeFileReader.ReadProjectSettings.
 */
namespace RFCFileReader.UnWedge
{
    public class UnWedgeProjectSettingsInfo : ProjectSettingsInfo
    {
        /// <summary>
        /// INVALID is -1 and the following members take 0 and 1, so a numeric file value of "1"
        /// parses as PROBABILISTIC.
        /// </summary>
        public enum eAnalysisType
        {
            ANALYSIS_TYPE_INVALID = -1,
            ANALYSIS_TYPE_DETERMINISTIC,
            ANALYSIS_TYPE_PROBABILISTIC
        };

        public enum eAnalysisMode
        {
            ANALYSIS_MODE_INVALID = -1,
            ANALYSIS_MODE_TUNNEL,
            ANALYSIS_MODE_VERTICAL_SHAFT
        };

        public eAnalysisType     m_analysis_type;
        public eAnalysisMode     m_analysis_mode;
        public double            m_rock_unit_weight;
        public double            m_water_unit_weight;
        public bool              m_custom_tunnel_length;
        public double            m_tunnel_length;
        public double            m_tunnel_trend;
        public double            m_tunnel_plunge;
        public UnWedgeProjectSettingsInfo() : base()
        {
            // Only the two enums get an explicit INVALID sentinel; the numeric fields start at 0
            // and m_custom_tunnel_length at false.
            m_analysis_type = eAnalysisType.ANALYSIS_TYPE_INVALID;
            m_analysis_mode = eAnalysisMode.ANALYSIS_MODE_INVALID;
        }
    }
}
