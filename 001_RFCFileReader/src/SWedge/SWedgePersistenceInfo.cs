/*
 * Maps fixed phrases to joint persistence enums and holds persistence data. Each nested enum comes
 * with a static TryParse that matches case-sensitive phrases and returns false with the -1 member
 * for any other text. SWedgeFileReader's Item overloads call these methods. PersistenceData
 * extends StatsVar with a plane tag and a usage flag.
 */
namespace RFCFileReader.SWedge
{
	public class PersistenceJointHeight
	{
		public enum ePersistenceJointHeight
		{
			JOINT_HEIGHT_INVALID = -1,
			JOINT_HEIGHT_UNIFORM_HEIGHT = 0,
			JOINT_HEIGHT_MAXIMUM_HEIGHT = 1,
			JOINT_HEIGHT_PERSISTENCE_HEIGHT = 2
		};

		/// <summary>
		/// For example, "maximum height" gives JOINT_HEIGHT_MAXIMUM_HEIGHT and true, while "Maximum
		/// Height" gives JOINT_HEIGHT_INVALID and false.
		/// </summary>
		public static bool TryParse(string s, out ePersistenceJointHeight joint_height)
		{
			joint_height = ePersistenceJointHeight.JOINT_HEIGHT_INVALID;
			switch (s)
			{
				case "uniform height":
					{
						joint_height = ePersistenceJointHeight.JOINT_HEIGHT_UNIFORM_HEIGHT;
						return true;
					}
				case "maximum height":
					{
						joint_height = ePersistenceJointHeight.JOINT_HEIGHT_MAXIMUM_HEIGHT;
						return true;
					}
				case "persistence height":
					{
						joint_height = ePersistenceJointHeight.JOINT_HEIGHT_PERSISTENCE_HEIGHT;
						return true;
					}
			}
			return false;
		}
	}

	public class PersistenceJointLength
	{
		public enum ePersistenceJointLength
		{
			SPATIAL_INVALID = -1,
			SPATIAL_PERSISTENCE = 0,
			SPATIAL_TRACE_LENGTH = 1
		};
		public static bool TryParse(string s, out ePersistenceJointLength joint_length)
		{
			joint_length = ePersistenceJointLength.SPATIAL_INVALID;
			switch (s)
			{
				case "persistence":
					{
						joint_length = ePersistenceJointLength.SPATIAL_PERSISTENCE;
						return true;
					}
				case "trace length":
					{
						joint_length = ePersistenceJointLength.SPATIAL_TRACE_LENGTH;
						return true;
					}
			}
			return false;
		}
	}

	public class PersistenceData : StatsVar
	{
		public ePlaneID m_plane_id = ePlaneID.JOINT_INVALID;
		public bool m_using = false;
		public PersistenceData(ePlaneID plane_id)
		{
			m_plane_id = plane_id;
		}
	}

	/// <summary>
	/// No constructor creates the three PersistenceData fields, so they stay null until assigned.
	/// </summary>
	public class SWedgePersistenceInfo
	{
		public PersistenceJointHeight.ePersistenceJointHeight m_joint_height = PersistenceJointHeight.ePersistenceJointHeight.JOINT_HEIGHT_INVALID;
		public PersistenceJointLength.ePersistenceJointLength m_joint_length = PersistenceJointLength.ePersistenceJointLength.SPATIAL_INVALID;
		public PersistenceData m_j1 = default;
		public PersistenceData m_j2 = default;
		public PersistenceData m_bfp = default;
	}
}
