using System;
using System.ComponentModel;
using System.Runtime.ExceptionServices;
using System.Windows.Input;
using System.Windows.Threading;
using RFC;

namespace JointBlock
{
    /// <summary>
    /// The host's handler of long actions: the work runs on a background worker while the window keeps
    /// drawing (a nested dispatcher frame), and the call returns when the work is done, rethrowing what it
    /// threw; ExecOnGUI runs work on the GUI thread. The action's title is shown through the report.
    /// </summary>
    public class LongActionHandler : ILongActionHandler
    {
        private readonly Dispatcher _dispatcher;
        private readonly Action<string> _report;
        private string _title;

        public LongActionHandler(Dispatcher dispatcher, Action<string> report)
        {
            _dispatcher = dispatcher;
            _report = report;
        }

        public void SetupLongAction(string title, bool cancellable) => _title = title;

        public void DoLongAction(DoWorkEventHandler work)
        {
            var bw = new RFCBackgroundWorker { LongActionHandler = this };
            var frame = new DispatcherFrame();
            Exception error = null;
            bw.DoWork += work;
            bw.RunWorkerCompleted += (s, e) => { error = e.Error; frame.Continue = false; };
            _report(_title + "...");
            Mouse.OverrideCursor = Cursors.Wait;
            try
            {
                bw.RunWorkerAsync();
                Dispatcher.PushFrame(frame);
            }
            finally
            {
                Mouse.OverrideCursor = null;
                _report("");
            }
            if (error != null)
                ExceptionDispatchInfo.Capture(error).Throw();
        }

        public void ExecOnGUI(Action action)
        {
            if (_dispatcher.CheckAccess())
                action();
            else
                _dispatcher.Invoke(action);
        }

        /// <summary>The window keeps drawing while the work runs, so there is nothing more to do.</summary>
        public void KeepAlive(int milliseconds = 0) { }
    }
}
