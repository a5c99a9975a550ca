/*
 * After stages change, moves the seismic loading's start stage to a valid project stage through
 * StageAdjuster.getInstallStage. It then rebuilds the stage factors, keeping only entries whose
 * stage the project still contains, in their ordered sequence. Undo is the base no-op; the paired
 * pre-action restores both.
 */
using JointBlock_Model;
using RFC;
using SolveTor;
using System;
using System.Collections.Generic;

namespace AlroRio
{
    /// <summary>
    /// <see cref="UndoableAction"/> for handling <see cref="SeismicLoading.StageFactors"/> when Stage Changes occur.
    /// </summary>
    /// <see cref="HandleSeismicLoadingStageChangedPreAction"/>
    public class HandleSeismicLoadingStageChangedPostAction : StageChangedPostAction
    {
        private SolveTorProject _proj;
        private SeismicLoading _seismicLoadingCondition;

        public HandleSeismicLoadingStageChangedPostAction(SeismicLoading seismicLoadingCondition, SolveTorProject proj)
        {
            _seismicLoadingCondition = seismicLoadingCondition;
            _proj = proj;
        }

        public override bool Do()
        {
            // A start stage that is null or removed becomes the project's first stage; with no
            // project stages it is kept unchanged.
            _seismicLoadingCondition.StartStage = StageAdjuster.getInstallStage(_seismicLoadingCondition.StartStage, _proj);

            // Store Existing Factors.
            var replacementStageFactors = new List<ValueTuple<Stage, SeismicLoadingStageFactors>>();
            // Kept entries are gathered first, and clearing happens after the loop, so the
            // dictionary is not changed while enumerated.
            foreach (var entry in _seismicLoadingCondition.StageFactors.OrderedStageValues())
            {
                if (_seismicLoadingCondition.StageFactors.ProjectContainsStage(entry.Key))
                {
                    replacementStageFactors.Add((entry.Key, entry.Value));
                }
            }

            // Clear Dictionary and Add Entries to StageFactors again.
            _seismicLoadingCondition.StageFactors.Clear();
            _seismicLoadingCondition.StageFactors.AddRange(replacementStageFactors);

            return true;
        }
    }
}
