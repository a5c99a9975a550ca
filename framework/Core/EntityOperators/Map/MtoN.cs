using System.Linq;

namespace EntityOperators.Map
{
    /// <summary>
    /// A many-to-many relation: each M holds a set of N, and Reverse looks up the Ms of an N as it
    /// stood at the last UpdateTable.
    /// </summary>
    public class MtoN<M, N> : KeyedHashset<M, N>
    {
        public ILookup<N, M> Reverse { get; private set; } = Enumerable.Empty<(M, N)>().ToLookup(p => p.Item2, p => p.Item1);

        public void UpdateTable()
        {
            Reverse = this.SelectMany(kv => kv.Value.Select(n => (kv.Key, n))).ToLookup(p => p.n, p => p.Key);
        }
    }
}
