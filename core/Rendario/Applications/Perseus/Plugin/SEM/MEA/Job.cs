using System.Threading;
using Plugin.SEM.Infrastructure;

namespace Rendario.Applications.Perseus.Plugin.SEM.MEA
{
    /// <summary>
    /// A job of the plug-in: Process runs it on the calling thread, Stop asks it to end.
    /// </summary>
    public abstract class Job
    {
        private readonly CancellationTokenSource stop = new CancellationTokenSource();

        public JobResult Result { get; protected set; } = new JobResult(JobResultsEnum.NotFinished);

        public StopType StopType { get; private set; }

        protected CancellationToken StopToken => stop.Token;

        /// <summary>Raised with the job's progress, in percent.</summary>
        public event System.EventHandler<double> ProgressChanged;

        public abstract void Process();

        protected void ReportProgress(double percent)
        {
            ProgressChanged?.Invoke(this, percent);
        }

        public void Stop(StopType stopType)
        {
            StopType = stopType;
            stop.Cancel();
        }
    }
}
