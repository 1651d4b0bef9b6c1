namespace Plugin.SEM.Interfaces
{
    /// <summary>
    /// The plug-in's engine that runs its serial block-face job for the host's job director, and the ways to stop
    /// the job.
    /// </summary>
    public interface ISemJobEngineAdapter
    {
        /// <summary>Stops the job at once, keeping what was acquired.</summary>
        void Abort();

        /// <summary>Stops the job after the current cut, so that it may go on later.</summary>
        void Pause();

        /// <summary>Stops the job before its next cut.</summary>
        void StopBeforeCut();
    }
}
