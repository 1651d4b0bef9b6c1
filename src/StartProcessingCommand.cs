/*
 * Implements the Start command, which begins processing for the selected tile layer. It records
 * one running task per layer, together with its cancellation source, in a concurrent map. A
 * repeated start on the same layer awaits the recorded task instead of launching another.
 * TryCancelAsync, which Pause and Reset call, removes the entry, cancels it and awaits it. With
 * unprocessed planes, a run simulates an acquisition under exclusive access, then waits for the
 * planes to be marked as being processed and for AwaitPsFinishedProcessingAsync; otherwise it only
 * turns processing after acquisition on.
 */
using System;
using Rendario.Applications.Perseus.Plugin.SEM.Manager;
using Maps.Plugins.Interfaces;
using Maps.Plugins.Interfaces.Services;
using Plugin.SEM.Interfaces;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Concurrent;
using Plugin.SEM.Datastructures;
using System.Runtime.CompilerServices;

namespace Rendario.Applications.Perseus.Plugin.SEM.ViewModels
{
    public class StartProcessingCommand : ProcessingSetupCommandBase
    {
        private readonly ProcessingPlannerService processingPlannerService;
        /// <summary>
        /// Maps a layer to its running ExecuteAsyncBody task and the source that cancels it. An
        /// entry stays only while that task runs or until TryCancelAsync takes it.
        /// </summary>
        private readonly ConcurrentDictionary<ITileLayer, (Task Task, CancellationTokenSource CancellationTokenSource)> tileLayersExistingTask;
        private readonly ISemProcessingManager semProcessingManager;

        protected override string Name => "Start";

        public StartProcessingCommand(ProcessingSetupViewModel processingSetupViewModel,
            ProcessingPlannerService processingPlannerService,
            IDispatcherService dispatcherService,
            ISemProcessingManager semProcessingManager)
            : base(processingSetupViewModel, dispatcherService)
        {
            this.semProcessingManager = semProcessingManager;
            this.processingPlannerService = processingPlannerService;

            this.tileLayersExistingTask = new ConcurrentDictionary<ITileLayer, (Task Task, CancellationTokenSource CancellationTokenSource)>();
        }

        /// <summary>
        /// Changes to these properties re-query CanExecute. The base class also re-raises it when a
        /// run starts or ends.
        /// </summary>
        protected override void OnProcessingSetupViewModelPropertyChanged(string propertyName)
        {
            switch (propertyName)
            {
                case nameof(this.processingSetupViewModel.IsLoading):
                case nameof(this.processingSetupViewModel.IsAvailable):
                case nameof(this.processingSetupViewModel.TileLayer):
                case nameof(this.processingSetupViewModel.IsPausing):
                case nameof(this.processingSetupViewModel.IsResetting):
                case nameof(this.processingSetupViewModel.IsTilesetBeingProcessed):
                case nameof(this.processingSetupViewModel.ProcessAfterAcquisition):
                    this.RaiseCanExecuteChanged();
                    break;
            }
        }

        /// <summary>
        /// Start is disabled while any work is pending. Example: IsExecuting true with no
        /// unprocessed plane gives "Processing... (waiting for new planes)", while IsExecuting true
        /// with IsAnyNotProcessedPlane true gives plain "Processing...". With all of these false
        /// the command is enabled.
        /// </summary>
        protected override bool CanExecute()
        {
            if (this.processingSetupViewModel.IsLoading)
            {
                this.CannotExecuteReason = MessageLoading;
            }
            else if (!this.processingSetupViewModel.IsAvailable)
            {
                this.CannotExecuteReason = MessageNotAvailable;
            }
            else if (this.processingSetupViewModel.IsPausing)
            {
                this.CannotExecuteReason = MessagePausing;
            }
            else if (this.processingSetupViewModel.IsResetting)
            {
                this.CannotExecuteReason = MessageResetting;
            }
            else if (this.processingSetupViewModel.IsTilesetBeingProcessed
                        || (this.IsExecuting && this.processingSetupViewModel.IsAnyNotProcessedPlane))
            {
                this.CannotExecuteReason = MessageProcessing;
            }
            else if (this.IsExecuting
                        || this.processingSetupViewModel.ProcessAfterAcquisition)
            {
                this.CannotExecuteReason = $"{MessageProcessing} (waiting for new planes)";
            }
            else
            {
                this.CannotExecuteReason = null;
                return true;
            }
            return false;
        }

        /// <summary>
        /// The entry is removed first, so a second cancel for the same layer finds nothing and
        /// returns at once. After Cancel, the task is awaited so callers continue only once it has
        /// stopped. Any exception from it, including OperationCanceledException, is swallowed.
        /// </summary>
        public async Task TryCancelAsync(ITileLayer tileLayer)
        {
            if(this.tileLayersExistingTask.TryRemove(tileLayer, out var processingTaskForTileLayer))
            {
                try
                {
                    processingTaskForTileLayer.CancellationTokenSource.Cancel();
                    await processingTaskForTileLayer.Task;
                }
                catch(Exception)
                {
                }
            }
        }

        protected override async Task ExecuteAsync()
        {
            var tileLayer = this.processingSetupViewModel.TileLayer;
            var projectGuid = this.processingSetupViewModel.ProjectGuid;
            var semAcquisitionParameters = this.processingSetupViewModel.SemAcquisitionParameters;
            if (tileLayer == null || semAcquisitionParameters == null)
            {
                return;
            }

            // If a task is already recorded for this layer, this run only waits for it, so a
            // repeated start joins the running one instead of starting a second body.
            if (this.tileLayersExistingTask.TryGetValue(tileLayer, out var processingTask))
            {
                await processingTask.Task;
                return;
            }

            var cancellationTokenSource = new CancellationTokenSource();
            // The body runs synchronously up to its first incomplete await, so the entry is added
            // only after that point.
            var processingExecution = this.ExecuteAsyncBody(tileLayer, projectGuid, cancellationTokenSource, semAcquisitionParameters);
            this.tileLayersExistingTask.TryAdd(tileLayer, (processingExecution, cancellationTokenSource));
            try
            {
                await processingExecution;
            }
            finally
            {
                // Removing in finally clears the entry after success, failure or cancellation.
                // When TryCancelAsync has already removed it, TryRemove simply returns false.
                this.tileLayersExistingTask.TryRemove(tileLayer, out var task);
            }
        }

        private async Task ExecuteAsyncBody(ITileLayer tileLayer, System.Guid projectGuid, CancellationTokenSource cancellationTokenSource, ISemAcquisitionParameters semAcquisitionParameters)
        {
            // ProcessAfterAcquisition is off during the simulation and turned back on once it
            // returns, and the exclusive access object is held only for the simulation. The wait
            // on the plane infos takes the token, so TryCancelAsync can end it.
            if (this.processingSetupViewModel.IsAnyNotProcessedPlane)
            {
                semAcquisitionParameters.ProcessingParameters.ProcessAfterAcquisition = false;
                using (var accessObject = this.semProcessingManager.GetExclusiveAccess(tileLayer))
                {
                    await this.processingPlannerService
                        .SimulateAcquisitionAsync(tileLayer,
                                                    considerExistingProcessingPlaneInfo: true,
                                                    processingOptions: null,
                                                    requestProcessingAfterAcquisition: true,
                                                    accessObject,
                                                    cancellationTokenSource: cancellationTokenSource);
                    semAcquisitionParameters.ProcessingParameters.ProcessAfterAcquisition = true;
                }
                await this.processingSetupViewModel.AwaitAllPlaneInfosSetAs(
                    isBeingProcessed: true,
                    tileLayer,
                    semAcquisitionParameters.ProcessingParameters?.PlaneInfos,
                    cancellationTokenSource.Token,
                    null);
                await this.processingSetupViewModel.AwaitPsFinishedProcessingAsync(projectGuid, tileLayer.Guid);
            }
            else
            {
                // With no unprocessed plane there is nothing to simulate, so only processing after
                // acquisition is enabled and the task ends at once. CanExecute then reports
                // waiting for new planes.
                semAcquisitionParameters.ProcessingParameters.ProcessAfterAcquisition = true;
            }
        }
    }
}
