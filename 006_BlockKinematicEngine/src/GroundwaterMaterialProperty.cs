/*
 * A material property that adds a water surface ID, a water pressure grid ID and an Hu value to
 * the Ru-based groundwater settings. Unit weight, groundwater method, Ru value and an optional
 * statistics handler go to the base class.
 */
using KinematicEngine;
using KinematicEngine.Data;
using KinematicEngine.Statistics;


namespace BlockKinematicEngine
{
    public class GroundwaterMaterialProperty : RuMaterialProperty
    {
        public GroundwaterMaterialProperty(string propertyID, double unitWeight, eGroundwaterMethod groundwaterMethod, double ruValue, string waterSurfaceID, string waterGridID,double hu, StatsMapHandler statsMapHandler = null)
            : base(propertyID, unitWeight, groundwaterMethod, ruValue, statsMapHandler)
        {

            WaterSurfaceID = waterSurfaceID;
            WaterGridID = waterGridID;
            Hu = hu;
        }
        /// <summary>
        /// Copies every value except the statistics handler, so the copy always has a null
        /// statsMapHandler.
        /// </summary>
        public GroundwaterMaterialProperty(GroundwaterMaterialProperty materialProperty) : this(materialProperty.PropertyID, materialProperty.UnitWeight, materialProperty.GroundwaterMethod,
            materialProperty.RuValue, materialProperty.WaterSurfaceID, materialProperty.WaterGridID, materialProperty.Hu)
        {
        }
        public string WaterSurfaceID { get; }
        public string WaterGridID { get; }
        public double Hu { get; }
    }

    
}
