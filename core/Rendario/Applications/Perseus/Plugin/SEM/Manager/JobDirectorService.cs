/*
 * Turns the host director's state changes, and the running job's JobState changes, into one
 * StateChanged event. Each director change moves the PropertyChanged subscription to the
 * director's current job, so at most one job is watched at a time. Each event carries a freshly
 * built State.
 */
using System;
using System.ComponentModel;
using Maps.Common.PerseusBase;
using Maps.Common.PerseusBase.Jobs;
using Plugin.SEM.Interfaces;

namespace Rendario.Applications.Perseus.Plugin.SEM.Manager
{
    /// <summary>
    /// Watches the host's job director and the job that it runs; a change of either raises StateChanged.
    /// </summary>
    public class JobDirectorService : IJobDirectorService
    {
        /// <summary>
        /// The job whose PropertyChanged is currently subscribed, or null.
        /// </summary>
        private IJob watchedJob;

        public JobDirectorService(IAcquisitionJobDirector acquisitionJobDirector)
        {
            AcquisitionJobDirector = acquisitionJobDirector;
            // Every director state change re-checks the current job, even when that job has not
            // changed.
            acquisitionJobDirector.StateChanged += (sender, e) => WatchCurrentJob();
        }

        public IAcquisitionJobDirector AcquisitionJobDirector { get; }

        /// <summary>The current job's own state when it tells one, else the director's.</summary>
        public JobDirectorState State
        {
            get
            {
                var job = AcquisitionJobDirector.CurrentJob;
                // A current job that is not an IJob still counts as present, but the director's
                // own state is reported.
                return new JobDirectorState(job != null, job as IJob, (job as IJob)?.JobState ?? AcquisitionJobDirector.State);
            }
        }

        public event EventHandler<JobDirectorState> StateChanged;

        private void WatchCurrentJob()
        {
            // Unsubscribing from the previous job first keeps a replaced job from raising
            // StateChanged later.
            if (watchedJob != null)
            {
                watchedJob.PropertyChanged -= Job_PropertyChanged;
            }
            watchedJob = AcquisitionJobDirector.CurrentJob as IJob;
            if (watchedJob != null)
            {
                watchedJob.PropertyChanged += Job_PropertyChanged;
            }
            StateChanged?.Invoke(this, State);
        }

        private void Job_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only JobState changes matter; other property changes of the job are ignored.
            if (e.PropertyName == nameof(IJob.JobState))
            {
                StateChanged?.Invoke(this, State);
            }
        }
    }
}
