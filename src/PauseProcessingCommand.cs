/*
 * Implements the Pause command for the selected tile layer. It is enabled only while something is
 * processing, the tileset is being processed, or processing after acquisition is on. Running it
 * turns processing after acquisition off, aborts the acquisition simulation, clears the
 * being-processed mark on the planes and cancels the Start task for the layer. It then waits on
 * AwaitPsFinishedProcessingAsync.
 */
using System;
using Rendario.Applications.Perseus.Plugin.SEM.Manager;
using Maps.Plugins.Interfaces.Services;
using Plugin.SEM.Interfaces;
using System.Threading.Tasks;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Rendario.Applications.Perseus.Plugin.SEM.ViewModels
{
    public class PauseProcessingCommand : ProcessingSetupCommandBase
    {
        private readonly ProcessingPlannerService processingPlannerService;

        protected override string Name => "Pause";

        public PauseProcessingCommand(ProcessingSetupViewModel processingSetupViewModel,
            ProcessingPlannerService processingPlannerService,
            IDispatcherService dispatcherService)
            : base(processingSetupViewModel, dispatcherService)
        {
            this.processingPlannerService = processingPlannerService;
        }

        /// <summary>
        /// Only these properties feed CanExecute below, so changes to any other property leave the
        /// button state as it is. A property newly read in CanExecute has to be listed here too, or
        /// the button will not refresh.
        /// </summary>
        protected override void OnProcessingSetupViewModelPropertyChanged(string propertyName)
        {
            switch (propertyName)
            {
                case nameof(this.processingSetupViewModel.IsLoading):
                case nameof(this.processingSetupViewModel.IsAvailable):
                case nameof(this.processingSetupViewModel.TileLayer):
                case nameof(this.processingSetupViewModel.IsProcessing):
                case nameof(this.processingSetupViewModel.IsResetting):
                case nameof(this.processingSetupViewModel.ProcessAfterAcquisition):
                case nameof(this.processingSetupViewModel.IsTilesetBeingProcessed):
                    this.RaiseCanExecuteChanged();
                    break;
            }
        }

        /// <summary>
        /// The checks run in order and the first match sets the reason shown to the user. For
        /// example, IsLoading true together with IsResetting true gives "Loading...". Pause is
        /// allowed only when at least one of IsProcessing, IsTilesetBeingProcessed or
        /// ProcessAfterAcquisition is true.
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
            else if (this.IsExecuting)
            {
                // IsExecuting is the base class's per-layer set, so a pause already running on the
                // selected layer blocks a second one.
                this.CannotExecuteReason = MessagePausing;
            }
            else if (this.processingSetupViewModel.IsResetting)
            {
                this.CannotExecuteReason = MessageResetting;
            }
            else if (!this.processingSetupViewModel.IsProcessing
                        && !this.processingSetupViewModel.IsTilesetBeingProcessed
                        && !this.processingSetupViewModel.ProcessAfterAcquisition)
            {
                this.CannotExecuteReason = MessageNoProcessing;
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
            // The layer and parameters are read once, so changing the selection during the awaits
            // does not move the pause to another layer.
            var tileLayer = this.processingSetupViewModel.TileLayer;
            var semAcquisitionParameters = this.processingSetupViewModel.SemAcquisitionParameters;
            if (tileLayer == null || semAcquisitionParameters == null)
            {
                return;
            }

            var tileLayerGuid = tileLayer.Guid;
            var projectGuid = this.processingSetupViewModel.ProjectGuid;

            // stop processing after acquisition
            semAcquisitionParameters.ProcessingParameters.ProcessAfterAcquisition = false;

            // try to cancel acquisition
            await this.processingPlannerService.AbortAcquisitionSimulationAsync(tileLayer);
            await Task.Run(() =>
            {
                // ToList copies the plane infos before filtering, so the loop walks a snapshot of
                // the collection rather than the live one.
                foreach (var info in semAcquisitionParameters.ProcessingParameters.PlaneInfos.Values.ToList().Where(x => x.IsBeingProcessed))
                {
                    info.IsBeingProcessed = false;
                }
            });
            
            // try to cancel processing tasks
            await this.processingSetupViewModel.StartProcessingCommand.TryCancelAsync(tileLayer);

            // stop processing after acquisition
            semAcquisitionParameters.ProcessingParameters.ProcessAfterAcquisition = false;

            // The second false assignment above runs after the Start task is cancelled, because a
            // Start run sets ProcessAfterAcquisition back to true after its simulation. Only then
            // does the pause wait for the captured project and layer.
            await this.processingSetupViewModel.AwaitPsFinishedProcessingAsync(projectGuid, tileLayerGuid);
        }
    }
}
