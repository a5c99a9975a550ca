/*
 * Holds a joint's water pressure settings: the method used, a constant pressure, the water surface
 * and grid IDs, and an Hu value.
 */
using KinematicEngine;
using KinematicEngine.Statistics;

namespace BlockKinematicEngine
{
    public class JointWaterPressure : IJointWaterPressure
    {
        public JointWaterPressure(eWaterPressureMethod waterPressureMethod, double constantPressure, string waterSurfaceID, string waterGridID,double hu)
        {
            WaterPressureMethod = waterPressureMethod;
            ConstantWaterPressure = constantPressure;
            WaterSurfaceID = waterSurfaceID;
            WaterGridID = waterGridID;
            Hu = hu;
        }

        public eWaterPressureMethod WaterPressureMethod { get; }
        /// <summary>
        /// This is the only property with a setter, so the constant pressure can change after
        /// construction while every other setting is fixed.
        /// </summary>
        public double ConstantWaterPressure { get; set; }
        public string WaterSurfaceID { get; }
        public string WaterGridID { get; }
        public double Hu { get; }
    }
}
