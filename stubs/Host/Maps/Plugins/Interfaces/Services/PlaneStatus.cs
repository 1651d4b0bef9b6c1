// Stand-in for the host's plug-in SDK: how far the shown plane of a z-stack is processed.
namespace Maps.Plugins.Interfaces.Services
{
    public enum PlaneStatus
    {
        NotDone,
        Acquired,
        Processing,
        Processed,
    }
}
