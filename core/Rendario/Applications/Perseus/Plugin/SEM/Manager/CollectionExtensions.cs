using System.Collections.Generic;
using System.Linq;

namespace Rendario.Applications.Perseus.Plugin.SEM.Manager
{
    public static class CollectionExtensions
    {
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
