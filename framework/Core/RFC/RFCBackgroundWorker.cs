using System.ComponentModel;

namespace RFC
{
    /// <summary>A background worker that reports progress and can be cancelled.</summary>
    public class RFCBackgroundWorker : BackgroundWorker
    {
        public RFCBackgroundWorker()
        {
            WorkerReportsProgress = true;
            WorkerSupportsCancellation = true;
        }
    }
}
