/*
 * Defines the Swellex bolt as a SoilNailBaseBolt variant. It reports SWELLEX_BOLT as its type and
 * clones itself through the copy constructor. It also sets its own defaults for a newly created
 * bolt.
 */
using static DesignStandards.DesignStandard;
using RFC;

namespace JointBlock_Model
{
    public class SwellexBolt : SoilNailBaseBolt
    {
        public SwellexBolt() : base() { }

        public SwellexBolt(Bolt other) : base()
        {
            copyFrom(other);
        }

        public override BoltType BoltType
        {
            get
            {
                return BoltType.SWELLEX_BOLT;
            }
        }

        public override Bolt clone()
        {
            return new SwellexBolt(this);
        }

        public override void restoreDefaultsNew(Units units)
        {
            this.TensileCapacity = units.convert_force(0.1, 4);
            this.ShearCapacity = units.convert_force(0.01, 4);
            this.CompressionCapacity = units.convert_force(0.0, 4);
            // Each value goes through the given Units object. Compared with the cable bolt
            // defaults, the plate capacity is lower (0.05 against 0.1) and so is the bond strength
            // (0.12 against 0.34).
            this.PlateCapacity =units.convert_force(0.05, 4);
            this.BondStrength = units.convert_bond_strength(0.12, 4);
            this.MaterialDependent = false;
            this.UseShearCapacity = false;
            this.UseCompressionCapacity = false;
           
        }
    }
}
