using AlroRio;
using devDept.Eyeshot.Entities;
using RFC;
using Tests.Framework;
using Xunit;

namespace Framework.Tests
{
    /// <summary>What the property dialogs and the stage editor hand to the project.</summary>
    public class PropertyWizardStageTests
    {
        /// <summary>The property dialogs' "Update / Add": a property of a known ID is updated in place, a new one enters the library.</summary>
        [Fact]
        public void UpdatePropertyDataAddsANewPropertyAndUpdatesAnExistingOne()
        {
            var project = new GraphProject("Stage 1", "Stage 2", "Stage 3");
            var held = new TestProperty("A");
            Assert.True(project.AddPropertyData(held));
            var edited = new TestProperty("");
            edited.copyFrom(held); // how 004's copy constructors, and so their Clone, copy a property
            edited.Name = "A edited";
            var added = new TestProperty("B");

            Assert.True(project.UpdatePropertyData(edited));
            Assert.True(project.UpdatePropertyData(added));
            Assert.Equal(new PropertyData[] { held, added }, project.PropertyLibrary);
            Assert.Equal("A edited", held.Name);
        }

        /// <summary>
        /// The stage editor removes the second stage and renames the third, with the stage adjuster's actions for a
        /// joint node whose property applies from the removed stage: the node keeps no entry at that stage; undo
        /// puts the stage and the name back, redo takes them out again.
        /// </summary>
        [Fact]
        public void RemovedStageLeavesNoReferenceAndComesBackOnUndo()
        {
            var project = new GraphProject("Stage 1", "Stage 2", "Stage 3");
            Stage first = project.Stages[0], second = project.Stages[1], third = project.Stages[2];
            var joints = new GeometryNode("j", "Joints", Mesh.CreateBox(1, 1, 1, Mesh.natureType.Plain), project.GeomGraph, false, false);
            project.GeomGraph.addExistingNode(joints);
            var property = new TestProperty("Joint");
            joints.ApplyProperty(second, property);

            var action = new SetStagesAction(project, new[] { new Stage(first.Name, first.UID), new Stage("Last", third.UID) });
            action.PreActions.Add(new HandleAppliedPropertiesStageChangedPreAction(joints));
            action.PostActions.Add(new HandleAppliedPropertiesStageChangedPostAction(joints));

            Assert.True(project.UndoRedoManager.DoAction(action));
            Assert.Equal(new[] { first, third }, project.Stages);
            Assert.Equal("Last", third.Name);
            Assert.DoesNotContain(second, joints.AppliedProperties.StageValues.Keys);
            Assert.Same(property, joints.AppliedProperties[third]);

            Assert.True(project.UndoRedoManager.UndoAction());
            Assert.Equal(new[] { first, second, third }, project.Stages);
            Assert.Equal("Stage 3", third.Name);
            Assert.True(project.UndoRedoManager.RedoAction());
            Assert.Equal(new[] { first, third }, project.Stages);
        }
    }
}
