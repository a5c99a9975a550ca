/*
 * After stages change, fixes the duration of the property applicator that owns a
 * boundary-application node. It also drops load stage factors for stages the project no longer
 * contains. Install and removal stages go through StageAdjuster, and the surviving factors are
 * re-added in their ordered sequence. The node's applied properties are then stored again. Undo is
 * the base no-op; the paired pre-action restores the previous state.
 */
using JointBlock_Model;
using RFC;
using SolveTor;
using System;
using System.Collections.Generic;

namespace AlroRio
{
    /// <summary>
    /// <see cref="UndoableAction"/> for handling the <see cref="PropertyApplicatorNode.Duration"/> when Stage Changes occur.
    /// </summary>
    /// <see cref="HandlePropertyApplicatorStageChangedPreAction"/>
    public class HandlePropertyApplicatorStageChangedPostAction : StageChangedPostAction
    {
        private SolveTorProject _proj;
        private BoundaryApplicationGeometryNode _node;
        private PropertyApplicatorNode _opNode;

        public HandlePropertyApplicatorStageChangedPostAction(BoundaryApplicationGeometryNode node, SolveTorProject proj)
        {
            _node = node;
            // Parent is resolved once at construction; if it is not a PropertyApplicatorNode, Do
            // changes nothing.
            _opNode = _node?.ParentOperation as PropertyApplicatorNode;
            _proj = proj;
        }

        public override bool Do()
        {
            if (_node != null && _opNode != null)
            {
                _opNode.Duration.InstallationStage = StageAdjuster.getInstallStage(_opNode.Duration.InstallationStage, _proj);
                // Reads the install stage assigned on the previous line, so removal is validated
                // against the adjusted value. If install fell back to S1 and removal is also S1,
                // removal becomes AFTER_LAST.
                _opNode.Duration.RemovalStage = StageAdjuster.getRemovalStage(_opNode.Duration.InstallationStage, _opNode.Duration.RemovalStage, _proj);
                var jointBlockLoadCondition = _opNode.AppliedProperty as JointBlockLoadConditionsBase;
                if (jointBlockLoadCondition != null)
                {
                    if (jointBlockLoadCondition != null)
                    {
                        // Store Existing Factors.
                        var replacementStageFactors = new List<ValueTuple<Stage, LoadStageFactors>>();
                        // Kept entries are collected first and the dictionary is cleared only
                        // after the loop, so it is not modified while being enumerated.
                        foreach (var entry in jointBlockLoadCondition.StageFactors.OrderedStageValues())
                        {
                            if (jointBlockLoadCondition.StageFactors.ProjectContainsStage(entry.Key))
                            {
                                replacementStageFactors.Add((entry.Key, entry.Value));
                            }
                        }

                        // Clear Dictionary and Add Entries to StageFactors again.
                        jointBlockLoadCondition.StageFactors.Clear();
                        jointBlockLoadCondition.StageFactors.AddRange(replacementStageFactors);
                    }
                }
                // Runs whenever node and operation both exist, even when the applied property is
                // not a JointBlockLoadConditionsBase.
                _node.storeAppliedProperties();
            }
            return true;
        }
    }
}
