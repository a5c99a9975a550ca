/*
 * Enumerations shared by the reader for orientation method, shear strength model, statistical
 * distribution, unit type and unit system. Each one has a -1 invalid member, which the wedge
 * reader uses as the starting value of its fields and out parameters.
 */
namespace RFCFileReader
{
	public enum eOrientationMethod
	{
		ORIENTATION_METHOD_INVALID = -1,
		ORIENTATION_METHOD_DIP_DIPDIRECTION = 0,
		ORIENTATION_METHOD_FISHER_DISTRIBUTION = 1
	};

	public enum eShearStrengthType
	{
		SHEAR_INVALID = -1,
		SHEAR_MOHR_COULOMB = 0,
		SHEAR_BARTON_BANDIS = 1,
		SHEAR_POWER_CURVE = 2,
		SHEAR_HOEK_BROWN = 3,
		SHEAR_GHOEK_BROWN = 4
	};

	/// <summary>
	/// Members start at 1, so 0 is not a named distribution.
	/// </summary>
	public enum eStatisticalDistribution
	{
		DISTRIBUTION_INVALID = -1,
		DISTRIBUTION_NONE = 1,
		DISTRIBUTION_NORMAL = 2,
		DISTRIBUTION_UNIFORM = 3,
		DISTRIBUTION_TRIANGULAR = 4,
		DISTRIBUTION_BETA = 5,
		DISTRIBUTION_EXPONENTIAL = 6,
		DISTRIBUTION_LOGNORMAL = 7,
		DISTRIBUTION_GAMMA = 8
	};

	public enum eUnitType
	{
		UNIT_TYPE_INVALID = -1,
		UNIT_TYPE_METRIC_TONNES = 1,
		UNIT_TYPE_METRIC_MPA = 2,
		UNIT_TYPE_IMPERIAL_TONS = 3,
		UNIT_TYPE_IMPERIAL_KSF = 4,
		UNIT_TYPE_IMPERIAL_KSI = 5,
		UNIT_TYPE_IMPERIAL_PSF = 6,
		UNIT_TYPE_IMPERIAL_PSI = 7,
		UNIT_TYPE_METRIC_KPA = 8
	};

	public enum eUnits
	{
		UNITS_INVALID = -1,
		UNITS_IMPERIAL = 0,
		UNITS_METRIC = 1
	};
}
