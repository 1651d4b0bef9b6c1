/*
 * Runs a short list of autofunctions for one beam. When the parameters carry a position, it first
 * moves the stage there and sets the scan rotation. Each autofunction then runs in list order with
 * the job's stop token. The outcome is stored in Result: success, aborted on cancellation, or
 * failed with the message of an InvalidOperationException. Other exceptions are not caught.
 */
using System;
using Plugin.SEM.Infrastructure;
using Plugin.SEM.Interfaces;
using Plugin.SEM.Interfaces.DataStructures;
using Rendario.Applications.Perseus.Base.Types;
using Rendario.Applications.Perseus.Plugin.SEM.MEA.Jobs;

namespace Rendario.Applications.Perseus.Plugin.SEM.MEA
{
    /// <summary>
    /// Goes to the parameters' position and scan rotation, then runs the parameters' autofunctions one after another. A
    /// microscope that fails ends the job as failed, with its reason.
    /// </summary>
    public class AutofunctionsJob : Job
    {
        /// <summary>
        /// Supplies the beam type, the optional position and the list of autofunctions.
        /// </summary>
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
                // Without a position, the autofunctions run wherever the stage and the scan
                // rotation already are.
                if (parameters.AcquisitionPosition is AcquisitionPosition position)
                {
                    // The stage is moved before the rotation is set.
                    microscopeManager.Stage.MoveTo(new Position(position.X, position.Y), SemPositionParameters.GetAcquisitionNoCorrection(parameters.BeamType));
                    microscopeManager.SetScanRotationDeg(parameters.BeamType, position.Rotation);
                }
                foreach (var autofunction in parameters.Autofunctions)
                {
                    // An autofunction that throws stops the loop, so the ones after it do not run.
                    microscopeManager.RunAutofunction(autofunction.Settings.Type, parameters.BeamType, StopToken);
                }
                Result = new JobResult(JobResultsEnum.Success);
            }
            catch (OperationCanceledException)
            {
                // A stop requested through StopToken ends here.
                Result = new JobResult(JobResultsEnum.Aborted);
            }
            catch (InvalidOperationException e)
            {
                // The exception's message becomes the failure reason.
                Result = new JobResult(JobResultsEnum.Failed, new AutofunctionsJobResultInfo(e.Message));
            }
        }
    }
}
