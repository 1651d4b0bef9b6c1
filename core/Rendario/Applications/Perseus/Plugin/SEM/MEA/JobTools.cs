using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Maps.Common.PerseusBase;
using Maps.Common.PerseusBase.Jobs;
using Maps.Plugins.Interfaces.Services;
using Rendario.Imaging;
using Rendario.Imaging.IO;
using Plugin.SEM.Infrastructure;
using Plugin.SEM.Interfaces;
using Rendario.Applications.Perseus.Plugin.SEM.Manager;

namespace Rendario.Applications.Perseus.Plugin.SEM.MEA
{
    /// <summary>
    /// The plug-in's help with its jobs: the microscope they run on, the factory that makes them, and the running of
    /// single jobs through the host's job director: at once when it is idle, else queued. When the director turns
    /// to one of the plug-in's jobs, handed on here or put in by another, the job runs on a worker thread, its
    /// parameters tell its state, and the director is stopped when it ends. A director that turns away from the job
    /// stops it.
    /// </summary>
    public class JobTools
    {
        private readonly IAcquisitionJobDirector jobDirector;
        private readonly Dictionary<IJob, Action> queued = new Dictionary<IJob, Action>();
        private (IJob Parameters, Job Job) running;

        public JobTools(ISemMicroscopeManager microscopeManager, IAcquisitionManager acquisitionManager, IAcquisitionJobDirector jobDirector,
            DataStorageSettings dataStorageSettings, ILayersManagerService layersManager)
        {
            LayersManager = layersManager;
            MicroscopeManager = microscopeManager;
            AcquisitionManager = acquisitionManager;
            DataStorageSettings = dataStorageSettings;
            this.jobDirector = jobDirector;
            jobDirector.CurrentJobChanged += JobDirector_CurrentJobChanged;
        }

        public ISemMicroscopeManager MicroscopeManager { get; }

        public IAcquisitionManager AcquisitionManager { get; }

        public DataStorageSettings DataStorageSettings { get; }

        /// <summary>The project's layers, where a job's images go.</summary>
        public ILayersManagerService LayersManager { get; }

        /// <summary>Keeps the image in the project's Snapshots folder and shows it in the project as an image layer.</summary>
        public void AddImageLayer(AdornedImage image, string name, FovRectangle fov)
        {
            var path = DataStorageSettings.GetSnapshotImagePath(Guid.NewGuid());
            AdornedImageIO.Save(path, image);
            LayersManager.ImportImage(path, name, fov);
        }

        /// <summary>The display that a job grabs the beam's image from: the quad's own when it shows the beam, else the first that does.</summary>
        public int DisplayShowing(Rendario.Common.Metadata.BeamType beamType, int quad)
        {
            return new[] { quad, 1, 2, 3, 4 }.Where(display => MicroscopeManager.Imaging.GetDetectorSettings(beamType, display) != null).DefaultIfEmpty(quad).First();
        }

        public JobFactory JobsFactory { get; } = new JobFactory();

        /// <summary>Whether the host's job director runs a job.</summary>
        public bool IsSomeJobActive => jobDirector.State != JobState.Idle;

        /// <summary>Raised when the director turns to another job, or to none.</summary>
        public event EventHandler CurrentJobChanged;

        /// <summary>Runs the job; onFinished runs after it ends, however it ended.</summary>
        public void EnqueueAndStartSingleJob(IJob jobParameters, Action onFinished = null)
        {
            lock (queued)
            {
                queued.Add(jobParameters, onFinished);
            }
            jobParameters.JobState = JobState.Idle;
            if (jobDirector.CanPreemptJob())
            {
                jobDirector.PreemptJob(jobParameters);
            }
            else
            {
                jobDirector.QueueJob(jobParameters);
            }
        }

        private void JobDirector_CurrentJobChanged(object sender, CurrentJobChangedEventArgs e)
        {
            var current = running;
            if (current.Job != null && e.Job != current.Parameters)
            {
                current.Parameters.JobState = JobState.RequestingStop;
                current.Job.Stop(StopType.Abort);
            }
            CurrentJobChanged?.Invoke(this, EventArgs.Empty);
            if (e.Job is IJob parameters && JobsFactory.TryCreateJob(parameters, this) is Job job)
            {
                Action onFinished;
                lock (queued)
                {
                    queued.TryGetValue(parameters, out onFinished);
                    queued.Remove(parameters);
                }
                parameters.JobState = JobState.Initializing;
                running = (parameters, job);
                Task.Run(() => Run(parameters, job, onFinished));
            }
        }

        private void Run(IJob parameters, Job job, Action onFinished)
        {
            try
            {
                parameters.JobState = JobState.Started;
                job.Process();
            }
            finally
            {
                running = default;
                parameters.JobState = job.Result.Status == JobResultsEnum.Success ? JobState.Finished : JobState.Canceled;
                if (jobDirector.CurrentJob == parameters)
                {
                    jobDirector.Stop();
                }
                onFinished?.Invoke();
            }
        }
    }
}
