using System.Collections.Generic;
using System.Linq;

namespace Rendario.Applications.Perseus.Plugin.SEM.Manager
{
    public static class CollectionExtensions
    {
        public static void RemoveRange<T>(this ICollection<T> items, IEnumerable<T> itemsToRemove)
        {
            foreach (var item in itemsToRemove.ToList())
            {
                items.Remove(item);
            }
        }

        /// <summary>Inserts the item before the first that the comparer puts after it.</summary>
        public static void AddSorted<T>(this IList<T> items, T item, IComparer<T> comparer)
        {
            var index = 0;
            while (index < items.Count && comparer.Compare(items[index], item) <= 0)
            {
                index++;
            }
            items.Insert(index, item);
        }

        /// <summary>A copy of the items as they are now, which later changes of the source leave alone.</summary>
        public static List<T> ToSafeList<T>(this IEnumerable<T> items)
        {
            lock (items)
            {
                return items.ToList();
            }
        }
    }
}
