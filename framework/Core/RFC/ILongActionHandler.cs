using System;
using System.ComponentModel;

namespace RFC
{
    /// <summary>
    /// Runs a long action on a background worker while the program stays responsive. The host gives
    /// the implementation (a progress window on the GUI); ExecOnGUI runs work on the GUI thread and
    /// KeepAlive tells the host the action is still going.
    /// </summary>
    public interface ILongActionHandler
    {
        void SetupLongAction(string title, bool cancellable);
        void DoLongAction(DoWorkEventHandler work);
        void ExecOnGUI(Action action);
        void KeepAlive(int milliseconds = 0);
    }

    /// <summary>
    /// Runs a long action at once on the calling thread, through an RFCBackgroundWorker that carries this
    /// handler; for callers without a GUI.
    /// </summary>
    public class ImmediateLongActionHandler : ILongActionHandler
    {
        public void SetupLongAction(string title, bool cancellable) { }

        public void DoLongAction(DoWorkEventHandler work)
        {
            var bw = new RFCBackgroundWorker { LongActionHandler = this };
            work(bw, new DoWorkEventArgs(null));
        }

        public void ExecOnGUI(Action action) => action();

        public void KeepAlive(int milliseconds = 0) { }
    }
}
