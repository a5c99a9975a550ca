/*
 * Enumerations used only by the wedge reader. ePlaneID tags each plane object, eScalingType tags
 * each ScalingData, and eStrengthMethod and eTensionCrackMethod are parsed from the "strength
 * method" and "tension crack method" keys. Where present, the -1 members mark unset values.
 */
namespace RFCFileReader.SWedge
{
	public enum ePlaneID
	{
		JOINT_INVALID = -1,
		JOINT_J1 = 0,
		JOINT_J2 = 1,
		JOINT_BASAL = 2,
		JOINT_TENSION_CRACK = 3,
		SLOPE = 4,
		UPPER_SLOPE = 5
	};

	public enum eScalingType
	{
		SCALING_TRACE_LENGTH_J1 = 0,
		SCALING_TRACE_LENGTH_J2 = 1,
		SCALING_TRACE_LENGTH_BFP = 2,
		SCALING_TRACE_LENGTH_TC = 3,
		SCALING_PERSISTENCE_J1 = 4,
		SCALING_PERSISTENCE_J2 = 5,
		SCALING_PERSISTENCE_BFP = 6,
		SCALING_PERSISTENCE_TC = 7,
		SCALING_WEDGE_VOLUME = 8,
		SCALING_WEDGE_WEIGHT = 9
	};

	public enum eStrengthMethod
	{
		STRENGTH_RANDOM_VARIABLE_INVALID = -1,
		STRENGTH_RANDOM_VARIABLE_PARAMETERS = 0,
		STRENGTH_RANDOM_VARIABLE_STRENGTH = 1
	}

	public enum eTensionCrackMethod
	{
		TENSION_CRACK_METHOD_INVALID = -1,
		TENSION_CRACK_METHOD_MIN_FS = 0,
		TENSION_CRACK_METHOD_SPECIFY_LOCATION = 1
	};
}
