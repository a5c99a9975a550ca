/*
 * Names the block categories a results view can show, each a display name bound to a predicate
 * over ComputedBlock. There are two fixed sets, one for normal mode and one for combined-block
 * mode. ResolveResultSetOrDefault keeps the current choice when the active set still holds it, and
 * otherwise falls back to that set's first entry. The predicates read StatsResults when present
 * and otherwise KinematicBlockResults.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SolveTor
{
    public class ThingsAComputedBlockCanBe
    {
        /// <summary>
        /// Decides whether a block belongs to this category; set once in the private constructor.
        /// </summary>
        public readonly Func<ComputedBlock, bool> predicate;

        public static IEnumerable<ThingsAComputedBlockCanBe> AllResultsSet()
        {                            
            yield return FailedBlock;
            yield return RemovableBlock;
            yield return AllBlock;
            yield return ExcavationBlock;
        }

        public static IEnumerable<ThingsAComputedBlockCanBe> CombinedResultsSet()
        {
            yield return RemovableCombinedBlock;
            yield return FailedCombinedBlock;
        }

        public static IEnumerable<ThingsAComputedBlockCanBe> ResultsSetForCombinedBlocksMode(bool isCombinedBlocksMode)
        {
            return isCombinedBlocksMode ? CombinedResultsSet() : AllResultsSet();
        }

        public static ThingsAComputedBlockCanBe ResolveResultSetOrDefault(
            ThingsAComputedBlockCanBe current,
            IEnumerable<ThingsAComputedBlockCanBe> availableOptions)
        {
            // Materialized once, so Contains and the index read do not enumerate the iterator
            // twice; null or empty options give null.
            List<ThingsAComputedBlockCanBe> options = availableOptions?.ToList();
            if (options == null || options.Count == 0)
            {
                return null;
            }

            // Matching is by reference, since the class does not override Equals. FailedBlock and
            // FailedCombinedBlock share a predicate but are separate objects, so resolving
            // FailedBlock against CombinedResultsSet returns RemovableCombinedBlock, its first
            // entry.
            return current != null && options.Contains(current)
                ? current
                : options[0];
        }

        public static readonly ThingsAComputedBlockCanBe FailedBlock =
            new ThingsAComputedBlockCanBe("Failed Unit", IsBlockFailed);

        public static readonly ThingsAComputedBlockCanBe RemovableBlock =
            new ThingsAComputedBlockCanBe("Removable Unit", IsBlockRemovable);

        public static readonly ThingsAComputedBlockCanBe AllBlock =
            new ThingsAComputedBlockCanBe("All Unit", IsBlockNotSmall);

        public static readonly ThingsAComputedBlockCanBe ExcavationBlock =
            new ThingsAComputedBlockCanBe("Excavation Unit", DoesBlockHaveExcavationFace);

        public static readonly ThingsAComputedBlockCanBe RemovableCombinedBlock =
            new ThingsAComputedBlockCanBe("Removable Combined", IsBlockRemovable);

        public static readonly ThingsAComputedBlockCanBe FailedCombinedBlock =
            new ThingsAComputedBlockCanBe("Failed Combined", IsBlockFailed);

        private ThingsAComputedBlockCanBe(string name, Func<ComputedBlock, bool> predicate)
        {
            DisplayName = name;
            this.predicate = predicate;
        }

        public string DisplayName { get; }
        /// <summary>
        /// For example, "Failed Unit" becomes "Failed Unit Blocks".
        /// </summary>
        public string DisplayNameIncludingBlock => $"{DisplayName} Blocks";
        
        private static bool IsBlockFailed(ComputedBlock block)
        {
            if (block.StatsResults == null)
            {
                return block.KinematicBlockResults?.IsFailing ?? false;
            }

            // With StatsResults present, the block counts as failed when GetNumFailing for its
            // BlockID is above zero.
            return block.StatsResults?.GetNumFailing(block.BlockID) > 0;
        }

        private static bool IsBlockRemovable(ComputedBlock block)
        {
            if (block.StatsResults == null)
            {
                return block.KinematicBlockResults?.IsRemovable ?? false;
            }
            return block.StatsResults?.GetNumRemovable(block.BlockID) > 0;
        }

        /// <summary>
        /// True only when kinematic results exist and IsSmall is false; a block with no results is
        /// excluded.
        /// </summary>
        private static bool IsBlockNotSmall(ComputedBlock block)
        {
            return block.KinematicBlockResults?.IsSmall == false;
        }

        private static bool DoesBlockHaveExcavationFace(ComputedBlock block) 
        {
            // A null result makes the lifted comparison false, so only a positive free-face area
            // counts.
            return block.KinematicBlockResults?.FreeFaceArea > 0.0;
        }
    }
}
