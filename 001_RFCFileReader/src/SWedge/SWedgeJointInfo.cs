/*
 * Data holders for the wedge's planes. JointData and TensionCrackData derive from
 * SWedgePlaneProbabilistic, whose constructor tags the plane with an ePlaneID and creates its dip
 * and dip-direction StatsVar objects. SWedgeJointInfo builds every plane object up front so that
 * the reader's out arguments can write into nested fields. SWedgePlaneCombinations keeps a list of
 * fixed dip and dip-direction pairs for one plane.
 */
using System.Collections.Generic;

namespace RFCFileReader.SWedge
{
	/// <summary>
	/// The reader writes into m_j1.m_dip.m_mean and similar paths, so all five objects must exist
	/// before any value is read.
	/// </summary>
	public class SWedgeJointInfo
	{
		public JointData m_j1 = default;
		public JointData m_j2 = default;
		public JointData m_bfp = default;
		public TensionCrackData m_tc = default;
		public JointCombinationsData m_joint_combinations = default;

		public SWedgeJointInfo()
		{
			m_j1 = new JointData(ePlaneID.JOINT_J1);
			m_j2 = new JointData(ePlaneID.JOINT_J2);
			m_bfp = new JointData(ePlaneID.JOINT_BASAL);
			m_tc = new TensionCrackData();
			m_joint_combinations = new JointCombinationsData();
		}
	}

	/// <summary>
	/// Tagged JOINT_TENSION_CRACK by its constructor. It carries no shear strength, so the reader
	/// fills only its orientation data.
	/// </summary>
	public class TensionCrackData : SWedgePlaneProbabilistic
	{
		public bool m_tension_crack = false;
		public eTensionCrackMethod m_tension_crack_method = eTensionCrackMethod.TENSION_CRACK_METHOD_INVALID;
		public double m_tension_crack_distance_from_crest = 0.0;
		public StatsVarFisher m_fisher = default;
		public TensionCrackData() : base(ePlaneID.JOINT_TENSION_CRACK)
		{
			m_fisher = new StatsVarFisher();
		}
	}

	public class SWedgePlaneProbabilistic
	{
		public ePlaneID m_plane_id = ePlaneID.JOINT_INVALID;
		public StatsVar m_dip = default;
		public StatsVar m_dip_direction = default;
		public eOrientationMethod m_orientation_method = eOrientationMethod.ORIENTATION_METHOD_INVALID;

		public SWedgePlaneProbabilistic(ePlaneID plane_id)
		{
			m_plane_id = plane_id;
			m_dip = new StatsVar();
			m_dip_direction = new StatsVar();
		}
	}

	public class SWedgePlaneDeterministic
	{
		public double m_dip = 0.0;
		public double m_dip_direction = 0.0;
	}

	public class SWedgePlaneCombinations
	{
		public ePlaneID m_plane_id = ePlaneID.JOINT_INVALID;
		public List<SWedgePlaneDeterministic> m_joints = default;

		public SWedgePlaneCombinations(ePlaneID plane_id)
		{
			m_plane_id = plane_id;
			m_joints = new List<SWedgePlaneDeterministic>();
		}
	}

	/// <summary>
	/// Holds all three strength model objects at once. m_shear_strength_type records which one the
	/// reader filled, and the others keep their constructed state.
	/// </summary>
	public class JointData : SWedgePlaneProbabilistic
	{
		public eShearStrengthType m_shear_strength_type = eShearStrengthType.SHEAR_INVALID;
		public MohrCoulomb m_shear_strength_mc = default;
		public BartonBandis m_shear_strength_bb = default;
		public PowerCurve m_shear_strength_pc = default;
		public eStrengthMethod m_strength_method = eStrengthMethod.STRENGTH_RANDOM_VARIABLE_INVALID;
		public eStatisticalDistribution m_strength_distribution = eStatisticalDistribution.DISTRIBUTION_INVALID;
		public double m_coeff_variation = 0.0;
		public StatsVar m_waviness = default;
		public StatsVarFisher m_fisher = default;

		public JointData(ePlaneID plane_id) : base(plane_id)
		{
			m_shear_strength_mc = new MohrCoulomb();
			m_shear_strength_bb = new BartonBandis();
			m_shear_strength_pc = new PowerCurve();
			m_waviness = new StatsVar();
			m_fisher = new StatsVarFisher();
		}
	}

	/// <summary>
	/// Holds one combinations list for each of J1, J2 and the basal plane; the tension crack has
	/// none.
	/// </summary>
	public class JointCombinationsData
	{
		public bool m_use_joint_sets = false;
		public SWedgePlaneCombinations m_j1 = default;
		public SWedgePlaneCombinations m_j2 = default;
		public SWedgePlaneCombinations m_bfp = default;

		public JointCombinationsData()
		{
			m_j1 = new SWedgePlaneCombinations(ePlaneID.JOINT_J1);
			m_j2 = new SWedgePlaneCombinations(ePlaneID.JOINT_J2);
			m_bfp = new SWedgePlaneCombinations(ePlaneID.JOINT_BASAL);
		}
	}
}
