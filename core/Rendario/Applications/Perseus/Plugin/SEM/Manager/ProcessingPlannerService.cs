using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Maps.Plugins.Interfaces;
using Maps.Plugins.Interfaces.Services;
using Maps.Plugins.Services.Layers.DataCache;
using Plugin.SEM.Interfaces;
using Plugin.SEM.Model.Project;

namespace Rendario.Applications.Perseus.Plugin.SEM.Manager
{
    /// <summary>
    /// Plans a tile set's processing as its acquisition would: its acquired planes go to the processing service in
    /// their order.
    /// </summary>
    public class ProcessingPlannerService
    {
        private readonly ProcessingManagerService manager;
        private readonly ISemProjectHelper projectHelper;
        private readonly ILayerDataCache<SemAcquisitionParameters> tileLayerDataCache;

        public ProcessingPlannerService(ProcessingManagerService manager, ISemProjectHelper projectHelper, ILayerDataCache<SemAcquisitionParameters> tileLayerDataCache)
        {
            this.manager = manager;
            this.projectHelper = projectHelper;
            this.tileLayerDataCache = tileLayerDataCache;
        }

        /// <summary>
        /// Hands the planes to the service: with considerExistingProcessingPlaneInfo only those not yet handed on or
        /// processed. The caller holds the layer's exclusive access; processing options other than the tile set's
        /// own are not offered. A cancelled source stops the handing on.
        /// </summary>
        public Task SimulateAcquisitionAsync(ITileLayer tileLayer, bool considerExistingProcessingPlaneInfo, IProcessingParameters processingOptions,
            bool requestProcessingAfterAcquisition, IDisposable accessObject, CancellationTokenSource cancellationTokenSource)
        {
            return Task.Run(() =>
            {
                var server = manager.Server ?? throw new InvalidOperationException("The processing service is not available.");
                var processing = tileLayerDataCache.GetParameters(tileLayer).ProcessingParameters;
                var planes = processing.PlaneInfos.Values
                    .Where(plane => !plane.IsDeleted && (!considerExistingProcessingPlaneInfo || plane.Status == PlaneStatus.Acquired))
                    .OrderBy(plane => plane.PlaneIndex);
                foreach (var plane in planes.TakeWhile(plane => !cancellationTokenSource.IsCancellationRequested))
                {
                    plane.Status = PlaneStatus.Processing;
                    server.Enqueue(projectHelper.CurrentProject.Guid, tileLayer.Guid, plane.PlaneIndex);
                }
                processing.ProcessAfterAcquisition = requestProcessingAfterAcquisition;
            });
        }

        /// <summary>Takes back what the service has not processed yet of the tile set.</summary>
        public Task AbortAcquisitionSimulationAsync(ITileLayer tileLayer)
        {
            return Task.Run(() => manager.Server?.Cancel(projectHelper.CurrentProject.Guid, tileLayer.Guid));
        }
    }
}
