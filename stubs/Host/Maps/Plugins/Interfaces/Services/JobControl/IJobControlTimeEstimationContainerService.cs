// Stand-in for the host's plug-in SDK: the remaining time of each job, as the jobs estimate it.
using System;

namespace Maps.Plugins.Interfaces.Services.JobControl
{
    public interface IJobControlTimeEstimationContainerService
    {
        event EventHandler<JobTimeRemainingEventArgs> JobTimeRemainingChanged;

        TimeSpan? GetJobRemainingTime(Guid jobGuid);
    }
}
