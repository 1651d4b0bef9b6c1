using System;
using Plugin.SEM.Infrastructure;
using Plugin.SEM.Interfaces;
using Rendario.Applications.Perseus.Plugin.SEM.MEA.Jobs;

namespace Rendario.Applications.Perseus.Plugin.SEM.MEA
{
    /// <summary>
    /// Runs the parameters' autofunctions one after another on the microscope, at the parameters' position. A
    /// microscope that fails ends the job as failed, with its reason.
    /// </summary>
    public class AutofunctionsJob : Job
    {
        private readonly AutofunctionsJobParameters parameters;
        private readonly ISemMicroscopeManager microscopeManager;

        public AutofunctionsJob(AutofunctionsJobParameters parameters, ISemMicroscopeManager microscopeManager)
        {
            this.parameters = parameters;
            this.microscopeManager = microscopeManager;
        }

        public override void Process()
        {
            try
            {
                foreach (var autofunction in parameters.Autofunctions)
                {
                    microscopeManager.RunAutofunction(autofunction.Settings.Type, parameters.BeamType, StopToken);
                }
                Result = new JobResult(JobResultsEnum.Success);
            }
            catch (OperationCanceledException)
            {
                Result = new JobResult(JobResultsEnum.Aborted);
            }
            catch (InvalidOperationException e)
            {
                Result = new JobResult(JobResultsEnum.Failed, new AutofunctionsJobResultInfo(e.Message));
            }
        }
    }
}
