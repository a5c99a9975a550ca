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

        /// <summary>
        /// The wizards' shape is the PrimitiveGeomNode the load and bolt commands cast it to, and its faces (what
        /// the layer-deposit modes take) are its mesh's flat faces: two caps and four sides for a rectangle.
        /// </summary>
        [Fact]
        public void WizardShapeIsAPrimitiveNodeWithItsFaces()
        {
            var project = new Project();
            project.GeomGraph.addExistingNode(new GeometryNode("v", "Volume", Mesh.CreateBox(4, 4, 4, Mesh.natureType.Plain), project.GeomGraph, false, false));
            var parameters = new BCApplicationWizardParameters { mode = BCGeometryApplicationMode.RECTANGLE, translation = new Point3D(2, 2, 6) };

            var shape = BCApplicationWizard.CreatePrimitiveForWizard(project, parameters, true) as PrimitiveGeomNode;

            Assert.NotNull(shape);
            Assert.True(project.GeomGraph.Contains(shape));
            var mesh = (Mesh)shape.Entity;
            var faces = shape.Sub.GetFaceEntityPieces();
            Assert.Equal(6, faces.Count);
            Assert.Equal(Enumerable.Range(0, mesh.Triangles.Length), faces.SelectMany(f => f.Indices).OrderBy(i => i));
            foreach (var face in faces)
            {
                Assert.Same(shape, face.Node);
                Vector3D n = face.GetNormal();
                foreach (int i in face.Indices)
                {
                    var t = mesh.Triangles[i];
                    var c = Vector3D.Cross(mesh.Vertices[t.V2] - mesh.Vertices[t.V1], mesh.Vertices[t.V3] - mesh.Vertices[t.V1]);
                    c.Normalize();
                    Assert.Equal(1, Vector3D.Dot(c, n), 9);
                }
            }
        }
    }
}
