/*
 * Holds per-project state persisted for SolveTor on top of PersistentProjectData: the last
 * histogram, cumulative and scatter evaluation contexts, which start null, and export choices
 * defaulting to a new ExportBlocksModel, Polyline level and "rsgeomobj" extension.
 */
using RFC;

namespace SolveTor
{
    public class PersistentSolveTorProjectData : PersistentProjectData
    {
        public PersistentSolveTorProjectData()
            : base()
        {
            last_histogram_data = null;
            last_cumulative_data = null;
            last_scatter_data = null;
        }

        public SolveTorHistogramEvaluationContext last_histogram_data { get; set; }

        public SolveTorCumulativeEvaluationContext last_cumulative_data
        { get; set; }

        public SolveTorScatterPlotEvaluationContext last_scatter_data
        { get; set; }

        public ExportBlocksModel exportBlockModel { get; set; } = new ExportBlocksModel();

        public EntityLevel lastEntityLevel { get; set; } = EntityLevel.Polyline;

        public string lastExportFileExtension { get; set; } = "rsgeomobj";
    }

}
