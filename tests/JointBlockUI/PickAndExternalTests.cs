using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using JointBlock_UI.ViewModel.ImportBoltsFromCSVFile;
using RFC;
using RFC.IO;
using Tests.Framework;
using Xunit;

namespace Tests.JointBlockUI
{
    /// <summary>
    /// A pick in the view reaching the selection the commands read, and the rock volume becoming the external volume.
    /// The project's graph (003's AlroRioGraph) can't load under Mono, nor can the document's viewport (a WinForms
    /// control) be made without a display: the graph and the Eyeshot layout are wired here as they wire their own.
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

        /// <summary>A picked entity is its node at the node filter, a piece of it at the face filter; clearing the selection unpicks it.</summary>
        [Fact]
        public void PickedEntityBecomesTheSelection()
        {
            var proj = new Project();
            var rock = proj.GeomGraph.addPrimitive(null, Mesh.CreateBox(4, 4, 4, Mesh.natureType.Plain), "Rock", CAD3DGraph.GEOLOGY_ROLE, null, false, false);
            var pieces = proj.GeomGraph.GeometryDisplayControl;
            var viewport = new ViewportLayout();
            viewport.SelectionChanged += pieces.OnViewSelectionChanged;

            viewport.Select(new[] { rock.CleanEntity }, true);
            Assert.Same(rock, Assert.Single(pieces.SelectedNodes));

            pieces.ClearSelection(this);
            pieces.EntityLevelSelectionFilter = EntityLevel.Face;
            viewport.Select(new[] { rock.CleanEntity }, true);
            EntityPiece face = Assert.Single(pieces.SelectedFaces);
            Assert.Same(rock, face.Node);
            Assert.Same(rock.CleanEntity, face.Entity);

            viewport.Select(new[] { rock.CleanEntity }, false);
            Assert.Empty(pieces.SelectedGeometry);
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
