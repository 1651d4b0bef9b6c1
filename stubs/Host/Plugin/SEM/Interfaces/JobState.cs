// Stand-in for the host's job director and job states, declared in the namespace where the plug-in reads them.
namespace Plugin.SEM.Interfaces
{
    public enum JobState
    {
        Idle,
        Busy,
        Paused,
        Available,
        Initializing,
        Started,
        RequestingStop,
        Interrupting,
        Canceled,
        Finished,
    }
}
