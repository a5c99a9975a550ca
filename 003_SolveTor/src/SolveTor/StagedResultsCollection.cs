/*
 * Holds one results object per stage name, each created empty up front, and exposes them read-only
 * both as a plain collection and as a dictionary keyed by stage name.
 */
using System.Collections;
using System.Collections.Generic;

namespace SolveTor
{
    public class StagedResultsCollection : IReadOnlyCollection<ResultsForAStage>, IReadOnlyDictionary<string, ResultsForAStage>
    {
        Dictionary<string, ResultsForAStage> resultsByStage;

        /// <summary>
        /// Throws on a duplicate stage name because Dictionary.Add rejects repeated keys.
        /// </summary>
        public StagedResultsCollection(IEnumerable<string> stages) {
            resultsByStage = new Dictionary<string, ResultsForAStage>();

            foreach(var stage in stages) {
                resultsByStage.Add(stage, new ResultsForAStage(stage));
            }
        }

        #region IReadOnlyDictionary Methods
        public ResultsForAStage this[string key] => resultsByStage[key];

        public int Count => resultsByStage.Count;

        public IEnumerable<string> Keys => resultsByStage.Keys;

        public IEnumerable<ResultsForAStage> Values => resultsByStage.Values;

        public bool ContainsKey(string key) => resultsByStage.ContainsKey(key);

        /// <summary>
        /// Plain enumeration yields only the stage results; enumerating through the dictionary
        /// interface yields name and result pairs.
        /// </summary>
        public IEnumerator<ResultsForAStage> GetEnumerator() => resultsByStage.Values.GetEnumerator();

        public bool TryGetValue(string key, out ResultsForAStage value) => resultsByStage.TryGetValue(key, out value);

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        IEnumerator<KeyValuePair<string, ResultsForAStage>> IEnumerable<KeyValuePair<string, ResultsForAStage>>.GetEnumerator() => resultsByStage.GetEnumerator();
        #endregion
    }
}
