using System;
using System.Collections.Generic;
using System.Linq;
using JointBlock_Model;
using JointBlock_Model.Model;
using RFC;
using SolveTor;


namespace AlroRio
{
    /// <summary>
    /// Class with static methods to help with modifying stages within a <see cref="SolveTorProject"/>.
    /// </summary>
    public class StageAdjuster
    {
        /// <summary>
        /// Gets the install <see cref="Stage"/> based on a given install <see cref="Stage"/> and the <see cref="SolveTorProject"/>.
        /// 
        /// If the given stage is null, or if it is not contained within the project, then:
        /// 
        /// -- If the project has stages, then the first stage will be returned.
        /// -- If the project has no stages, then the given installStage will be returned.
        /// 
        /// Otherwise, the given installStage will be autoselected as the returned stage.
        /// </summary>
        /// <param name="installStage">The install stage to adjust.</param>
        /// <param name="proj"><see cref="SolveTorProject"/></param>
        /// <returns>installStage adjusted.</returns>
        public static Stage getInstallStage(Stage installStage, SolveTorProject proj)
        {
            // A null stage or one no longer in the project falls back to the first stage, so a
            // deleted install stage moves to the earliest remaining one.
            if (installStage == null || !proj.Stages.Contains(installStage))
            {
                // With no stages left there is nothing to fall back to, so the given stage,
                // possibly null or stale, is returned unchanged.
                if (proj.Stages.Count != 0)
                {
                    return proj.Stages[0];
                }
            }

            return installStage;
        }

        /// <summary>
        /// Gets the remove <see cref="Stage"/> based off the install <see cref="Stage"/>, the removal <see cref="Stage"/>, and the <see cref="SolveTorProject"/>.
        /// 
        /// This method gets a list of <see cref="Stage"/>s that come after the given install stage, and appends <see cref="Stage.AFTER_LAST"/> to this list.
        /// 
        /// Then, if the given removal <see cref="Stage"/> is null, or if it is not contained within this list, then <see cref="Stage.AFTER_LAST"/> is returned. Otherwise, the given removal <see cref="Stage"/> is returned.
        /// </summary>
        /// <param name="installStage">The install stage used to grab a list of compatible <see cref="Stage"/>s.</param>
        /// <param name="removeStage">The removal stage to adjust.</param>
        /// <param name="proj"><see cref="SolveTorProject"/></param>
        /// <returns>removalStage adjusted.</returns>
        public static Stage getRemovalStage(Stage installStage, Stage removeStage, SolveTorProject proj)
        {
            // Only stages strictly after the install stage are valid removal stages; a removal
            // stage at or before installation would give an empty duration.
            var compatibleStages = new List<Stage>();
            foreach (var stage in proj.Stages)
            {
                // Stages equal to the install stage are excluded too, so install and removal never
                // share a stage.
                if (!proj.lessThanOrEqual(stage, installStage))
                {
                    compatibleStages.Add(stage);
                }
            }
            // AFTER_LAST is always a valid choice, so the list is never empty even when the
            // install stage is the last stage or the project has no stages.
            compatibleStages.Add(Stage.AFTER_LAST);

            // A removal stage that was deleted, or that now falls at or before the adjusted
            // install stage, is reset to AFTER_LAST rather than to a nearby stage.
            if (removeStage == null || !compatibleStages.Contains(removeStage))
            {
                return Stage.AFTER_LAST;
            }

            return removeStage;
        }

        /// <summary>
        /// Helper method to construct the <see cref="StageChangedPreAction"/>s and <see cref="StageChangedPostAction"/>s.
        /// 
        /// Stores the returned <see cref="StageChangedPreAction"/>s or  <see cref="StageChangedPostAction"/>s in the outputted List.
        /// </summary>
        /// <param name="preActions">Output Param: Out variable for <see cref="StageChangedPreAction"/>s.</param>
        /// <param name="postActions">Output Param: Out variable for <see cref="StageChangedPostAction"/>s.</param>
        public static void GetHandleStageChangedPreAndPostActions(SolveTorProject proj, out List<StageChangedPreAction> preActions, out List<StageChangedPostAction> postActions)
        {
            // Both lists are filled in matching order, one pre-action and one post-action per
            // staged item, so each snapshot has a partner that adjusts the same object.
            preActions = new List<StageChangedPreAction>();
            postActions = new List<StageChangedPostAction>();

            // Only MaterialData entries in the property library carry stage factors handled here;
            // other library entries are skipped.
            foreach (var mat in proj.PropertyLibrary.OfType<MaterialData>())
            {
                preActions.Add(new HandleMaterialDataStageChangedPreAction(mat));
                postActions.Add(new HandleMaterialDataStageChangedPostAction(mat));
            }

            // The project has a single seismic load, so it is always added once regardless of the
            // geometry graph.
            var seismicLoadCondition = proj.SeismicLoad;
            preActions.Add(new HandleSeismicLoadingStageChangedPreAction(seismicLoadCondition));
            postActions.Add(new HandleSeismicLoadingStageChangedPostAction(seismicLoadCondition, proj));

            // Each node matches at most one branch because of the else-if chain; node types not
            // listed get no staging actions.
            foreach (var item in proj.GeomGraph.Nodes)
            {
                // Joint, water and pore pressure nodes keep one applied property across all
                // stages, so they use the applied-properties actions.
                if (item is JointSurfaceBase jointSurface)
                {
                    preActions.Add(new HandleAppliedPropertiesStageChangedPreAction(jointSurface));
                    postActions.Add(new HandleAppliedPropertiesStageChangedPostAction(jointSurface));
                }
                else if (item is SyntheticJointsBase syntheticJoints)
                {
                    preActions.Add(new HandleAppliedPropertiesStageChangedPreAction(syntheticJoints));
                    postActions.Add(new HandleAppliedPropertiesStageChangedPostAction(syntheticJoints));
                }
                else if (item is MeasuredJointsBase measuredJoints)
                {
                    preActions.Add(new HandleAppliedPropertiesStageChangedPreAction(measuredJoints));
                    postActions.Add(new HandleAppliedPropertiesStageChangedPostAction(measuredJoints));
                }
                else if (item is WaterSurfaceGeometryNode waterSurfaceByNormal)
                {
                    preActions.Add(new HandleAppliedPropertiesStageChangedPreAction(waterSurfaceByNormal));
                    postActions.Add(new HandleAppliedPropertiesStageChangedPostAction(waterSurfaceByNormal));
                }
                else if (item is WaterSurfaceByLocationNode waterSurfaceByPoint)
                {
                    preActions.Add(new HandleAppliedPropertiesStageChangedPreAction(waterSurfaceByPoint));
                    postActions.Add(new HandleAppliedPropertiesStageChangedPostAction(waterSurfaceByPoint));
                }
                else if (item is PWPPointSetNode pWPPointSet)
                {
                    preActions.Add(new HandleAppliedPropertiesStageChangedPreAction(pWPPointSet));
                    postActions.Add(new HandleAppliedPropertiesStageChangedPostAction(pWPPointSet));
                }
                else if (item is LoadGeometryNode boundaryLoads)
                {
                    preActions.Add(new HandlePropertyApplicatorStageChangedPreAction(boundaryLoads));
                    postActions.Add(new HandlePropertyApplicatorStageChangedPostAction(boundaryLoads, proj));
                }
                else if (item is SupportPressureGeometryNode supportPressure)
                {
                    preActions.Add(new HandlePropertyApplicatorStageChangedPreAction(supportPressure));
                    postActions.Add(new HandlePropertyApplicatorStageChangedPostAction(supportPressure, proj));
                }
                else if (item is ShotcreteGeometryNode shotcrete)
                {
                    preActions.Add(new HandlePropertyApplicatorStageChangedPreAction(shotcrete));
                    postActions.Add(new HandlePropertyApplicatorStageChangedPostAction(shotcrete, proj));
                }
                else if (item is BoltGeometryNode bolts)
                {
                    preActions.Add(new HandlePropertyApplicatorStageChangedPreAction(bolts));
                    postActions.Add(new HandlePropertyApplicatorStageChangedPostAction(bolts, proj));
                }
                else if (item is RFC.Bolts.ImportedBoltGeometryNode importBolts)
                {
                    preActions.Add(new HandleImportBoltStageChangedPreAction(importBolts, proj));
                    postActions.Add(new HandleImportBoltStageChangedPostAction(importBolts, proj));
                }
            }
        }
    }
}
