using System.Linq;

namespace RFC
{
    /// <summary>Stage steps that 002 takes on any staged project (StagedProject has next as its own member too).</summary>
    public static class StagedProjectSteps
    {
        /// <summary>The stage after this one; the first after BEFORE_FIRST, AFTER_LAST after the last.</summary>
        public static Stage next(this IStagedProject project, Stage stage)
        {
            if (stage == Stage.BEFORE_FIRST)
                return project.Stages.FirstOrDefault() ?? Stage.AFTER_LAST;
            int i = project.getIndex(stage);
            return i >= 0 && i + 1 < project.Stages.Count ? project.Stages[i + 1] : Stage.AFTER_LAST;
        }

        /// <summary>How many stages a is after b (negative when before).</summary>
        public static int subtract(this IStagedProject project, Stage a, Stage b) => project.getIndex(a) - project.getIndex(b);
    }
}
