// Stand-in for the host's plug-in SDK: a job's new remaining time.
using System;

namespace Maps.Plugins.Interfaces.Services.JobControl
{
    public class JobTimeRemainingEventArgs : EventArgs
    {
        public JobTimeRemainingEventArgs(Guid jobGuid, TimeSpan? remainingTime)
        {
            JobGuid = jobGuid;
            RemainingTime = remainingTime;
        }

        public Guid JobGuid { get; }

        public TimeSpan? RemainingTime { get; }
    }
}
