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

        void QueueJob(object jobParameters);

        void RemoveQueuedJob(object jobParameters);

        /// <summary>The running or queued job of type T that acquires the layer and passes the filter, or null.</summary>
        T GetJobFromLayer<T>(Guid layerGuid, bool includeRunning, bool includeQueued, Func<T, bool> filter) where T : class;

        bool IsLayerInJob<T>(Guid layerGuid, bool includeRunning, bool includeQueued, Func<T, bool> filter) where T : class;
    }
}
