/*
 * Scaling settings for ten wedge quantities: trace length and persistence for each of J1, J2, the
 * basal plane and the tension crack, plus wedge volume and weight. SWedgeScalingInfo creates one
 * ScalingData per field, each tagged with its type, unscaled and holding zero values.
 */
namespace RFCFileReader.SWedge
{
	public class ScalingData
	{
		/// <summary>
		/// Always replaced by the constructor argument.
		/// </summary>
		public eScalingType m_scaling_type = eScalingType.SCALING_TRACE_LENGTH_J1;
		public bool m_scaled = false;
		public double m_current_value = 0.0;
		public double m_scaling_value = 0.0;

		public ScalingData(eScalingType scaling_type)
		{
			m_scaling_type = scaling_type;
		}
	}

	public class SWedgeScalingInfo
	{
		public ScalingData m_j1_trace = default;
		public ScalingData m_j2_trace = default;
		public ScalingData m_bfp_trace = default;
		public ScalingData m_tc_trace = default;
		public ScalingData m_j1_persistence = default;
		public ScalingData m_j2_persistence = default;
		public ScalingData m_bfp_persistence = default;
		public ScalingData m_tc_persistence = default;
		public ScalingData m_wedge_volume = default;
		public ScalingData m_wedge_weight = default;

		/// <summary>
		/// Each eScalingType member is used by exactly one field here.
		/// </summary>
		public SWedgeScalingInfo()
		{
			m_j1_trace = new ScalingData(eScalingType.SCALING_TRACE_LENGTH_J1);
			m_j2_trace = new ScalingData(eScalingType.SCALING_TRACE_LENGTH_J2);
			m_bfp_trace = new ScalingData(eScalingType.SCALING_TRACE_LENGTH_BFP);
			m_tc_trace = new ScalingData(eScalingType.SCALING_TRACE_LENGTH_TC);
			m_j1_persistence = new ScalingData(eScalingType.SCALING_PERSISTENCE_J1);
			m_j2_persistence = new ScalingData(eScalingType.SCALING_PERSISTENCE_J2);
			m_bfp_persistence = new ScalingData(eScalingType.SCALING_PERSISTENCE_BFP);
			m_tc_persistence = new ScalingData(eScalingType.SCALING_PERSISTENCE_TC);
			m_wedge_volume = new ScalingData(eScalingType.SCALING_WEDGE_VOLUME);
			m_wedge_weight = new ScalingData(eScalingType.SCALING_WEDGE_WEIGHT);
		}
	}
}
