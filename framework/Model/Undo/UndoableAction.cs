using System;
using System.Collections.Generic;
using System.Linq;

namespace RFC
{
    /// <summary>
    /// An edit that can be undone. Affects names what the edit touches (e.g. "Results", "Mesh");
    /// pre-actions run before it and post-actions after it, and both are undone with it.
    /// </summary>
    public abstract partial class UndoableAction
    {
        protected UndoableAction(string name)
        {
            Name = name;
        }

        public string ID { get; } = Guid.NewGuid().ToString();
        public string Name { get; set; }
        /// <summary>What went wrong in the last Do or Undo, for the user.</summary>
        public string Log { get; set; } = "";
        public Dictionary<string, bool> Affects { get; } = new Dictionary<string, bool>();
        public List<UndoableAction> PreActions { get; } = new List<UndoableAction>();
        public List<UndoableAction> PostActions { get; } = new List<UndoableAction>();

        public abstract bool Do();
        public abstract bool Undo();
        public virtual bool Redo() => Do();

        public override string ToString() => Name;
    }

    /// <summary>Runs actions and keeps them for undo and redo; the project's hooks run around each one.</summary>
    public partial class UndoRedoManager
    {
        /// <summary>Whether the last computed results still match the model.</summary>
        public enum eComputeValid { Yes, No }

        private readonly Action<UndoableAction> _doPreActions;
        private readonly Action<UndoableAction> _doPostActions;

        /// <summary>doPreActions runs before an action (it may add pre-actions), doPostActions after it.</summary>
        public UndoRedoManager(Action<UndoableAction> doPreActions = null, Action<UndoableAction> doPostActions = null)
        {
            _doPreActions = doPreActions;
            _doPostActions = doPostActions;
        }

        public List<UndoableAction> UndoStack { get; } = new List<UndoableAction>();
        public List<UndoableAction> RedoStack { get; } = new List<UndoableAction>();
        public eComputeValid IsComputeValid { get; private set; } = eComputeValid.No;

        /// <summary>Raised once an action was done, undone or redone.</summary>
        public event Action ActionRun;

        public bool CanUndo => UndoStack.Count > 0;
        public bool CanRedo => RedoStack.Count > 0;

        public void setIsComputeValid(eComputeValid value) => IsComputeValid = value;

        /// <summary>Runs the action with its pre- and post-actions; on success it goes on the undo stack and the redo stack is emptied. A failed action is rolled back.</summary>
        public bool DoAction(UndoableAction action) => Run(action, true);

        public bool RedoAction()
        {
            if (!CanRedo)
                return false;
            var action = RedoStack[RedoStack.Count - 1];
            RedoStack.RemoveAt(RedoStack.Count - 1);
            return Run(action, false);
        }

        /// <summary>Undoes the last action: its post-actions, the action, then its pre-actions, each in reverse order.</summary>
        public bool UndoAction()
        {
            if (!CanUndo)
                return false;
            var action = UndoStack[UndoStack.Count - 1];
            UndoStack.RemoveAt(UndoStack.Count - 1);
            _doPreActions?.Invoke(action);
            bool ok = Enumerable.Reverse(action.PostActions).Aggregate(true, (s, a) => a.Undo() & s);
            ok &= action.Undo();
            ok &= Enumerable.Reverse(action.PreActions).Aggregate(true, (s, a) => a.Undo() & s);
            RedoStack.Add(action);
            _doPostActions?.Invoke(action);
            ActionRun?.Invoke();
            return ok;
        }

        private bool Run(UndoableAction action, bool first)
        {
            if (action == null)
                return false;
            _doPreActions?.Invoke(action);
            var done = new List<UndoableAction>();
            bool ok = true;
            foreach (var a in action.PreActions.Concat(new[] { action }).Concat(action.PostActions).ToList())
            {
                if (!(first ? a.Do() : a.Redo()))
                {
                    ok = false;
                    break;
                }
                done.Add(a);
            }
            if (!ok)
            {
                // Rolled back in reverse, so a failed action leaves the model as it was.
                for (int i = done.Count - 1; i >= 0; i--)
                    done[i].Undo();
                if (!first)
                    RedoStack.Add(action);
                return false;
            }
            UndoStack.Add(action);
            if (first)
                RedoStack.Clear();
            _doPostActions?.Invoke(action);
            ActionRun?.Invoke();
            return true;
        }
    }
}
