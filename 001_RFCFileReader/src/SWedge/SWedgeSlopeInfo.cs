/*
 * Slope geometry and material data. SWedgeSlopeInfo owns the slope face and the upper face, each a
 * SWedgePlaneProbabilistic tagged SLOPE or UPPER_SLOPE with its own dip statistics, plus unit
 * weights and tension crack settings.
 */
namespace RFCFileReader.SWedge
{
	public class SWedgeSlopeInfo
	{
		public double m_rock_unit_weight = 0.0;
		public double m_water_unit_weight = 0.0;
		public SlopeData m_slope = default;
		public UpperFaceData m_upper_face = default;
		public bool m_tension_crack = false;
		public eTensionCrackMethod m_tension_crack_method = eTensionCrackMethod.TENSION_CRACK_METHOD_INVALID;
		public double m_tension_crack_distance_from_crest = 0.0;

		public SWedgeSlopeInfo()
		{
			m_slope = new SlopeData();
			m_upper_face = new UpperFaceData();
		}
	}

	public class SlopeData : SWedgePlaneProbabilistic
	{
		public double m_height = 0.0;
		/// <summary>
		/// Filled by SWedgeFileReader from the "slopewidth analysis" and "slope width" keys.
		/// </summary>
		public bool m_length_analysis = false;
		public double m_length = 0.0;
		public bool m_no_overhanging = true;

		public SlopeData() : base(ePlaneID.SLOPE)
		{
		}
	}

	public class UpperFaceData : SWedgePlaneProbabilistic
	{
		/// <summary>
		/// Filled from the "bench analysis" and "bench width" keys.
		/// </summary>
		public bool m_bench_width_analysis = false;
		public double m_bench_width = 0.0;

		public UpperFaceData() : base(ePlaneID.UPPER_SLOPE)
		{
		}
	}
}
