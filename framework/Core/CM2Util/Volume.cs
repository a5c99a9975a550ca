using System.Collections.Generic;
using System.Linq;
using devDept.Geometry;
using EntityOperators.Map;

namespace CM2Util
{
    /// <summary>
    /// Divides coloured input triangles (closed volumes and the surfaces that cut them) into closed
    /// volumes. A derived class runs the steps: the arrangement and trimming (trim), the clean-up
    /// (getRepairer), the cells (getTetraMesh) and DInfo from them.
    /// </summary>
    public abstract class Volume : CM2Base
    {
        protected Volume(IEnumerable<IndexTriangle> mts, IEnumerable<Point3D> pts, KeyedHashset<int, int> idx2colr,
            VolumeSkin.PartitionSettings pset, Shell roi, Point3D offset = null, Misc.UpdateProgressCallBack pcb = null)
        {
            IMTs = mts?.ToList();
            IPts = pts?.ToList();
            Idx2Colr = idx2colr;
            PSet = pset;
            ROI = roi;
            _offset = offset;
            _pcb = pcb;
        }

        protected List<IndexTriangle> IMTs { get; set; }
        protected List<Point3D> IPts { get; set; }
        protected KeyedHashset<int, int> Idx2Colr { get; set; }
        protected VolumeSkin.PartitionSettings PSet { get; }
        protected Shell ROI { get; }
        protected readonly Point3D _offset;
        protected readonly Misc.UpdateProgressCallBack _pcb;

        public Domain.Info DInfo { get; protected set; }

        public abstract bool Run(Messenger msg = null);

        protected abstract bool trim(out List<IndexTriangle> omts, out List<Point3D> opts, out KeyedHashset<int, int> idx2colr, DebugInfo dbi = null);

        /// <summary>Moves the input points by sign × offset (new point objects; none when offset is null).</summary>
        protected void TranslateIPts(Point3D offset, int sign) => IPts = Shell.Moved(IPts, offset, sign)?.ToList();

        protected virtual bool preProc() =>
            IMTs != null && IMTs.Count > 0 && IPts != null && IPts.Count > 0 && Idx2Colr != null && PSet != null;

        protected virtual bool postProc() => DInfo != null && DInfo.D2Vol.Count > 0;

        protected virtual Repair getRepairer(IList<IndexTriangle> mts, IList<Point3D> pts, KeyedHashset<int, int> idx2colr,
            VolumeSkin.PartitionSettings pset, Misc.UpdateProgressCallBack pcb) =>
            mts == null || pts == null ? null : new Repair(mts, pts, idx2colr);

        protected virtual TetraMesh getTetraMesh(IList<IndexTriangle> mts, IList<Point3D> pts, KeyedHashset<int, int> idx2colr, KeyedHashset<int, int> colr2idx) =>
            mts == null || pts == null ? null : new TetraMesh(mts, pts, idx2colr, colr2idx);
    }

    public class RemeshSettings
    {
        public enum FeaturePreservation { None }

        public FeaturePreservation FP { get; set; } = FeaturePreservation.None;
    }

    public static class VolumeCollapsingMethods
    {
        /// <summary>The domains to keep as they are; the others are merged into them.</summary>
        public delegate IEnumerable<int> GetPivotDelegate(Domain.Info di, object arg);

        /// <summary>The domains whose volume reaches the threshold (a double).</summary>
        public static IEnumerable<int> PivotsByVolumeThreshold(Domain.Info di, object threshold) =>
            di?.D2Vol.Where(kv => kv.Value >= System.Convert.ToDouble(threshold)).Select(kv => kv.Key).ToList();
    }

    /// <summary>Snapshots of intermediate triangles, kept for inspection.</summary>
    public class DebugInfo
    {
        public enum Type { clipped_tris, clipped_trim, transferred }

        public Dictionary<Type, (List<IndexTriangle> mts, List<Point3D> pts)> Snapshots { get; } = new Dictionary<Type, (List<IndexTriangle>, List<Point3D>)>();

        /// <summary>Keeps the triangles (those of the given colours only, when colours are given) and the points.</summary>
        public void Define(Type type, IEnumerable<IndexTriangle> mts, IEnumerable<Point3D> pts, KeyedHashset<int, int> colr2idx = null, IEnumerable<int> colrs = null)
        {
            var l = mts?.ToList();
            if (l != null && colr2idx != null && colrs != null)
                l = colrs.Where(colr2idx.ContainsKey).SelectMany(c => colr2idx[c]).Distinct().Where(i => i < l.Count).Select(i => l[i]).ToList();
            Snapshots[type] = (l, pts?.ToList());
        }
    }
}
