/*
 * Adds the analysis type and two flags to the shared project settings. ANALYSIS_TYPE_PROBABILISTIC
 * is the value that turns on statistical input in SWedgeFileReader.
 */
namespace RFCFileReader.SWedge
{
	public class SWedgeProjectSettingsInfo : ProjectSettingsInfo
	{
		public enum eAnalysisType
		{
			ANALYSIS_TYPE_INVALID = -1,
			ANALYSIS_TYPE_DETERMINISTIC = 1,
			ANALYSIS_TYPE_PROBABILISTIC = 2,
			ANALYSIS_TYPE_COMBINATIONS = 3
		};
		public eAnalysisType m_analysis_type = SWedgeProjectSettingsInfo.eAnalysisType.ANALYSIS_TYPE_INVALID;
		public bool m_basal_failure_plane = false;
		public bool m_socket_wedges = false;
	}
}
