using System.Linq;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using RFC;
using Xunit;

namespace Framework.Tests
{
    /// <summary>What the property dialogs, the load and bolt wizards and the stage editor hand to the project.</summary>
    public class PropertyWizardStageTests
    {
        class Project : CAD3DProject
        {
            public Project() : base("p", true, null, "p")
            {
                _geomGraph = new CAD3DGraph(this);
                foreach (string name in new[] { "Stage 1", "Stage 2", "Stage 3" })
                    addStage(new Stage(name));
            }

            public override FunctionLibrary GetFunctionLibrary() => null;
        }

        /// <summary>A property that loads under Mono (004's property classes don't): it overrides nothing.</summary>
        class Property : PropertyData
        {
            public Property(string name) : base("Property", null) { Name = name; }
        }

        /// <summary>The property dialogs' "Update / Add": a property of a known ID is updated in place, a new one enters the library.</summary>
        [Fact]
        public void UpdatePropertyDataAddsANewPropertyAndUpdatesAnExistingOne()
        {
            var project = new Project();
            var held = new Property("A");
            Assert.True(project.AddPropertyData(held));
            var edited = (Property)held.Clone();
            edited.Name = "A edited";
            var added = new Property("B");

            Assert.True(project.UpdatePropertyData(edited));
            Assert.True(project.UpdatePropertyData(added));
            Assert.Equal(new PropertyData[] { held, added }, project.PropertyLibrary);
            Assert.Equal("A edited", held.Name);
        }
    }
}
