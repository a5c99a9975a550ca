using System;
using CM2Util;

namespace RFC
{
    /// <summary>Settings of a geometry-processing run: partitioning, intersection, remeshing, merging of small volumes.</summary>
    public class GeomProcArgs : VolumeSkin.PartitionSettings
    {
        public GeomProcArgs(Quality quality) : base(quality) { }

        public RemeshSettings RSet { get; } = new RemeshSettings();

        /// <summary>Pieces smaller than this volume are merged into a neighbour.</summary>
        public double VolumeCollapseTolerance { get; set; } = 1.0;

        /// <summary>A progress callback that reports to the worker and asks to stop once it is cancelled.</summary>
        public static Misc.UpdateProgressCallBack ProgressUpdateCallBack(RFCBackgroundWorker bw) =>
            bw == null ? (Misc.UpdateProgressCallBack)null : (percent, message) =>
            {
                if (percent >= 0) bw.ReportProgress(Math.Min(percent, 100), message);
                return bw.CancellationPending;
            };
    }
}
