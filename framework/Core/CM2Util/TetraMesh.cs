using System.Collections.Generic;
using System.Linq;
using devDept.Geometry;
using EntityOperators.Map;

namespace CM2Util
{
    /// <summary>
    /// The closed cells that a conformal coloured triangle mesh divides space into. They are found
    /// from the arrangement itself (see CellFinder); no tetrahedra are made.
    /// </summary>
    public class TetraMesh : CM2Base
    {
        /// <summary>Cells smaller than this share of the bounding-box volume are dropped as slivers.</summary>
        public class Settings
        {
            public double MinRelativeVolume { get; set; } = 1e-12;
        }

        internal KeyedHashset<int, int> Idx2Colr { get; }
        internal List<Cell> Cells { get; private set; }

        public TetraMesh(IList<IndexTriangle> mts, IList<Point3D> pts, KeyedHashset<int, int> idx2colr, KeyedHashset<int, int> colr2idx)
        {
            _omts = mts?.ToList();
            _opts = pts?.ToList();
            Idx2Colr = idx2colr ?? Misc.IdxToColour(colr2idx) ?? new KeyedHashset<int, int>();
            Colr2Idx = colr2idx;
        }

        public bool Run(VolumeSkin.PartitionSettings pset = null, Misc.UpdateProgressCallBack pcb = null)
        {
            if (_omts == null || _opts == null || _omts.Count == 0 || Misc.Abort(pcb, 70, "Finding closed volumes...")) return false;
            var o = Geo.V(Misc.GetBoundingBoxCentre(_opts));
            var pts = _opts.Select(p => Geo.V(p) - o).ToList();
            double size = Geo.Diagonal(_opts);
            Cells = CellFinder.Find(Geo.Tris(_omts), pts, (pset?.TSet ?? new Settings()).MinRelativeVolume * size * size * size);
            return Cells.Count > 0;
        }
    }
}
