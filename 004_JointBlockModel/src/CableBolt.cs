/*
 * Defines the cable bolt as a SoilNailBaseBolt variant. It reports CABLE_BOLT as its type and
 * clones itself through the copy constructor. It also sets its own defaults for a newly created
 * bolt.
 */
using static DesignStandards.DesignStandard;
using RFC;


namespace JointBlock_Model
{
    public class CableBolt : SoilNailBaseBolt
    {
        public CableBolt() : base() { }

        public CableBolt(Bolt other) : base()
        {
            copyFrom(other);
        }

        public override BoltType BoltType
        {
            get
            {
                return BoltType.CABLE_BOLT;
            }
        }

        public override Bolt clone()
        {
            return new CableBolt(this);
        }

        public override void restoreDefaultsNew(Units units)
        {
            // Each default is passed through the given Units object rather than stored raw. Shear
            // and compression capacities start disabled.
            this.TensileCapacity = units.convert_force(0.1, 4);
            this.ShearCapacity = units.convert_force(0.01, 4);
            this.CompressionCapacity = units.convert_force(0.0, 4);
            this.PlateCapacity = units.convert_force(0.1, 4);
            this.BondStrength = units.convert_bond_strength(0.34, 4);
            this.MaterialDependent = false;
            this.UseShearCapacity = false;
            this.UseCompressionCapacity = false;
        }
    }
}
