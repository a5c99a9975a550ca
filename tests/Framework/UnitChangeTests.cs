using devDept.Geometry;
using RFC;
using RFC.UserDefSupport;
using SolveTor;
using Xunit;

namespace Tests.Framework
{
    public class UnitChangeTests
    {
        static readonly Units MN = new Units { Unit_System = Units.UnitSystem.MN }, Kips = new Units { Unit_System = Units.UnitSystem.Kips };

        /// <summary>A change of units (the Settings window's OK) converts the project's user-defined support functions: 0.3048 m, 1 MN → 1 ft, 224.8 kips.</summary>
        [Fact]
        public void UnitChange_ConvertsTheProjectsSupportFunctions()
        {
            var functions = new SolveTorFunctionLibrary();
            var function = new UserDefinedSupport();
            function.Points.Add(new UserDefSupportPoints { Displacement = 0.3048, Force = 1 });
            functions.UserDefinedSupportFunctions.Add(function);

            functions.ConvertToUnit(MN, Kips);

            Assert.Equal(1, function.Points[0].Displacement, 9);
            Assert.Equal(224.809, function.Points[0].Force, 3);
        }

        /// <summary>
        /// A change of units converts a load's magnitudes as the load's property converts them on faces (the property, which picks
        /// the kind by where the load acts, and CAD3DProject's loop over the loads can't load under Mono): 0.1 MPa → 2.0885 ksf (a uniform load and its points; an elevation load's top, points and interpolated
        /// magnitudes), 0.01 MN/m³ → 0.0637 kips/ft³ (the elevation load's change per unit length).
        /// </summary>
        [Fact]
        public void UnitChange_ConvertsTheLoadsMagnitudes()
        {
            var uniform = new UniformLoad { Magnitude = 0.1, Points = { new LoadPoint(new Point3D(0, 0, 4), 0.1) } };
            var elevation = new ElevationLoad { TopElevationMagnitude = 0.1, DeltaElevationPerUnitLength = 0.01, Points = { new LoadPoint(new Point3D(0, 0, 4), 0.1) } };
            elevation.interpolated[new Point3D(0, 0, 0)] = 0.1;

            uniform.ConvertToUnit(MN, Kips, Unit.UnitType.LOAD);
            elevation.ConvertToUnit(MN, Kips, Unit.UnitType.LOAD, Unit.UnitType.UNIT_WEIGHT);

            Assert.Equal(2.0885, uniform.Magnitude, 4);
            Assert.Equal(2.0885, uniform.Points[0].Magnitude, 4);
            Assert.Equal(2.0885, elevation.TopElevationMagnitude, 4);
            Assert.Equal(2.0885, elevation.Points[0].Magnitude, 4);
            Assert.Equal(2.0885, elevation.interpolated[new Point3D(0, 0, 0)], 4);
            Assert.Equal(0.0637, elevation.DeltaElevationPerUnitLength, 4);
        }
    }
}
