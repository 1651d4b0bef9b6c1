using Maps.Common.PerseusBase.Jobs;

namespace Plugin.SEM.Interfaces
{
    /// <summary>
    /// The job director's state at one moment: whether it runs a job, the job, and the job's state.
    /// </summary>
    public class JobDirectorState
    {
        public JobDirectorState(bool aJobIsRunning, IJob currentJob, JobState currentState)
        {
            AJobIsRunning = aJobIsRunning;
            CurrentJob = currentJob;
            CurrentState = currentState;
        }

        public bool AJobIsRunning { get; }

        public IJob CurrentJob { get; }

        public JobState CurrentState { get; }
    }
}
