// Stand-in for the host's plug-in SDK: passes an event to every subscriber that handles its type.
namespace Maps.Plugins.ViewModels.Messaging
{
    public interface IEventAggregator
    {
        /// <summary>Subscribes each IHandle&lt;T&gt; that the subscriber implements.</summary>
        void Subscribe(object subscriber);

        void PublishOnCurrentThread(object message);
    }
}
