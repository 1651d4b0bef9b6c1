// Stand-in for the host's common library: the host's job director that runs acquisition jobs.
using System;

namespace Maps.Common.PerseusBase
{
    public interface IAcquisitionJobDirector : IJobDirector
    {
        event EventHandler QueuedJobsChanged;

        bool CanPreemptJob();

        bool CanQueueJob(object jobParameters);

        void PreemptJob(object jobParameters);
    }
}
