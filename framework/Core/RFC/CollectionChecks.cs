using System;
using System.Collections.Generic;
using System.Linq;

namespace RFC
{
    public static class CollectionChecks
    {
        /// <summary>Does the action on each item in order.</summary>
        public static void ForEach<T>(this IEnumerable<T> items, Action<T> action)
        {
            foreach (T item in items)
                action(item);
        }

        /// <summary>The item as a sequence of one.</summary>
        public static IEnumerable<T> GetEnumerable<T>(this T item)
        {
            yield return item;
        }

        /// <summary>Throws when a key maps to null (a record that should have been filled).</summary>
        public static void CheckForNullValues<TKey, TValue>(this IDictionary<TKey, TValue> dictionary) where TValue : class
        {
            var missing = dictionary.Where(kv => kv.Value == null).Select(kv => kv.Key).ToList();
            if (missing.Count > 0)
                throw new ArgumentNullException(nameof(dictionary), "No value for " + string.Join(", ", missing));
        }
    }
}
