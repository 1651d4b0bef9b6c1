/*
 * Binds to whatever server the manager finds now and re-binds on each AvailabilityChanged. Plane
 * notices from that server are mapped onto the cached plane info of the tile set and then raised
 * as SemPlaneInfoChanged. Layer notices become a one-entry TileLayerProcessingChanged list.
 * IsBeingProcessed asks the current server directly.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Maps.Plugins.Interfaces;
using Maps.Plugins.Interfaces.Services;
using Maps.Plugins.Services.Layers.DataCache;
using Maps.ProcessingService;
using Plugin.SEM.Interfaces;
using Plugin.SEM.Interfaces.EventArgs;
using Plugin.SEM.Model.Project;

namespace Rendario.Applications.Perseus.Plugin.SEM.Manager
{
    /// <summary>
    /// Follows the processing service: a plane that it finishes, or whose result it drops, changes the plane's
    /// state in its tile set, and each change is passed on.
    /// </summary>
    public class ProcessingStatusService : IProcessingStatusService
    {
        private readonly ProcessingManagerService manager;
        private readonly ILayersManagerService layersManager;
        private readonly ILayerDataCache<SemAcquisitionParameters> tileLayerDataCache;
        private ProcessingServer watched;

        public ProcessingStatusService(ProcessingManagerService manager, ILayersManagerService layersManager, ILayerDataCache<SemAcquisitionParameters> tileLayerDataCache)
        {
            this.manager = manager;
            this.layersManager = layersManager;
            this.tileLayerDataCache = tileLayerDataCache;
            // The manager re-watches before raising this, so manager.Server here is the server
            // found after the change.
            manager.AvailabilityChanged += (sender, e) => Watch();
            Watch();
        }

        public event EventHandler<IReadOnlyList<ILayerProcessingStatus>> TileLayerProcessingChanged;

        public event EventHandler<PlaneStatusUpdateEventArgs> SemPlaneInfoChanged;

        public bool IsBeingProcessed(Guid projectGuid, Guid tileLayerGuid)
        {
            // With no server the answer is false, not an error.
            return manager.Server?.IsBusy(projectGuid, tileLayerGuid) ?? false;
        }

        public Task<bool> IsBeingProcessedAsync(Guid projectGuid, Guid tileLayerGuid)
        {
            // The synchronous result is wrapped; the query does not run on another thread.
            return Task.FromResult(IsBeingProcessed(projectGuid, tileLayerGuid));
        }

        private void Watch()
        {
            // Both handlers move from the old server to the current one, so a vanished server's
            // events stop. If the server is unchanged, the unsubscribe-then-subscribe pair still
            // leaves exactly one handler.
            if (watched != null)
            {
                watched.PlaneChanged -= Server_PlaneChanged;
                watched.LayerChanged -= Server_LayerChanged;
            }
            watched = manager.Server;
            if (watched != null)
            {
                watched.PlaneChanged += Server_PlaneChanged;
                watched.LayerChanged += Server_LayerChanged;
            }
        }

        private void Server_PlaneChanged(object sender, (Guid Project, Guid Layer, int Plane) e)
        {
            // A layer that is not a tile layer, or has no cached parameters, yields null. The
            // notice below is raised in that case too.
            var parameters = layersManager.GetLayer(e.Layer) is ITileLayer tileLayer ? tileLayerDataCache.GetParameters(tileLayer) : null;
            if (parameters != null && parameters.ProcessingParameters.PlaneInfos.TryGetValue(e.Plane, out var plane))
            {
                // Processed on the server gives Processed. Otherwise, a plane whose own
                // IsProcessed is true becomes Acquired and any other keeps its status; for
                // example, a plane set to Processing by the planner and still waiting stays
                // Processing. The sender is cast to ProcessingServer, since these handlers are
                // only attached to servers.
                plane.Status = ((ProcessingServer)sender).IsProcessed(e.Project, e.Layer, e.Plane) ? PlaneStatus.Processed
                    : plane.IsProcessed ? PlaneStatus.Acquired : plane.Status;
            }
            SemPlaneInfoChanged?.Invoke(this, new PlaneStatusUpdateEventArgs(e.Project, e.Layer, e.Plane));
        }

        private void Server_LayerChanged(object sender, (Guid Project, Guid Layer, bool Busy) e)
        {
            // Each server notice names one layer, so the list always has one entry.
            TileLayerProcessingChanged?.Invoke(this, new[] { new LayerProcessingStatus(e.Project, e.Layer, e.Busy) });
        }

        private class LayerProcessingStatus : ILayerProcessingStatus
        {
            public LayerProcessingStatus(Guid projectGuid, Guid layerGuid, bool isBeingProcessed)
            {
                ProjectGuid = projectGuid;
                LayerGuid = layerGuid;
                IsBeingProcessed = isBeingProcessed;
            }

            public Guid ProjectGuid { get; }

            public Guid LayerGuid { get; }

            public bool IsBeingProcessed { get; }
        }
    }
}
