using JointBlock_Model;
using RFC;
using AlroRio.Model;
using System;
using System.Collections.Generic;

namespace AlroRio
{
    /// <summary>
    /// <see cref="UndoableAction"/> for handling <see cref="MaterialData.StageFactors"/> when Stage Changes occur.
    /// </summary>
    /// <see cref="HandleMaterialDataStageChangedPreAction"/>
    public class HandleMaterialDataStageChangedPostAction : StageChangedPostAction
    {
        private MaterialData _materialData;

        public HandleMaterialDataStageChangedPostAction(MaterialData materialData)
        {
            _materialData = materialData;
        }

        public override bool Do()
        {
            // Store Existing Factors.
            var replacementStageFactors = new List<ValueTuple<Stage, MaterialStageFactors>>();
            // The entries are collected into a separate list before clearing, since the dictionary
            // cannot be cleared while it is being enumerated.
            foreach (var entry in _materialData.StageFactors.OrderedStageValues())
            {
                // Entries for stages no longer in the project are dropped; the rest keep their
                // stage order.
                if (_materialData.StageFactors.ProjectContainsStage(entry.Key))
                {
                    replacementStageFactors.Add((entry.Key, entry.Value));
                }
            }

            // Clear Dictionary and Add Entries to StageFactors again.
            _materialData.StageFactors.Clear();
            // Rebuilding from the ordered list keeps the surviving factors in stage order after
            // stages are added or removed.
            _materialData.StageFactors.AddRange(replacementStageFactors);
            return true;
        }
    }
}
