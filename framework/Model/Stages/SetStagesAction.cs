using System.Collections.Generic;
using System.Linq;

namespace RFC
{
    /// <summary>
    /// Undoable: the project's stages become the edited ones in their order (StagedProject.SetStages), an edited
    /// stage with the UID of a project stage standing for that stage and renaming it; undo puts back the former
    /// stages and names. The project's own adjustments to the change go in as pre- and post-actions.
    /// </summary>
    public class SetStagesAction : UndoableAction
    {
        private readonly StagedProject _project;
        private readonly List<(Stage stage, string name)> _new, _old;

        public SetStagesAction(StagedProject project, IEnumerable<Stage> edited) : base("Edit Stages")
        {
            _project = project;
            _old = project.Stages.Select(s => (s, s.Name)).ToList();
            _new = edited.Select(e => (project.Stages.FirstOrDefault(s => s.UID == e.UID) ?? e, e.Name)).ToList();
            Affects.Add("Results", true);
        }

        public override bool Do() => Apply(_new);

        public override bool Undo() => Apply(_old);

        private bool Apply(List<(Stage stage, string name)> stages)
        {
            foreach (var (stage, name) in stages)
                stage.Name = name;
            _project.SetStages(stages.Select(s => s.stage).ToList());
            return true;
        }
    }
}
