/*
 * Runs one autofunction on one tile layer behind a cancellable progress dialog. Start builds job
 * parameters from the layer and its tileset parameters. It creates a job through the job factory,
 * runs the job's Process on a worker task and blocks until that finishes. Then it closes the
 * dialog and logs, or shows, the job's result status. The job and dialog sit in fields so that the
 * cancel callback and the final status check can reach them. Exceptions raised while building or
 * running the job are logged and shown in a message box rather than passed to the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Rendario.Applications.Perseus.Plugin.SEM.MEA;
using Plugin.SEM.Interfaces;
using Plugin.SEM.Infrastructure;
using Maps.Plugins.Interfaces.Services.DialogFactoryService;
using Maps.Plugins.Interfaces;
using Maps.Plugins.Interfaces.Services.DialogFactoryService.Dialogs.ProgressDialog;
using Maps.Plugins.Interfaces.Services.DialogFactoryService.Dialogs.ProgressDialog.Contents;
using Maps.Plugins.Interfaces.Services.DialogFactoryService.Dialogs.MessageDialog;
using Maps.Common.Services;
using Maps.Common.Extensions;
using Rendario.Applications.Perseus.Plugin.SEM.MEA.Jobs;
using Maps.LoggingService;

namespace Rendario.Applications.Perseus.Plugin.SEM.ViewModels
{
    class RunAutofunctionDialog
    {
        readonly Rendario.Applications.Perseus.Plugin.SEM.MEA.JobTools jobTools;
        readonly ISemProjectHelper semProjectHelper;

        /// <summary>
        /// Kept in a field so the close step after the try block can check and close it.
        /// </summary>
        IProgressDialogViewModel<IProgressContentViewModel> progressDialog;

        /// <summary>
        /// Read by the cancel callback, which may fire on another thread, and by the status switch
        /// after the run.
        /// </summary>
        Rendario.Applications.Perseus.Plugin.SEM.MEA.Job job;
        Task taskInternal;
        public RunAutofunctionDialog(Rendario.Applications.Perseus.Plugin.SEM.MEA.JobTools jobTools, ISemProjectHelper semProjectHelper)
        {
            this.jobTools = jobTools;
            this.semProjectHelper = semProjectHelper;
        }
        public void Start(ITileLayer tileLayer, IAutofunctionDefinition autofunctionDefinition)
        {
            try
            {
                string title = "Running autofunction";
                var jobParams = new AutofunctionsJobParameters(tileLayer.Guid, null)
                {
                    RunsOnTileset = false,
                    Autofunctions = new List<IAutofunctionDefinition>() { autofunctionDefinition }
                };
                if (jobParams.Autofunctions.Count == 1)
                {
                    // With a single definition, the dialog title and caption both become "Running
                    // " followed by that definition's Name.
                    title = $"Running {jobParams.Autofunctions[0].Name}";
                }
                progressDialog = MapsServices.GetService<IDialogFactoryService>().CreateProgressDialog(title, title);
                progressDialog.IsCancelVisible = true;
                // Registered before job exists, so a cancel pressed before the job is created reaches
                // a null job and does nothing; the IsCancellationRequested check after its creation
                // covers that window instead.
                progressDialog.CancellationToken.Register(() => this.job?.Stop(StopType.Abort));
                progressDialog.ShowDialog();
                // The progress values 10, 20 and 100 are fixed markers for the stages of Start,
                // not progress reported by the job.
                progressDialog.Content.UpdateProgress(10);

                var semTileLayerParams = semProjectHelper.GetTilesetParameters(tileLayer);
                // The position is the centre of tile 0,0 of the layer, with the layer's scan
                // rotation converted to degrees.
                jobParams.AcquisitionPosition = new global::Plugin.SEM.Interfaces.DataStructures.AcquisitionPosition(semTileLayerParams.Tile00Center.X, semTileLayerParams.Tile00Center.Y, tileLayer.ScanRotation.ToBaseType().Degrees);
                jobParams.BeamType = semTileLayerParams.BeamType;
                jobParams.ReferenceQuad = semTileLayerParams.VsAcquisitionParameters.ReferenceQuad.QuadIndex;
                // Only enabled quads are sent, as their indices, in the order they appear in
                // Quads.
                jobParams.SelectedQuads = semTileLayerParams.VsAcquisitionParameters.Quads.Where(x => x.Enabled).Select(q => q.QuadIndex).ToList();
                // A newly constructed settings object is passed, with no values copied from the
                // tileset parameters.
                jobParams.WorkOpticalSettings = new global::Plugin.SEM.Interfaces.DataStructures.AbsoluteOpticalSettings();

                this.job = jobTools.JobsFactory.CreateJobFromParameters(jobParams, jobTools);
                progressDialog.Content.UpdateProgress(20);
                if (progressDialog.CancellationToken.IsCancellationRequested == false)
                {
                    // Process runs on a thread-pool thread, while the dialog's cancel callback may
                    // call Stop on the same job concurrently.
                    this.taskInternal = Task.Run(() => job.Process());
                    // Blocks the calling thread until Process ends; any exception it throws
                    // arrives wrapped in an AggregateException, caught below with the others.
                    this.taskInternal.Wait();
                }
            }
            catch (Exception ex)
            {
                Log.Error(this, "Error processing autofunction", ex);
                MapsServices.GetService<IDialogFactoryService>().CreateSimpleMessageBoxDialog("Error", $"Unable to process autofuncion.", ButtonPreset.OK, DialogIcon.Error).ShowDialog();
            }

            // When the dialog is already closing, the final progress update and Close are skipped
            // rather than repeated.
            if (this.progressDialog.IsClosing == false)
            {
                progressDialog.Content.UpdateProgress(100.0);
                progressDialog.Close();
            }

            // Reached even when Start threw before job was assigned; with no job nothing is
            // reported. Only the three listed statuses are reported, any other status passes
            // silently.
            switch (this.job?.Result.Status)
            {
                case JobResultsEnum.Success:
                {
                    Log.Info(this, "autofunction finished correctly");
                    break;
                }
                case JobResultsEnum.Failed:
                {
                    // If Info is not an AutofunctionsJobResultInfo, errorMessage is null and only
                    // the bare "autofunction failed" warning is logged.
                    var autofunctionInfo = this.job.Result.Info as AutofunctionsJobResultInfo;
                    var errorMessage = autofunctionInfo?.Message;
                    var message = "autofunction failed";
                    if (string.IsNullOrWhiteSpace(errorMessage) == false)
                    {
                        message += ": " + errorMessage;
                        // The message box appears only for a non-blank message, but the warning
                        // below is logged in both cases.
                        MapsServices.GetService<IDialogFactoryService>().CreateSimpleMessageBoxDialog("Autofunction failed", errorMessage, ButtonPreset.OK, DialogIcon.Error).ShowDialog();
                    }
                    Log.Warning(this, message);
                    break;
                }
                case JobResultsEnum.Aborted:
                {
                    Log.Warning(this, "autofunction aborted");
                    break;
                }
            }
        }
    }
}
