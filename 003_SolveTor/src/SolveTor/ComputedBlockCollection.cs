/*
 * Holds a fixed set of computed blocks in the order they were given and lets callers look them up
 * by string BlockID or by integer ModelerBlockID. The constructor fills one list and two
 * dictionaries in a single pass. No member changes them afterwards, so the three views stay in
 * step. Plain enumeration yields blocks in list order, while the explicit key-value enumerators
 * follow the dictionaries.
 */
using System.Collections;
using System.Collections.Generic;

namespace SolveTor
{
    public class ComputedBlockCollection : IReadOnlyDictionary<int, ComputedBlock>,
        IReadOnlyDictionary<string, ComputedBlock>, IEnumerable<ComputedBlock>
    {
        /// <summary>
        /// Keeps insertion order and backs Count, Values, the int indexer and plain enumeration.
        /// </summary>
        private readonly List<ComputedBlock> listComputedBlocks;
        private readonly Dictionary<string, ComputedBlock> hashByBlockID;
        private readonly Dictionary<int, ComputedBlock> hashByModelerID;

        public ComputedBlockCollection(IEnumerable<ComputedBlock> blocks)
        {
            // When the source reports a count through non-generic ICollection (arrays and List<T>
            // do), all three stores are presized to avoid regrowth; other sequences start empty
            // and grow.
            if (blocks is ICollection collection)
            {
                listComputedBlocks = new List<ComputedBlock>(collection.Count);
                hashByBlockID = new Dictionary<string, ComputedBlock>(collection.Count);
                hashByModelerID = new Dictionary<int, ComputedBlock>(collection.Count);
            }
            else
            {
                listComputedBlocks = new List<ComputedBlock>();
                hashByBlockID = new Dictionary<string, ComputedBlock>();
                hashByModelerID = new Dictionary<int, ComputedBlock>();
            }

            foreach (var computedBlock in blocks)
            {
                listComputedBlocks.Add(computedBlock);
                // Dictionary.Add throws on a duplicate or null key, so two blocks sharing a
                // BlockID or a ModelerBlockID make construction fail.
                hashByBlockID.Add(computedBlock.BlockID, computedBlock);
                hashByModelerID.Add(computedBlock.ModelerBlockID, computedBlock);
            }
        }

        /// <summary>
        /// Indexes by list position, so this[0] is the first block enumerated from the
        /// constructor's input.
        /// </summary>
        public ComputedBlock this[int key] => listComputedBlocks[key];

        public ComputedBlock this[string key] => hashByBlockID[key];

        public int Count => listComputedBlocks.Count;

        /// <summary>
        /// Int keys come from ModelerBlockID, the same key that ContainsKey(int) and
        /// TryGetValue(int) consult.
        /// </summary>
        public IEnumerable<int> Keys => hashByModelerID.Keys;

        IEnumerable<string> IReadOnlyDictionary<string, ComputedBlock>.Keys => hashByBlockID.Keys;

        public IEnumerable<ComputedBlock> Values => listComputedBlocks;

        public bool ContainsKey(int key)
        {
            return hashByModelerID.ContainsKey(key);
        }

        public bool ContainsKey(string key)
        {
            return hashByBlockID.ContainsKey(key);
        }

        public IEnumerator<ComputedBlock> GetEnumerator()
        {
            return listComputedBlocks.GetEnumerator();
        }

        public bool TryGetValue(int key, out ComputedBlock value)
        {
            return hashByModelerID.TryGetValue(key, out value);
        }

        public bool TryGetValue(string key, out ComputedBlock value)
        {
            return hashByBlockID.TryGetValue(key, out value);
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        IEnumerator<KeyValuePair<int, ComputedBlock>> IEnumerable<KeyValuePair<int, ComputedBlock>>.GetEnumerator()
        {
            return hashByModelerID.GetEnumerator();
        }

        IEnumerator<KeyValuePair<string, ComputedBlock>> IEnumerable<KeyValuePair<string, ComputedBlock>>.
            GetEnumerator()
        {
            return hashByBlockID.GetEnumerator();
        }
    }
}
