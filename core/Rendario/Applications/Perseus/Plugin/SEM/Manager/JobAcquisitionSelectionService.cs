/*
 * Reads and writes the IsSelectedForAcquisition flag in the cached parameters of a layer found by
 * its Guid. CheckedForAcquisitionChanged fires only when a write really changes the flag.
 */
using System;
using Maps.Plugins.Interfaces;
using Maps.Plugins.Interfaces.Services;
using Maps.Plugins.Services.Layers.DataCache;
using Plugin.SEM.Interfaces;
using Plugin.SEM.Model.Project;
using Rendario.Applications.Perseus.Base.Types;

namespace Rendario.Applications.Perseus.Plugin.SEM.Manager
{
    /// <summary>
    /// Keeps the flag in each tile set's parameters.
    /// </summary>
    public class JobAcquisitionSelectionService : IJobAcquisitionSelectionService
    {
        private readonly ILayersManagerService layersManager;
        private readonly ILayerDataCache<SemAcquisitionParameters> tileLayerDataCache;

        public JobAcquisitionSelectionService(ILayersManagerService layersManager, ILayerDataCache<SemAcquisitionParameters> tileLayerDataCache)
        {
            this.layersManager = layersManager;
            this.tileLayerDataCache = tileLayerDataCache;
        }

        public event EventHandler<EventArgs<ITileLayer>> CheckedForAcquisitionChanged;

        public bool GetFlag_IsPlannedForAcquisition(Guid tileLayerGuid)
        {
            // A layer with no cached parameters reads as not planned.
            return tileLayerDataCache.GetParameters(layersManager.GetLayer(tileLayerGuid))?.IsSelectedForAcquisition ?? false;
        }

        public void SetFlag_IsPlannedForAcquisition(Guid tileLayerGuid, bool value)
        {
            var parameters = tileLayerDataCache.GetParameters(layersManager.GetLayer(tileLayerGuid));
            // A write to a layer without parameters, or a write of the value already held, does
            // nothing and raises no event.
            if (parameters != null && parameters.IsSelectedForAcquisition != value)
            {
                parameters.IsSelectedForAcquisition = value;
                // The layer is looked up again and cast. A layer that is not a tile layer gives
                // the event a null payload.
                CheckedForAcquisitionChanged?.Invoke(this, new EventArgs<ITileLayer>(layersManager.GetLayer(tileLayerGuid) as ITileLayer));
            }
        }
    }
}
