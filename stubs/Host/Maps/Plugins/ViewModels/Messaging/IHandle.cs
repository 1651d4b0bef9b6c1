// Stand-in for the host's plug-in SDK: a subscriber to the events of one type.
namespace Maps.Plugins.ViewModels.Messaging
{
    public interface IHandle<in T>
    {
        void Handle(T message);
    }
}
