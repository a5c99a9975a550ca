/*
 * Holds the kinematic engine's inputs: geology volumes, groundwater surfaces and pore-pressure
 * grids, seismic, area, line and point loads, support pressures and shotcrete. Each class only
 * stores its constructor arguments in get-only properties. Meshes and lists are kept by reference
 * as passed, so a caller that later changes a list also changes the record. Shotcrete layers and
 * geology volumes refer to their properties and materials by ID strings rather than by object
 * references.
 */
using System.Collections.Generic;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using KinematicEngine.ExternalForces.Supports;

namespace KinematicEngine.Data
{
    public class GeologyVolume
    {
        /// <summary>
        /// Pairs a mesh with the ID of its material, stored as given.
        /// </summary>
        public GeologyVolume(Mesh mesh, string materialID)
        {
            Mesh = mesh;
            MaterialID = materialID;
        }

        public Mesh Mesh { get; }
        public string MaterialID { get; }
    }

    /// <summary>A groundwater surface (piezometric); a water table also ponds on the free faces below it.</summary>
    public class WaterSurface
    {
        /// <summary>
        /// The unit weight is stored per surface, so water surfaces in one model may use different
        /// values.
        /// </summary>
        public WaterSurface(string id, Mesh mesh, double waterUnitWeight, bool isWaterTable)
        {
            ID = id;
            Mesh = mesh;
            WaterUnitWeight = waterUnitWeight;
            IsWaterTable = isWaterTable;
        }

        public string ID { get; }
        public Mesh Mesh { get; }
        public double WaterUnitWeight { get; }
        public bool IsWaterTable { get; }
    }

    /// <summary>What a grid's values are: pore pressure, pressure head, or total head (elevation of the water).</summary>
    public enum ePorePressureType
    {
        Pressure,
        PressureHead,
        /// <summary>
        /// Total head includes elevation, so the same value stands for a different pressure at each
        /// point's height.
        /// </summary>
        TotalHead
    }

    public enum eInterpolationType
    {
        InverseDistance,
        NearestNeighbour
    }

    /// <summary>The plane of a 2D grid: a point's grid coordinates are its (X, Y), (X, Z) or (Y, Z).</summary>
    public enum ePlane2DType
    {
        XY,
        XZ,
        YZ
    }

    /// <summary>
    /// Matches IWaterPressureGrid3D except that Locations are Point2D and Plane2DType says which
    /// two coordinates they are.
    /// </summary>
    public interface IWaterPressureGrid2D
    {
        string ID { get; }
        ePorePressureType PorePressureType { get; }
        double WaterUnitWeight { get; }
        eInterpolationType InterpolationType { get; }
        ePlane2DType Plane2DType { get; }
        IList<Point2D> Locations { get; }
        IList<double> Values { get; }
    }

    public interface IWaterPressureGrid3D
    {
        string ID { get; }
        ePorePressureType PorePressureType { get; }
        double WaterUnitWeight { get; }
        eInterpolationType InterpolationType { get; }
        IList<Point3D> Locations { get; }
        IList<double> Values { get; }
    }

    public class WaterPressureGrid2D : IWaterPressureGrid2D
    {
        /// <summary>
        /// Keeps both lists by reference, with no copy and no check that their lengths agree.
        /// </summary>
        public WaterPressureGrid2D(string id, ePorePressureType porePressureType, double waterUnitWeight, eInterpolationType interpolationType,
            ePlane2DType plane2DType, IList<Point2D> locations, IList<double> values)
        {
            ID = id;
            PorePressureType = porePressureType;
            WaterUnitWeight = waterUnitWeight;
            InterpolationType = interpolationType;
            Plane2DType = plane2DType;
            Locations = locations;
            Values = values;
        }

        public string ID { get; }
        public ePorePressureType PorePressureType { get; }
        public double WaterUnitWeight { get; }
        public eInterpolationType InterpolationType { get; }
        public ePlane2DType Plane2DType { get; }
        public IList<Point2D> Locations { get; }
        public IList<double> Values { get; }
    }

    public class WaterPressureGrid3D : IWaterPressureGrid3D
    {
        /// <summary>
        /// Keeps both lists by reference, with no copy and no check that their lengths agree.
        /// </summary>
        public WaterPressureGrid3D(string id, ePorePressureType porePressureType, double waterUnitWeight, eInterpolationType interpolationType,
            IList<Point3D> locations, IList<double> values)
        {
            ID = id;
            PorePressureType = porePressureType;
            WaterUnitWeight = waterUnitWeight;
            InterpolationType = interpolationType;
            Locations = locations;
            Values = values;
        }

        public string ID { get; }
        public ePorePressureType PorePressureType { get; }
        public double WaterUnitWeight { get; }
        public eInterpolationType InterpolationType { get; }
        public IList<Point3D> Locations { get; }
        public IList<double> Values { get; }
    }

    /// <summary>A pseudo-static seismic load: a coefficient times the block weight.</summary>
    public interface ISeismicLoad
    {
        /// <summary>
        /// The force is Coefficient times the block weight, e.g. 0.1 on a 500 kN block gives 50 kN.
        /// </summary>
        double Coefficient { get; }
    }

    public interface ISeismicLoadDirectionKnown : ISeismicLoad
    {
        Vector3D Direction { get; }
    }

    /// <summary>A seismic load taken along each block's sliding direction (its most critical direction).</summary>
    public interface ISeismicLoadDirectionUnknown : ISeismicLoad
    {
    }

    public class SeismicLoadDirectionKnown : ISeismicLoadDirectionKnown
    {
        /// <summary>
        /// Stores the direction as given; nothing here makes it unit length or checks that it is
        /// nonzero.
        /// </summary>
        public SeismicLoadDirectionKnown(double coefficient, Vector3D direction)
        {
            Coefficient = coefficient;
            Direction = direction;
        }

        public double Coefficient { get; }
        public Vector3D Direction { get; }
    }

    public class SeismicLoadDirectionUnknown : ISeismicLoadDirectionUnknown
    {
        public SeismicLoadDirectionUnknown(double coefficient)
        {
            Coefficient = coefficient;
        }

        public double Coefficient { get; }
    }

    /// <summary>A load on a surface: one traction (force per area) at each vertex of the mesh.</summary>
    public class AreaLoad
    {
        /// <summary>
        /// Both the mesh and the traction list are kept by reference and are not checked against
        /// each other.
        /// </summary>
        public AreaLoad(Mesh mesh, IList<Vector3D> tractions)
        {
            Mesh = mesh;
            Tractions = tractions;
        }

        public Mesh Mesh { get; }
        public IList<Vector3D> Tractions { get; }
    }

    /// <summary>A load along a polyline: one traction (force per length) at each of its points.</summary>
    public class LineLoad
    {
        /// <summary>
        /// Tractions[i] is the traction at Locations[i]; the two lists are stored as passed.
        /// </summary>
        public LineLoad(IList<Point3D> locations, IList<Vector3D> tractions)
        {
            Locations = locations;
            Tractions = tractions;
        }

        public IList<Point3D> Locations { get; }
        public IList<Vector3D> Tractions { get; }
    }

    /// <summary>
    /// A single traction at one location, stored as given.
    /// </summary>
    public class PointLoad
    {
        public PointLoad(Point3D location, Vector3D traction)
        {
            Location = location;
            Traction = traction;
        }

        public Point3D Location { get; }
        public Vector3D Traction { get; }
    }

    /// <summary>A support pressure on a surface: one pressure at each vertex, pushing into the blocks it covers.</summary>
    public class SupportPressure
    {
        /// <summary>
        /// Tractions here are scalar pressures rather than vectors, and ForceApplicationType uses
        /// the same eForceApplication type that bolt properties carry.
        /// </summary>
        public SupportPressure(Mesh mesh, IList<double> tractions, eForceApplication forceApplicationType)
        {
            Mesh = mesh;
            Tractions = tractions;
            ForceApplicationType = forceApplicationType;
        }

        public Mesh Mesh { get; }
        public IList<double> Tractions { get; }
        public eForceApplication ForceApplicationType { get; }
    }

    public class ShotcreteLayer
    {
        /// <summary>
        /// Refers to its ShotcreteProperty by ID string, so several layers can share one property.
        /// </summary>
        public ShotcreteLayer(Mesh mesh, string shotcretePropertyID)
        {
            Mesh = mesh;
            ShotcretePropertyID = shotcretePropertyID;
        }

        public Mesh Mesh { get; }
        public string ShotcretePropertyID { get; }
    }

    public class ShotcreteProperty
    {
        /// <summary>
        /// Thickness, shear strength and unit weight are stored without unit conversion or range
        /// checks.
        /// </summary>
        public ShotcreteProperty(string propertyID, double thickness, double shearStrength, double unitWeight)
        {
            PropertyID = propertyID;
            Thickness = thickness;
            ShearStrength = shearStrength;
            UnitWeight = unitWeight;
        }

        public string PropertyID { get; }
        public double Thickness { get; }
        public double ShearStrength { get; }
        public double UnitWeight { get; }
    }
}
