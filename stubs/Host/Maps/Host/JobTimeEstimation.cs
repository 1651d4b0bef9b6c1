// Stand-in for the host program: keeps the remaining time that each job reports.
using System;
using System.Collections.Concurrent;
using Maps.Plugins.Interfaces.Services.JobControl;

namespace Maps.Host
{
    public class JobTimeEstimation : IJobControlTimeEstimationContainerService
    {
        private readonly ConcurrentDictionary<Guid, TimeSpan?> remaining = new ConcurrentDictionary<Guid, TimeSpan?>();

        public event EventHandler<JobTimeRemainingEventArgs> JobTimeRemainingChanged;

        public TimeSpan? GetJobRemainingTime(Guid jobGuid)
        {
            return remaining.TryGetValue(jobGuid, out var time) ? time : null;
        }

        public void Report(Guid jobGuid, TimeSpan? remainingTime)
        {
            remaining[jobGuid] = remainingTime;
            JobTimeRemainingChanged?.Invoke(this, new JobTimeRemainingEventArgs(jobGuid, remainingTime));
        }
    }
}
