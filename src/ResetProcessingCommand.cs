/*
 * Implements the Reset command, which deletes the processed data of the selected tile layer after
 * the user confirms. It is enabled when anything is processing, the tileset is being processed,
 * processing after acquisition is on, or processed data exists. Running it turns processing after
 * acquisition off, aborts the simulation, cancels the Start task, and then resets the parameters
 * and deletes the data on a worker thread. Finally it waits until every plane is marked as not
 * being processed and AwaitPsFinishedProcessingAsync completes.
 */
using System;
using Rendario.Applications.Perseus.Plugin.SEM.Manager;
using Maps.Plugins.Interfaces;
using Maps.Plugins.Interfaces.Services;
using Maps.Plugins.Interfaces.Services.DialogFactoryService;
using Maps.Plugins.Interfaces.Services.DialogService;
using Maps.Plugins.Interfaces.Services.DialogFactoryService.Dialogs;
using Maps.Logging;
using Plugin.SEM.Interfaces;
using System.Threading.Tasks;

namespace Rendario.Applications.Perseus.Plugin.SEM.ViewModels
{
    public class ResetProcessingCommand : ProcessingSetupCommandBase
    {
        private readonly ProcessingPlannerService processingPlannerService;
        private readonly ISemTileLayerManager semTileLayerManager;
        private readonly IDialogService dialogService;

        protected override string Name => "Reset";

        public ResetProcessingCommand(ProcessingSetupViewModel processingSetupViewModel,
            ProcessingPlannerService processingPlannerService,
            IDispatcherService dispatcherService,
            ISemTileLayerManager semTileLayerManager,
            IDialogService dialogService)
            : base(processingSetupViewModel, dispatcherService)
        {
            this.dialogService = dialogService;
            this.processingPlannerService = processingPlannerService;
            this.semTileLayerManager = semTileLayerManager;
        }

        /// <summary>
        /// IsPausing and IsAnyProcessedData appear here because CanExecute reads them. IsResetting
        /// is not listed, since this command covers that case with its own IsExecuting.
        /// </summary>
        protected override void OnProcessingSetupViewModelPropertyChanged(string propertyName)
        {
            switch (propertyName)
            {
                case nameof(this.processingSetupViewModel.IsLoading):
                case nameof(this.processingSetupViewModel.IsAvailable):
                case nameof(this.processingSetupViewModel.TileLayer):
                case nameof(this.processingSetupViewModel.IsProcessing):
                case nameof(this.processingSetupViewModel.IsPausing):
                case nameof(this.processingSetupViewModel.IsAnyProcessedData):
                case nameof(this.processingSetupViewModel.IsTilesetBeingProcessed):
                case nameof(this.processingSetupViewModel.ProcessAfterAcquisition):
                    this.RaiseCanExecuteChanged();
                    break;
            }
        }

        /// <summary>
        /// The first matching check wins. Example: not loading, available, not executing, not
        /// pausing, nothing processing and no processed data gives "No data to be reset". The same
        /// state with IsAnyProcessedData true allows the reset.
        /// </summary>
        protected override bool CanExecute()
        {
            if (this.processingSetupViewModel.IsLoading)
            {
                this.CannotExecuteReason = $"{MessageLoading}";
            }
            else if (!this.processingSetupViewModel.IsAvailable)
            {
                this.CannotExecuteReason = $"{MessageNotAvailable}";
            }
            else if(IsExecuting)
            {
                // While this command is running on the selected layer, its own IsExecuting shows
                // the resetting message.
                this.CannotExecuteReason = MessageResetting;
            }
            else if (this.processingSetupViewModel.IsPausing)
            {
                this.CannotExecuteReason = MessagePausing;
            }
            else if (!this.processingSetupViewModel.IsProcessing
                        && !this.processingSetupViewModel.IsTilesetBeingProcessed
                        && !this.processingSetupViewModel.ProcessAfterAcquisition
                        && !this.processingSetupViewModel.IsAnyProcessedData)
            {
                this.CannotExecuteReason = $"No data to be reset";
            }
            else
            {
                this.CannotExecuteReason = null;
                return true;
            }
            return false;
        }

        protected override async Task ExecuteAsync()
        {
            // ShowMessage returns the user's answer before execution goes on. Only a No result
            // stops here; any other result proceeds to delete data.
            if (MessageDialog.Result.No == dialogService.ShowMessage(
                title: "Reset procesing",
                text: "Are you sure you want to delete all processed data on selected tile set?",
                buttonPreset: MessageDialog.ButtonPreset.YesAndNo,
                buttonIcon: MessageDialog.DialogIcon.Question))
            {
                Log.Write($"Processing Reset command canceled by user", LogSeverity.Report);
                return;
            }
            // The layer and parameters are captured after the dialog, so they are the ones
            // selected when the user confirmed.
            var tileLayer = this.processingSetupViewModel.TileLayer;
            var semAcquisitionParameters = this.processingSetupViewModel.SemAcquisitionParameters;
            if(tileLayer == null || semAcquisitionParameters == null)
            {
                return;
            }

            var tileLayerGuid = tileLayer.Guid;
            var projectGuid = this.processingSetupViewModel.ProjectGuid;

            // stop processing after acquisition
            semAcquisitionParameters.ProcessingParameters.ProcessAfterAcquisition = false;

            // try to cancel acquisition
            await this.processingPlannerService.AbortAcquisitionSimulationAsync(tileLayer);

            // try to cancel processing tasks, before their data is deleted
            await this.processingSetupViewModel.StartProcessingCommand.TryCancelAsync(tileLayer);

            // The parameters are reset before the deletion. A deletion failure is logged and
            // rethrown, so the base class wraps it as "Reset command failed" while the parameters
            // stay reset.
            await Task.Run(() =>
            {
                semAcquisitionParameters.ProcessingParameters.ResetProcessing(false);
                try
                {
                    semTileLayerManager.DeleteProcessedData(tileLayer);
                }
                catch (Exception ex)
                {
                    Log.WriteException($"Cannot delete processed data", "Developer2", "", ex);
                    throw ex;
                }
            });

            // stop processing after acquisition
            semAcquisitionParameters.ProcessingParameters.ProcessAfterAcquisition = false;

            // The flag is cleared again above after cancellation, because a Start run sets it to
            // true after its simulation. The reset then waits until every plane info of the layer
            // reports not being processed, and for AwaitPsFinishedProcessingAsync, before logging.
            await this.processingSetupViewModel.AwaitAllPlaneInfosSetAs(
                isBeingProcessed: false,
                tileLayer,
                semAcquisitionParameters.ProcessingParameters?.PlaneInfos);
            await this.processingSetupViewModel.AwaitPsFinishedProcessingAsync(projectGuid, tileLayerGuid);
            Log.Write($"Processing reset", LogSeverity.Report);
        }
    }
}
