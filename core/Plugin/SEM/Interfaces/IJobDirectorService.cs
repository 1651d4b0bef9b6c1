using System;
using Maps.Common.PerseusBase;

namespace Plugin.SEM.Interfaces
{
    /// <summary>
    /// The host's job director as the plug-in watches it: its whole state at once, raised on each change.
    /// </summary>
    public interface IJobDirectorService
    {
        JobDirectorState State { get; }

        event EventHandler<JobDirectorState> StateChanged;

        IAcquisitionJobDirector AcquisitionJobDirector { get; }
    }
}
