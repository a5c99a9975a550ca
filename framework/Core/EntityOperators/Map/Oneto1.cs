/*
 * Holds a pair of dictionaries, filled together by Add, so each key finds its value and each value
 * finds its key.
 */
using System.Collections.Generic;

namespace EntityOperators.Map
{
    /// <summary>
    /// A one-to-one relation, looked up either way.
    /// </summary>
    public class Oneto1<K, V>
    {
        public Dictionary<K, V> ForwardDictionary { get; } = new Dictionary<K, V>();
        public Dictionary<V, K> Reverse { get; } = new Dictionary<V, K>();

        public void Add(K key, V value)
        {
            // A key already present throws here, before Reverse is touched.
            ForwardDictionary.Add(key, value);
            Reverse.Add(value, key);
        }
    }
}
