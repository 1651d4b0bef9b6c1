using System.Collections.Concurrent;

namespace Plugin.SEM.Datastructures
{
    /// <summary>
    /// A dictionary that several threads may change at once.
    /// </summary>
    public class ValueNotifyingConcurrentDictionary<TKey, TValue> : ConcurrentDictionary<TKey, TValue>
    {
    }
}
