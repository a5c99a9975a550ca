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
    }
}
