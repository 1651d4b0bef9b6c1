namespace Rendario.Applications.Perseus.Plugin.SEM.MEA
{
    /// <summary>
    /// How a job ended, with what the job adds about it.
    /// </summary>
    public class JobResult
    {
        public JobResult(JobResultsEnum status, object info = null)
        {
            Status = status;
            Info = info;
        }

        public JobResultsEnum Status { get; }

        public object Info { get; }
    }
}
