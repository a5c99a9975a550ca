using System.Collections.Generic;

namespace EntityOperators.Map
{
    /// <summary>
    /// A multimap: each key holds a list of values, in insertion order.
    /// </summary>
    public class KeyedList<K, V> : Dictionary<K, List<V>>
    {
        public KeyedList() { }

        public KeyedList(int capacity) : base(capacity) { }

        public void Add(K key, V value)
        {
            if (!TryGetValue(key, out var list))
                base.Add(key, list = new List<V>());
            list.Add(value);
        }

        public void AddRange(K key, IEnumerable<V> values)
        {
            if (!TryGetValue(key, out var list))
                base.Add(key, list = new List<V>());
            list.AddRange(values);
        }
    }
}
