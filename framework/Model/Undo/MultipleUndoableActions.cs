using System.Collections.Generic;
using System.Linq;

namespace RFC
{
    /// <summary>
    /// Several actions done as one: the first group, then the second; undo goes back in reverse.
    /// It affects what any of them affects; a failure rolls back what was done.
    /// </summary>
    public class MultipleUndoableActions : UndoableAction
    {
        private readonly List<UndoableAction> _actions;

        public MultipleUndoableActions(string name, IEnumerable<UndoableAction> first, IEnumerable<UndoableAction> second) : base(name)
        {
            _actions = (first ?? new UndoableAction[0]).Concat(second ?? new UndoableAction[0]).ToList();
            foreach (var kv in _actions.SelectMany(a => a.Affects))
                Affects[kv.Key] = (Affects.TryGetValue(kv.Key, out bool v) && v) || kv.Value;
        }

        public override bool Do() => Run(a => a.Do());

        public override bool Redo() => Run(a => a.Redo());

        public override bool Undo()
        {
            Log = "";
            bool ok = true;
            for (int i = _actions.Count - 1; i >= 0; i--)
                if (!_actions[i].Undo())
                {
                    ok = false;
                    Log += _actions[i].Log;
                }
            return ok;
        }

        private bool Run(System.Func<UndoableAction, bool> run)
        {
            Log = "";
            for (int i = 0; i < _actions.Count; i++)
                if (!run(_actions[i]))
                {
                    Log = _actions[i].Log;
                    for (int j = i - 1; j >= 0; j--)
                        _actions[j].Undo();
                    return false;
                }
            return true;
        }
    }
}
