using RFC;
using System;

namespace AlroRio
{
    /// <summary>
    /// Base <see cref="UndoableAction"/> recorded before stages change; <see cref="Undo"/> restores the previous staging state.
    /// </summary>
    public abstract class StageChangedPreAction : UndoableAction
    {
        protected StageChangedPreAction()
             : base("Revert Stages Pre-Action")
        {
            // Any stage change marks results as affected, so existing results are not reused after
            // the stages change.
            Affects.Add("Results", true);
        }

        /// <summary>
        /// Do is sealed to a no-op because the snapshot is taken in the constructor, before the
        /// stages change; only Undo restores it.
        /// </summary>
        public sealed override bool Do()
        {
            return true;
        }

        public override bool Undo()
        {
            return true;
        }
    }
}
