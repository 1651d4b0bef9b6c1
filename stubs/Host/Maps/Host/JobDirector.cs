// Stand-in for the host program: the job director; a pre-empted job runs until the caller finishes it.
using System;
using System.Collections.Generic;
using Maps.Common.PerseusBase;
using Plugin.SEM.Interfaces;

namespace Maps.Host
{
    public class JobDirector : IAcquisitionJobDirector
    {
        public object CurrentJob { get; private set; }

        public JobState State => CurrentJob == null ? JobState.Idle : JobState.Busy;

        public event EventHandler<CurrentJobChangedEventArgs> CurrentJobChanged;

        public event EventHandler StateChanged;

        public event EventHandler QueuedJobsChanged;

        public bool CanPreemptJob()
        {
            return CurrentJob == null;
        }

        public bool CanQueueJob(object jobParameters)
        {
            return jobParameters != null;
        }

        public void PreemptJob(object jobParameters)
        {
            Run(jobParameters);
        }

        /// <summary>The stand-in runs one job at a time and queues none.</summary>
        public T GetJobFromLayer<T>(Guid layerGuid, bool includeRunning, bool includeQueued, Func<T, bool> filter) where T : class
        {
            return includeRunning && CurrentJob is T job && job is ITileLayerJobParameters parameters && parameters.TileLayerGuid == layerGuid
                && (filter == null || filter(job)) ? job : null;
        }

        public bool IsLayerInJob<T>(Guid layerGuid, bool includeRunning, bool includeQueued, Func<T, bool> filter) where T : class
        {
            return GetJobFromLayer(layerGuid, includeRunning, includeQueued, filter) != null;
        }

        public List<object> Queue { get; } = new List<object>();

        public void QueueJob(object jobParameters)
        {
            Queue.Add(jobParameters);
            QueuedJobsChanged?.Invoke(this, EventArgs.Empty);
        }

        public void RemoveQueuedJob(object jobParameters)
        {
            if (Queue.Remove(jobParameters))
            {
                QueuedJobsChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public void Start()
        {
            if (CurrentJob == null && Queue.Count > 0)
            {
                var job = Queue[0];
                Queue.RemoveAt(0);
                QueuedJobsChanged?.Invoke(this, EventArgs.Empty);
                Run(job);
            }
        }

        public void Stop()
        {
            FinishCurrentJob();
        }

        public void FinishCurrentJob()
        {
            Run(null);
        }

        private void Run(object job)
        {
            CurrentJob = job;
            CurrentJobChanged?.Invoke(this, new CurrentJobChangedEventArgs(job));
            StateChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
