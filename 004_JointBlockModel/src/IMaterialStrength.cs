using RFC;
using static JointBlock_Model.GroundwaterSettings;


namespace JointBlock_Model
{ 
    /// <summary>
    /// IMaterialStrength is an interface that defines the properties of the materials
    /// </summary>
    public interface IMaterialStrength
    {
        /// <summary>
        /// id of the rock type
        /// </summary>
        string ID { get; }

        /// <summary>
        /// Unit weight of the rock type
        /// </summary>
        double UnitWeight { get; }


        /// <summary>
        /// Determines the method of computing the pore fluid pressure of the material
        /// </summary>
        GroundwaterMethod groundwaterMethod { get; }

    
        /// <summary>
        /// The ru value of the material
        /// </summary>
        double RuValue { get; }



        /// <summary>
        /// the Hu value of the material
        /// </summary>
        double HuValue { get; }

        /// <summary>
        /// Water surface ID from the phreatic water surface library
        /// </summary>
        string WaterSurfaceID { get; }

        /// <summary>
        /// Water grid material ID from the water grid library
        /// </summary>
        string WaterGridID { get; }

    }
}
