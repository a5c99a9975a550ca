using System.Linq;

namespace RFC.StageFactors
{
    public partial class StageDictionary<T>
    {
        /// <summary>
        /// Keeps the dictionary in its stored form, changes only: entries that repeat the value in force before
        /// them are dropped (the value each stage sees stays the same). A node read from a file is archived so.
        /// </summary>
        public void Archive()
        {
            T previous = DefaultValue;
            foreach (var kv in OrderedStageValues().ToList())
            {
                if (Equals(kv.Value, previous))
                    Remove(kv.Key);
                else
                    previous = kv.Value;
            }
        }
    }
}
