using System.Collections.Generic;
using System.Linq;
using devDept.Geometry;

namespace EntityOperators
{
    public static class Extensions
    {
        /// <summary>True when every id is an index of the list.</summary>
        public static bool IsValidIndex<T>(this IList<T> list, params int[] ids) =>
            list != null && ids.All(i => i >= 0 && i < list.Count);

        /// <summary>The items at the given indices, in their order; invalid indices are skipped.</summary>
        public static List<T> SubSet<T>(this IList<T> list, IEnumerable<int> ids) =>
            list == null || ids == null ? null : ids.Where(i => list.IsValidIndex(i)).Select(i => list[i]).ToList();

        /// <summary>The items that are not null.</summary>
        public static IEnumerable<T> WhereInstanced<T>(this IEnumerable<T> items) where T : class => items?.Where(i => i != null);

        /// <summary>The non-null items; none for a null sequence.</summary>
        public static IEnumerable<T> GetInstanced<T>(this IEnumerable<T> items) where T : class => items?.WhereInstanced() ?? Enumerable.Empty<T>();

        public static void AddRange<T>(this HashSet<T> set, IEnumerable<T> items)
        {
            foreach (T item in items) set.Add(item);
        }

        public static double AbsDist(this Point3D a, Point3D b) => a.DistanceTo(b);

        /// <summary>Copies the coordinates of q into p.</summary>
        public static void UpdateCoordinates(this Point3D p, Point3D q)
        {
            p.X = q.X; p.Y = q.Y; p.Z = q.Z;
        }
    }
}
