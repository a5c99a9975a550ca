using System.Collections.Generic;
using System.Linq;

namespace RFC
{
    public static class CollectionExtensions
    {
        /// <summary>Removes each of the items from the collection.</summary>
        public static void RemoveRange<T>(this ICollection<T> collection, IEnumerable<T> items)
        {
            foreach (T item in items.ToList())
                collection.Remove(item);
        }
    }
}
