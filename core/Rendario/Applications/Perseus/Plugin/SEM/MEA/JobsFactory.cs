using Rendario.Applications.Perseus.Plugin.SEM.MEA.Jobs;

namespace Rendario.Applications.Perseus.Plugin.SEM.MEA
{
    /// <summary>
    /// Makes the job that the parameters describe.
    /// </summary>
    public class JobsFactory
    {
        public Job CreateJobFromParameters(AutofunctionsJobParameters parameters, JobTools jobTools)
        {
            return new AutofunctionsJob(parameters, jobTools.MicroscopeManager);
        }
    }
}
