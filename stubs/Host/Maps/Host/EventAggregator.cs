// Stand-in for the host program: hands each event to the subscribers that handle its type, on the calling thread.
using System.Collections.Generic;
using System.Linq;
using Maps.Plugins.ViewModels.Messaging;

namespace Maps.Host
{
    public class EventAggregator : IEventAggregator
    {
        private readonly List<object> subscribers = new List<object>();

        public void Subscribe(object subscriber)
        {
            subscribers.Add(subscriber);
        }

        public void PublishOnCurrentThread(object message)
        {
            var handlerType = typeof(IHandle<>).MakeGenericType(message.GetType());
            foreach (var subscriber in subscribers.Where(handlerType.IsInstanceOfType).ToList())
            {
                handlerType.GetMethod(nameof(IHandle<object>.Handle)).Invoke(subscriber, new[] { message });
            }
        }
    }
}
