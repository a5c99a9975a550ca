using System;
using System.ComponentModel;

namespace RFC
{
    /// <summary>A background worker that reports progress and can be cancelled; it carries the handler that runs it.</summary>
    public class RFCBackgroundWorker : BackgroundWorker
    {
        public RFCBackgroundWorker()
        {
            WorkerReportsProgress = true;
            WorkerSupportsCancellation = true;
        }

        public ILongActionHandler LongActionHandler { get; set; }

        /// <summary>What the work gave, for the caller once it is done.</summary>
        public object Result { get; set; }

        /// <summary>Runs the action on the GUI thread through the worker's handler, or here when there is none.</summary>
        public static void RunOnGUIIfPossible(Action action, RFCBackgroundWorker bw)
        {
            if (bw?.LongActionHandler != null)
                bw.LongActionHandler.ExecOnGUI(action);
            else
                action();
        }
    }
}
