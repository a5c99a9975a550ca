/*
 * A SoilNailBaseBolt that adds only its bolt type, cloning and its own default values; storage,
 * XML, unit conversion and trees all come from the base class.
 */
using RFC;

namespace JointBlock_Model
{
	/// <summary>
	/// Model for a split set
	/// </summary>
	public class SplitSet : SoilNailBaseBolt
	{
		public SplitSet() : base()
		{
		}


		public SplitSet(Bolt other)
		{
			copyFrom(other);
		}


		public override BoltType BoltType => BoltType.SPLIT_SET;

		public override Bolt clone()
		{
			return new SplitSet(this);
		}


		/// <summary>
		/// Both flags start off, so a fresh split set hides its shear and compression capacities in
		/// the general tree.
		/// </summary>
		public override void restoreDefaultsNew(Units units)
		{
			TensileCapacity = units.convert_force(0.1, 4);
			ShearCapacity = units.convert_force(0.01, 4);
			CompressionCapacity = units.convert_force(0.0, 4);
			PlateCapacity = units.convert_force(0.05, 4);
			BondStrength = units.convert_bond_strength(0.03, 4);
			MaterialDependent = false;
			UseShearCapacity = false;
			UseCompressionCapacity = false;
		}
	}
}
