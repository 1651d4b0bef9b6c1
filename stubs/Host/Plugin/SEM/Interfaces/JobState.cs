// Stand-in for the host's job director and job states, declared in the namespace where the plug-in reads them.
namespace Plugin.SEM.Interfaces
{
    public enum JobState
    {
        // Available is the director's idle state under its other name; declared first so that the name stays Idle.
        Available = 0,
        Idle = 0,
        Busy,
        Paused,
        Initializing,
        Started,
        RequestingStop,
        Interrupting,
        Canceled,
        Finished,
    }
}
