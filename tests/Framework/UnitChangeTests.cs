using RFC;
using RFC.UserDefSupport;
using SolveTor;
using Xunit;

namespace Tests.Framework
{
    public class UnitChangeTests
    {
        class FunctionsProject : GraphProject
        {
            public SolveTorFunctionLibrary Functions { get; } = new SolveTorFunctionLibrary();

            public override FunctionLibrary GetFunctionLibrary() => Functions;
        }

        /// <summary>A change of units (the Settings window's OK) converts the project's user-defined support functions: 0.3048 m, 1 MN → 1 ft, 224.8 kips.</summary>
        [Fact]
        public void UnitChange_ConvertsTheProjectsSupportFunctions()
        {
            var project = new FunctionsProject();
            var function = new UserDefinedSupport();
            function.Points.Add(new UserDefSupportPoints { Displacement = 0.3048, Force = 1 });
            project.Functions.UserDefinedSupportFunctions.Add(function);

            project.ConvertToUnit(new Units { Unit_System = Units.UnitSystem.MN }, new Units { Unit_System = Units.UnitSystem.Kips });

            Assert.Equal(1, function.Points[0].Displacement, 9);
            Assert.Equal(224.809, function.Points[0].Force, 3);
        }
    }
}
