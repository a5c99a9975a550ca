using System.Collections.Generic;

namespace EntityOperators.Map
{
    /// <summary>
    /// A multimap: each key holds a set of values.
    /// </summary>
    public class KeyedHashset<K, V> : Dictionary<K, HashSet<V>>
    {
        public KeyedHashset() { }

        public KeyedHashset(int capacity) : base(capacity) { }

        public void Add(K key, V value)
        {
            if (!TryGetValue(key, out var set))
                base.Add(key, set = new HashSet<V>());
            set.Add(value);
        }

        public void Add(K key, IEnumerable<V> values)
        {
            if (!TryGetValue(key, out var set))
                base.Add(key, set = new HashSet<V>());
            set.UnionWith(values);
        }

        /// <summary>Joins the values to the key's set rather than refusing a key that is there.</summary>
        public new void Add(K key, HashSet<V> values) => Add(key, (IEnumerable<V>)values);

        /// <summary>Each value to the keys that hold it.</summary>
        public KeyedHashset<V, K> InverseMap(int capacity = 0)
        {
            var map = new KeyedHashset<V, K>(capacity);
            foreach (var kv in this)
                foreach (var v in kv.Value)
                    map.Add(v, kv.Key);
            return map;
        }
    }
}
