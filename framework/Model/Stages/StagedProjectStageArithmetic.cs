namespace RFC
{
    /// <summary>Stage arithmetic 002 does on any staged project.</summary>
    public static class StagedProjectStageArithmetic
    {
        /// <summary>How many stages a is after b (negative when before).</summary>
        public static int subtract(this IStagedProject project, Stage a, Stage b) => project.getIndex(a) - project.getIndex(b);
    }
}
