/*
 * Snapshots the seismic loading's start stage at construction and builds a StageDictionary from
 * its stage factors. On undo it assigns both back. Do is sealed as a no-op in the base class.
 */
using RFC;
using RFC.StageFactors;

namespace AlroRio
{
    /// <summary>
    /// <see cref="UndoableAction"/> for handling <see cref="SeismicLoading.StageFactors"/> when Stage Changes occur.
    /// </summary>
    /// <see cref="HandleSeismicLoadingStageChangedPostAction"/>
    public class HandleSeismicLoadingStageChangedPreAction : StageChangedPreAction
    {
        private SeismicLoading _seismicLoadingCondition;
        private Stage _oldInstallStage;
        private StageDictionary<SeismicLoadingStageFactors> _oldSeismicStageFactors;

        public HandleSeismicLoadingStageChangedPreAction(SeismicLoading seismicLoadingCondition)
        {
            _seismicLoadingCondition = seismicLoadingCondition;
            // Unlike the node-based pre-actions, there is no null check, so a null seismic loading
            // throws here.
            _oldInstallStage = seismicLoadingCondition.StartStage;
            _oldSeismicStageFactors = new StageDictionary<SeismicLoadingStageFactors>(seismicLoadingCondition.StageFactors);
        }

        public override bool Undo()
        {
            _seismicLoadingCondition.StartStage = _oldInstallStage;
            // The snapshot dictionary is assigned as the live StageFactors.
            _seismicLoadingCondition.StageFactors = _oldSeismicStageFactors;
            return true;
        }
    }
}
