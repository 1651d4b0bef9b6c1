/*
 * Keeps the shared S flags for the SBFI job: running, stopping, stop type and can-start. The
 * constructor resets them, and events from the project, slicer, microscope and director feed
 * UpdateQueue and UpdateCanStart. When the director makes jobParameters current, a lock ensures a
 * single start and the job runs on a worker. Run's finally clears the flags before re-queueing,
 * because UpdateQueue only queues a job that is not running.
 */
using System;
using System.Threading.Tasks;
using Maps.Common.PerseusBase;
using Plugin.SEM.Infrastructure;
using Plugin.SEM.Infrastructure.PublicStates;
using Plugin.SEM.Interfaces;
using Plugin.SEM.Interfaces.Enums;
using Rendario.Applications.Perseus.Plugin.SEM.MEA;

namespace Rendario.Applications.Perseus.Plugin.SEM.Manager
{
    /// <summary>
    /// Runs the serial block-face job for the host's job director. While the project's job type is SBFI the job
    /// stands in the director's queue; it may start while the director is idle, the microtome is ready and slices
    /// are left to cut. When the director runs it, the job cuts on a worker thread until it is done or asked to
    /// stop; then it leaves the director and queues again. PublicStates shows each step.
    /// </summary>
    public class SemJobEngineAdapter : ISemJobEngineAdapter, IJobEngine
    {
        private readonly IAcquisitionJobDirector jobDirector;
        private readonly ISemProjectHelper projectHelper;
        private readonly ISemMicroscopeManager microscopeManager;
        private readonly IXtuiParametersSynchronizer xtui;
        private readonly SbfiJobParameters jobParameters = new SbfiJobParameters();
        /// <summary>
        /// Guards the check-and-set of SBFIJob_IsRunning, so two CurrentJobChanged notices cannot
        /// start two jobs.
        /// </summary>
        private readonly object runLock = new object();
        /// <summary>
        /// True while jobParameters sits in the director's queue. It is cleared when the director
        /// takes the job or the job type leaves SBFI.
        /// </summary>
        private bool queued;

        public SemJobEngineAdapter(IAcquisitionJobDirector jobDirector, ISemProjectHelper projectHelper, ISemMicroscopeManager microscopeManager, IXtuiParametersSynchronizer xtui)
        {
            this.jobDirector = jobDirector;
            this.projectHelper = projectHelper;
            this.microscopeManager = microscopeManager;
            this.xtui = xtui;
            // Resets the shared states so the first start finds no leftover running or stopping
            // flag.
            S.SBFIJob_IsRunning.V = false;
            S.SBFIJob_IsStopping.V = false;
            S.SBFIJob_StopType.V = StopType.None;
            projectHelper.JobTypeService.JobTypeChanged += (sender, e) => UpdateQueue();
            projectHelper.SemProjectSettingsChanged += (sender, e) => UpdateCanStart();
            microscopeManager.Slicer.ReadyForSBFIChanged += (sender, e) => UpdateCanStart();
            microscopeManager.IsConnectedChanged += (sender, e) => UpdateCanStart();
            jobDirector.StateChanged += (sender, e) => UpdateCanStart();
            jobDirector.CurrentJobChanged += JobDirector_CurrentJobChanged;
            UpdateQueue();
        }

        public event EventHandler StateChanged;

        public void Abort()
        {
            RequestStop(StopType.AbortAndSave);
        }

        public void Pause()
        {
            RequestStop(StopType.Pause);
        }

        public void StopBeforeCut()
        {
            RequestStop(StopType.StopBeforeCut);
        }

        private void RequestStop(StopType stopType)
        {
            // A request while no job runs is dropped. Run hands the job a delegate that reads
            // SBFIJob_StopType, so a set type is seen on the job's next read.
            if (S.SBFIJob_IsRunning.V)
            {
                S.SBFIJob_StopType.V = stopType;
                S.SBFIJob_IsStopping.V = true;
            }
        }

        private void UpdateQueue()
        {
            var sbfi = projectHelper.JobTypeService.JobType == JobType.SBFI;
            // A running job is not queued here; Run's finally calls this again and queues it then.
            if (sbfi && !queued && !S.SBFIJob_IsRunning.V)
            {
                queued = true;
                jobDirector.QueueJob(jobParameters);
            }
            else if (!sbfi && queued)
            {
                queued = false;
                jobDirector.RemoveQueuedJob(jobParameters);
            }
            // Every queue change re-evaluates CanStart.
            UpdateCanStart();
        }

        private void UpdateCanStart()
        {
            var settings = projectHelper.SemProjectSettings.VsJobSettings;
            // With CurrentSliceInSBFIJob 5 and NumberOfSlicesToPerform 5, or with the count unset
            // and so read as 0, no slices remain and CanStart is false.
            S.SBFIJob_CanStart.V = queued && jobDirector.State == JobState.Idle
                && microscopeManager.Slicer.IsSlicerReadyForSBFI(out _)
                && settings.CurrentSliceInSBFIJob < settings.NumberOfSlicesToPerform.GetValueOrDefault();
        }

        private void JobDirector_CurrentJobChanged(object sender, CurrentJobChangedEventArgs e)
        {
            // Compares by reference with the single jobParameters instance this adapter queues.
            if (jobDirector.CurrentJob == jobParameters)
            {
                lock (runLock)
                {
                    if (S.SBFIJob_IsRunning.V)
                    {
                        return;
                    }
                    // The director has taken the job from its queue, so it no longer counts as
                    // queued.
                    queued = false;
                    S.SBFIJob_IsRunning.V = true;
                }
                jobParameters.JobState = JobState.Started;
                // The job gets the settings as they are at start. Its SliceCut is passed on as
                // StateChanged, with the job as sender.
                var job = new SbfiJob(projectHelper.SemProjectSettings.VsJobSettings, microscopeManager.Slicer, xtui);
                job.SliceCut += (s, a) => StateChanged?.Invoke(job, EventArgs.Empty);
                // Running on a worker lets the director's event handler return at once.
                Task.Run(() => Run(job));
            }
            else if (S.SBFIJob_IsRunning.V && !S.SBFIJob_IsStopping.V)
            {
                // Another job became current while this one runs, so this one is asked to pause. A
                // stop already pending keeps its own type.
                RequestStop(StopType.Pause);
            }
        }

        private void Run(SbfiJob job)
        {
            try
            {
                job.Run(() => S.SBFIJob_StopType.V, default);
            }
            finally
            {
                // This runs after success and after an exception alike. The flags are cleared
                // before UpdateQueue so its not-running check lets the job queue again.
                jobParameters.JobState = JobState.Finished;
                S.SBFIJob_IsRunning.V = false;
                S.SBFIJob_IsStopping.V = false;
                S.SBFIJob_StopType.V = StopType.None;
                // The director is stopped only while it still holds this job, not when another job
                // has become current.
                if (jobDirector.CurrentJob == jobParameters)
                {
                    jobDirector.Stop();
                }
                UpdateQueue();
                StateChanged?.Invoke(job, EventArgs.Empty);
            }
        }
    }
}
