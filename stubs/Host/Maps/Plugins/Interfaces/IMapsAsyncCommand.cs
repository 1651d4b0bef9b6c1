// Stand-in for the host's plug-in SDK: a command whose action runs in the background.
namespace Maps.Plugins.Interfaces
{
    public interface IMapsAsyncCommand : IMapsCommand
    {
        bool IsExecuting { get; }
    }
}
