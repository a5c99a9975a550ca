using System.Linq;

namespace RFC
{
    // What the bolt property editor (002) reads of a bolt property.
    public abstract partial class BoltDataLE
    {
        /// <summary>The bolt of the chosen type (its capacities and parameters).</summary>
        public Bolt BoltTypeProps => GetBoltByType(BoltType);

        /// <summary>The user-defined bolt among the ones this property offers (null when it offers none).</summary>
        public UserDefinedBolt GetUserDefinedBolt => DefaultBoltTypes().Select(GetBoltByType).OfType<UserDefinedBolt>().FirstOrDefault();

        /// <summary>The pull-out and stripping parameters of the chosen bolt (an empty tree when it has none).</summary>
        public RFCPropertyTree buildPulloutStrippingTree(IStagedProject proj) =>
            (BoltTypeProps as IPulloutStripping)?.GetPulloutStrippingTree() ?? new RFCPropertyTree(BoltTypeProps);

        /// <summary>The shear parameters of the chosen bolt: whether its shear capacity counts, and the capacity.</summary>
        public RFCPropertyTree buildShearTree(IStagedProject proj)
        {
            Bolt bolt = BoltTypeProps;
            var tree = new RFCPropertyTree(bolt);
            foreach (string name in new[] { "UseShearCapacity", "ShearCapacity" })
                if (bolt?.GetType().GetProperty(name) != null)
                    tree.AddNodeToRoot(name);
            return tree;
        }
    }
}
