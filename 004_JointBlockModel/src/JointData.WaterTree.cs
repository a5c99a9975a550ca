using RFC;

namespace JointBlock_Model
{
    public partial class JointData
    {
        /// <summary>
        /// Water tab: the pressure method, then the inputs that method uses (a uniform pressure, or the water
        /// surface with its Hu, or the grid). WaterPressureMethod and huType are resetting, so the tree follows them.
        /// </summary>
        public RFCPropertyTree buildWaterTree(IStagedProject proj)
        {
            RFCPropertyTree tree = new RFCPropertyTree(this);
            tree.AddNodeToRoot(nameof(WaterPressureMethod));
            switch (WaterPressureMethod)
            {
                case GroundwaterSettings.JointWaterPressureMethod.UNIFORM:
                    tree.AddNodeToRoot(nameof(WaterPressure));
                    break;
                case GroundwaterSettings.JointWaterPressureMethod.WATER_SURFACES:
                    tree.AddNodeToRoot(nameof(WaterSurfs));
                    tree.AddNodeToRoot(nameof(huType));
                    if (huType == MaterialData.HuType.CUSTOM)
                        tree.AddNodeToRoot(nameof(HuValue));
                    break;
                case GroundwaterSettings.JointWaterPressureMethod.WATER_GRIDS:
                    tree.AddNodeToRoot(nameof(WaterGrids));
                    break;
            }
            return tree;
        }
    }
}
