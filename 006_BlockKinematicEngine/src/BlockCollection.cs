/*
 * Tracks block definitions and their computed results, and lets small blocks be glued into bigger
 * host blocks so that later queries treat a glued group as one block. Results are indexed by
 * BlockID at construction. AddMergedBlock appends glue records, and GetBlockDefinition and
 * GetComputedBlock check these records before the plain lookups. A member of a glued group
 * therefore resolves to the host's results and to the glued mega-block definition. The failure,
 * small-block and adjacency queries all build on these resolved lookups, so glue records must be
 * added before asking which blocks fail or come next.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BlockGenerator;

namespace BlockKinematicEngine
{
    public class BlockCollection
    {
        private List<BlockDefinition> _blockDefinitions;
        private IList<BlockResults> _blockResults;
        /// <summary>
        /// Built with ToDictionary, so duplicate BlockIDs in the input results throw in the
        /// constructor.
        /// </summary>
        private Dictionary<string, BlockResults> block_id_to_computed_block;
        /// <summary>
        /// Glue records in the order they were added; a member id matches the last record in
        /// GetBlockDefinition but the first in GetComputedBlock.
        /// </summary>
        private List<SmallBlockGluedBiggerToBlock> merged_blocks = new();

        /// <summary>
        /// Pairs a glued mega-block definition with the id of the host block whose results stand
        /// for the whole group.
        /// </summary>
        private class SmallBlockGluedBiggerToBlock
        {
            public MegaBlockDefinition Block;
            public string MainBlockId;
        }

        public BlockCollection(List<BlockDefinition> blockDefinitions, IList<BlockResults> blockResults)
        {
            _blockDefinitions = blockDefinitions;
            _blockResults = blockResults;
            block_id_to_computed_block = blockResults.ToDictionary(b => b.BlockID, b => b);
        }

        public BlockDefinition? GetBlockDefinition(string id, bool ignoreMergedBlocks = false)
        {
            if (!ignoreMergedBlocks)
            {
                // The latest glue record listing the id wins: a host glued again is recorded again,
                // with all its members.
                var glued_block = merged_blocks.LastOrDefault(b => b.Block.BlockIDsMerged.Contains(id));
                if (glued_block != null)
                {
                    return glued_block.Block;
                }
            }

            return _blockDefinitions.FirstOrDefault(b => b.BlockID == id);
        }

        public IEnumerable<BlockDefinition> GetFailedBlockDefinitionsWithMegaBlocks()
        {
            return block_id_to_computed_block.Values
               .Where(x => x.IsFailing)
               .Select(x => GetBlockDefinition(x.BlockID));
        }

        public IEnumerable<BlockDefinition> GetFailedBlockDefinitionsWithoutMegaBlocks()
        {
            return block_id_to_computed_block.Values
               .Where(x => x.IsFailing)
               .Select(x => GetBlockDefinition(x.BlockID, true));
        }

        /// <summary>
        /// Resolves an id to the results that represent it. It first tries the id as a mega-block's
        /// own id, then as a member of a glued group, and both cases yield the host's results.
        /// Otherwise it returns the block's own entry, or null. After B is glued into host A,
        /// asking for B returns A's results.
        /// </summary>
        public BlockResults? GetComputedBlock(string id)
        {
            BlockResults? ret = null;

            var maybe_merged_block = merged_blocks.FirstOrDefault(b => b.Block.BlockID == id);
            if (maybe_merged_block != null)
            {
                if (block_id_to_computed_block.TryGetValue(maybe_merged_block.MainBlockId, out ret))
                {
                    return ret;
                }
            }

            maybe_merged_block = merged_blocks.FirstOrDefault(b => b.Block.BlockIDsMerged.Contains(id));
            if (maybe_merged_block != null)
            {
                if (block_id_to_computed_block.TryGetValue(maybe_merged_block.MainBlockId, out ret))
                {
                    return ret;
                }
            }

            block_id_to_computed_block.TryGetValue(id, out ret);
            return ret;
        }

        /// <summary>
        /// The host's results receive the other member ids, and each member's results are flagged
        /// as glued so that GetSmallBlockIds stops offering them. For example, BlockIDsMerged {A,
        /// B, C} with host A sets A's MergedSmallBlockIDs to [B, C] and flags B and C.
        /// </summary>
        public void AddMergedBlock(MegaBlockDefinition megablock, string big_block_id)
        {
            var merged_ids = megablock.BlockIDsMerged
               .Where(id => id != big_block_id)
               .ToArray();
            var block_results = GetComputedBlock(big_block_id);
            if (block_results != null)
            {
                block_results.MergedSmallBlockIDs = merged_ids;
            }

            foreach (var block_id in merged_ids)
            {
                var small_block_results = GetComputedBlock(block_id);
                if (small_block_results != null)
                {
                    small_block_results.GluedToBiggerBlock = true;
                }
            }

            // The record is appended only after the flags are set, so the lookups above resolve
            // only through earlier records.
            var glued_block = new SmallBlockGluedBiggerToBlock {
                Block = megablock,
                MainBlockId = big_block_id
            };

            merged_blocks.Add(glued_block);
        }

        /// <summary>
        /// Each failing block id is followed by the ids glued into it, so a failing host A with [B,
        /// C] contributes A, B, C.
        /// </summary>
        public List<string> GetFailedBlockIDs()
        {
            return block_id_to_computed_block.Values
               .Where(x => x.IsFailing)
               .SelectMany(x => x.MergedSmallBlockIDs?.Prepend(x.BlockID) ?? [x.BlockID])
               .ToList();
        }

        /// <summary>
        /// Works from each block that failed at exactly this stage and collects the neighbours of
        /// that block and of every small block glued into it. Each neighbour is resolved through
        /// GetComputedBlock, so a glued neighbour counts as its host. A neighbour is kept only if
        /// it is neither failing nor small. The HashSet drops duplicates, and a null adjacency map
        /// yields an empty list.
        /// </summary>
        public List<string> GetNextBlocksToAnalyze(int stage, EntityOperators.Map.KeyedHashset<string, AdjacentBlockJointID> adjacency_map)
        {
            var ret = new HashSet<string>();
            foreach (var failed_block in block_id_to_computed_block.Values)
            {
                if (failed_block.FailureIteration != stage)
                {
                    continue;
                }

                if (adjacency_map != null && adjacency_map.TryGetValue(failed_block.BlockID, out var adjacents))
                {
                    foreach (var adjacent_id in adjacents)
                    {
                        var adjacent_block = GetComputedBlock(adjacent_id.BlockID);
                        if (adjacent_block.IsFailing == false && adjacent_block.IsSmall == false)
                        {
                            ret.Add(adjacent_block.BlockID);
                        }
                    }
                }

                if (failed_block.MergedSmallBlockIDs != null)
                {
                    foreach (var merged_id in failed_block.MergedSmallBlockIDs)
                    {
                        if (adjacency_map != null && adjacency_map.TryGetValue(merged_id, out var merged_adjacents))
                        {
                            foreach (var adjacent_id in merged_adjacents)
                            {
                                var adjacent_block = GetComputedBlock(adjacent_id.BlockID);
                                if (adjacent_block.IsFailing == false && adjacent_block.IsSmall == false && !ret.Contains(adjacent_block.BlockID))
                                {
                                    ret.Add(adjacent_block.BlockID);
                                }
                            }
                        }
                    }
                }
            }

            return ret.ToList();
        }

        /// <summary>
        /// Unglued small blocks, largest volume first.
        /// </summary>
        public List<string> GetSmallBlockIds()
        {
            return block_id_to_computed_block.Values
               .Where(x => x.IsSmall && !x.GluedToBiggerBlock)
               .OrderByDescending(x => x.Volume)
               .Select(x => x.BlockID)
               .ToList();
        }

        /// <summary>
        /// Returns null when no adjacency set is given. Each neighbour resolves to the results that
        /// represent it. Missing ones, those with a FactorOfSafety of -1 and removable ones are
        /// skipped. Repeats are dropped, which happens when several neighbours resolve to the same
        /// host, and the rest are ordered by decreasing volume.
        /// </summary>
        public List<string>? GetAdjacentNonRemovableBlockIdsSortedByDecreasingVolume(string small_block_id, HashSet<AdjacentBlockJointID>? adjacencies)
        {
            if (adjacencies == null)
            {
                return null;
            }

            var adjacent_ids = new List<string>();
            foreach (var adjacency in adjacencies)
            {
                var adjacent_block = GetComputedBlock(adjacency.BlockID);
                if (adjacent_block != null && adjacent_block.FactorOfSafety != -1 && !adjacent_block.IsRemovable && !adjacent_ids.Contains(adjacent_block.BlockID))
                {
                    adjacent_ids.Add(adjacent_block.BlockID);
                }
            }

            adjacent_ids = adjacent_ids.OrderByDescending(id => block_id_to_computed_block[id].Volume).ToList();
            return adjacent_ids;
        }

        public List<string> GetUncomputedBlockIds()
        {
            return block_id_to_computed_block.Values.Where(b => b.IsUncomputedBlock())
               .Select(b => b.BlockID)
               .ToList();
        }

        /// <summary>
        /// Gets the merged block created from merging bigBlockID with smallBlockID.
        /// </summary>
        public MegaBlockDefinition? GetMergedBlock(string bigBlockID, string smallBlockID)
        {
            // Both ids go through glue records, so an already glued host comes back as its
            // mega-block definition.
            BlockDefinition bigBlockDef = GetBlockDefinition(bigBlockID)!;
            BlockDefinition smallBlockDef = GetBlockDefinition(smallBlockID)!;
            if (bigBlockDef is MegaBlockDefinition bigMegaBlockDef)
            {
                // 先将块序列表转换为 BlockDefinition 列表
                var blockDefList = new List<BlockDefinition>(bigMegaBlockDef.BlockIDsMerged.Count);
                // Members are taken unglued (ignoreMergedBlocks), so the group is rebuilt from its
                // original pieces plus the new small block.
                foreach (var id in bigMegaBlockDef.BlockIDsMerged)
                {
                    blockDefList.Add(GetBlockDefinition(id, true)!);
                }
                blockDefList.Add(smallBlockDef);

                // 尝试胶合这些块创建MegaBlock
                if (BlockHelper.GlueMegaBlocks(blockDefList, out var megaBlockDefinitionList))
                {
                    // 使用新方式成功创建
                    return megaBlockDefinitionList.FirstOrDefault();
                }
            }

            // 尝试使用新方式将小块胶合到BigBlock之中
            if (BlockHelper.GlueMegaBlocks(bigBlockDef, smallBlockDef, out var mergedBlocks))
            {
                // Reached when the host is not a mega-block or regluing the member list failed;
                // the two definitions are glued directly, and the result is null if that also
                // fails.
                return mergedBlocks;
            }

            return null;
        }

        public double FindMinAdjacentFactorOfSafety(List<AdjacentBlockJointID> adjacencies)
        {
            // The start value of 100 caps the result and is returned for an empty list; neighbours
            // at 1.2 and 3.5 give 1.2.
            double min_F = 100;
            foreach (var adjacency in adjacencies)
            {
                var block = GetComputedBlock(adjacency.BlockID);
                min_F = Math.Min(min_F, block.FactorOfSafety);
            }

            return min_F;
        }
    }
}
