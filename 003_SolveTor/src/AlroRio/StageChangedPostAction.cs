using RFC;
using System;

namespace AlroRio
{
    /// <summary>
    /// Base <see cref="UndoableAction"/> run after stages change; <see cref="Do"/> adjusts the staging state to the new stages.
    /// </summary>
    public abstract class StageChangedPostAction : UndoableAction
    {
        protected StageChangedPostAction()
             : base("Adjust Stages Post-Action")
        {
            // Marks results as affected so stage adjustments invalidate computed results.
            Affects.Add("Results", true);
        }

        public override bool Do()
        {
            return true;
        }

        /// <summary>
        /// Undo is sealed to a no-op; restoring the old state is left to the matching pre-action.
        /// </summary>
        public sealed override bool Undo()
        {
            return true;
        }
    }
}
