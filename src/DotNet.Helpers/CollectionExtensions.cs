using System.Collections.Generic;
using System.Linq;

namespace DotNet.Helpers
{
    public static class CollectionExtensions
    {
        /// <summary>
        /// The items are taken before the first one is added, so a lazy query over the same
        /// collection is read once.
        /// </summary>
        public static void AddRange<T>(this ICollection<T> collection, IEnumerable<T> items)
        {
            foreach (var item in items.ToList())
                collection.Add(item);
        }

        /// <summary>
        /// The items are taken before the first one is removed, so a lazy query over the same
        /// collection does not change while it is read.
        /// </summary>
        public static void RemoveRange<T>(this ICollection<T> collection, IEnumerable<T> items)
        {
            foreach (var item in items.ToList())
                collection.Remove(item);
        }
    }
}
