using System.Collections.Generic;
using System.Linq;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using JointBlock_Model.Model;
using JointBlock_UI.ViewModel.ImportBoltsFromCSVFile;
using RFC;
using RFC.IO;
using KinematicEngine.ExternalForces.Supports;
using Tests.Framework;
using Xunit;

namespace Tests.JointBlockUI
{
    /// <summary>
    /// A click in the view's list reaching the selection the commands read, and the rock volume becoming the external volume.
    /// The project's graph (003's AlroRioGraph) can't load under Mono, nor can the document's viewport (a WinForms control)
    /// be made without a display: the graph and the Eyeshot layout it lists are joined here as the document joins them.
    /// </summary>
    public class PickAndExternalTests
    {
        class Graph : CAD3DGraph
        {
            public Graph(IStagedProject project) : base(project)
            {
                Nodes.PreviewCollectionChanged += OnNodesPreviewCollectionChangedForGeometry;
                Nodes.CollectionChanged += OnNodesCollectionChangedForGeometry;
            }
        }

        class Project : CAD3DProject
        {
            public Project() : base("model.proj", true, new ImmediateLongActionHandler(), "Model")
            {
                _geomGraph = new Graph(this);
            }

            public override FunctionLibrary GetFunctionLibrary() => null;
        }

        /// <summary>A 4 m rock box shown in the view's list as the program shows the graph (CADDocumentViewModel).</summary>
        static (Project proj, GeometryNode rock, ActivePieces pieces, ViewportLayout view) Listed()
        {
            var proj = new Project();
            var rock = proj.GeomGraph.addPrimitive(null, Mesh.CreateBox(4, 4, 4, Mesh.natureType.Plain), "Rock", CAD3DGraph.GEOLOGY_ROLE, null, false, false);
            var view = new ViewportLayout();
            proj.GeomGraph.GeometryDisplayControl.ShowIn(view, proj.GeomGraph);
            return (proj, rock, proj.GeomGraph.GeometryDisplayControl, view);
        }

        static Entity Line(ViewportLayout view, string text) => view.ListItems().Single(l => l.Text == text).Entity;

        /// <summary>
        /// A click on the rock's entity in the list picks the rock; a click on a vertex picks its point, one on the top face that face
        /// alone, and a second click unpicks it.
        /// </summary>
        [Fact]
        public void PickedEntityBecomesTheSelection()
        {
            var (_, rock, pieces, view) = Listed();
            view.Click(Line(view, "Mesh 1"));
            Assert.Same(rock, Assert.Single(pieces.SelectedNodes));

            pieces.EntityLevelSelectionFilter = EntityLevel.Vertex;
            pieces.ClearSelection(this);
            view.Click(Line(view, "vertex (4, 4, 4)"));
            Assert.Equal(new Point3D(4, 4, 4), Assert.IsType<devDept.Eyeshot.Entities.Point>(Assert.Single(pieces.SelectedGeometry).Entity).Position);

            pieces.EntityLevelSelectionFilter = EntityLevel.Face;
            pieces.ClearSelection(this);
            view.Click(Line(view, "face (2, 2, 4)"));
            EntityPiece face = Assert.Single(pieces.SelectedFaces);
            Assert.Same(rock, face.Node);
            Assert.All(face.Entity.Vertices, v => Assert.Equal(4, v.Z));
            view.Click(face.Entity);
            Assert.Empty(pieces.SelectedGeometry);
        }

        /// <summary>
        /// The pointer over a line of the list is the view's hit, which Add Bolts' handlers read (the bolt's place, the drill point, the
        /// pattern path's points): over the rock, the rock; over the top face, that face's piece, and over a face whose corners' mean
        /// lies off it (an L), a point on it; over a vertex, its point; off the lines, no piece or point, the rock staying the node hit.
        /// </summary>
        [Fact]
        public void ListLineUnderThePointerIsTheHit()
        {
            var (_, rock, pieces, view) = Listed();
            view.MoveOver(Line(view, "Mesh 1"));
            Assert.Same(rock, pieces.HitNode);
            Assert.Same(rock, pieces.HitPiece);

            pieces.EntityLevelSelectionFilter = EntityLevel.Face;
            pieces.ClearSelection(this);
            view.MoveOver(Line(view, "face (2, 2, 4)"));
            var face = Assert.IsType<EntityPiece>(pieces.HitPiece);
            Assert.Same(rock, face.Node);
            Assert.Equal(EntityLevel.Face, face.EntityLevel);
            Assert.All(face.Entity.Vertices, v => Assert.Equal(4, v.Z));
            var l = new Mesh(new List<Point3D> { new Point3D(0, 0, 4), new Point3D(4, 0, 4), new Point3D(4, 1, 4), new Point3D(1, 1, 4), new Point3D(1, 4, 4), new Point3D(0, 4, 4) },
                new List<IndexTriangle> { new IndexTriangle(0, 1, 2), new IndexTriangle(0, 2, 3), new IndexTriangle(0, 3, 4), new IndexTriangle(0, 4, 5) }) { EntityData = rock };
            pieces.OnViewHit(view, l);
            Assert.True(pieces.HitPoint.X <= 1 || pieces.HitPoint.Y <= 1, pieces.HitPoint.ToString());

            pieces.EntityLevelSelectionFilter = EntityLevel.Vertex;
            pieces.ClearSelection(this);
            view.MoveOver(Line(view, "vertex (4, 0, 4)"));
            Assert.Equal(new Point3D(4, 0, 4), pieces.HitPoint);

            view.MoveOver(null);
            Assert.Same(rock, pieces.HitNode);
            Assert.Null(pieces.HitPiece);
            Assert.Null(pieces.HitPoint);
        }

        /// <summary>
        /// 10 kPa applied to the top and east faces of the box picked in the list: the applied nodes' meshes, as Compute hands them to the
        /// engine, push on those two 16 m² faces alone (160 kN down, 160 kN west), where all six faces would give no net force.
        /// </summary>
        [Fact]
        public void ASupportPressureOnTwoPickedFacesActsOnTheirAreaOnly()
        {
            var (proj, rock, pieces, view) = Listed();
            pieces.EntityLevelSelectionFilter = EntityLevel.Face;
            view.Click(Line(view, "face (2, 2, 4)"));
            view.Click(Line(view, "face (4, 2, 2)"));
            var pressure = new SupportPressureOperationNode("sp", "<support pressure>", new List<GeometryNode> { rock }, pieces.SelectedFaces.ToList(), null, null, proj.GeomGraph);

            var force = new Vector3D(0, 0, 0);
            foreach (var applied in pressure.AppliedGeometry.Select(g => new BoundaryApplicationGeometryNode("c", "c", pressure, g, true, false)))
            {
                var mesh = (Mesh)applied.Entity;
                force += new SupportPressureSurfaceCompute(mesh.Triangles, mesh.Vertices, mesh.Vertices.Select(v => 10.0).ToList(), eForceApplication.Passive).ComputeLoadForceVector((Mesh)rock.CleanEntity);
            }
            Assert.Equal(-160, force.X, 9);
            Assert.Equal(0, force.Y, 9);
            Assert.Equal(-160, force.Z, 9);
        }

        /// <summary>The first geology volume added, or read from a file, is the external volume, which enables the CSV bolt import; undo takes both back.</summary>
        [Fact]
        public void RockVolumeIsTheExternalVolume()
        {
            var proj = new Project();
            var action = new AddPrimitiveGeomAction(proj.GeomGraph, "Rock", null, Mesh.CreateBox(4, 4, 4, Mesh.natureType.Plain), CAD3DGraph.GEOLOGY_ROLE, null, null, true);
            Assert.False(ImportedBoltsLauncher.CanLaunchImportBoltsFromCSVWizard(proj));

            Assert.True(proj.UndoRedoManager.DoAction(action));
            Assert.Same(action.NewNode, proj.GeomGraph.External);
            Assert.True(ImportedBoltsLauncher.CanLaunchImportBoltsFromCSVWizard(proj));

            var opened = new Project();
            GraphFixtures.SaveAndRead(new NodeWriter(proj), new NodeReader(opened));
            Assert.Equal(action.NewNode.UID, opened.GeomGraph.External?.UID);

            proj.UndoRedoManager.UndoAction();
            Assert.Null(proj.GeomGraph.External);
        }
    }
}
