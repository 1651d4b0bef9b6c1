using System;
using Maps.Plugins.Interfaces;
using Maps.Plugins.Interfaces.Services;
using Plugin.SEM.Interfaces;
using Plugin.SEM.Model.Project;

namespace Rendario.Applications.Perseus.Plugin.SEM.Manager
{
    /// <summary>
    /// Finds a tile layer's reduced area among the project's layers and keeps it on the tile layer's origin.
    /// </summary>
    public class LayerToReducedAreaLink : ILayerToReducedAreaLink
    {
        private readonly ILayersManagerService layersManager;

        public LayerToReducedAreaLink(ILayersManagerService layersManager)
        {
            this.layersManager = layersManager;
        }

        public IAnnotationLayer GetReducedArea(ITileLayer tileLayer, Guid reducedAreaGuid)
        {
            return tileLayer == null ? null : layersManager.GetLayer(reducedAreaGuid) as IAnnotationLayer;
        }

        public void MoveAllReducedAreas(ITileLayer tileLayer, SemAcquisitionParameters parameters)
        {
            var reducedArea = GetReducedArea(tileLayer, parameters?.ReducedAreaParameters.ReducedAreaGuid ?? Guid.Empty);
            if (reducedArea != null)
            {
                reducedArea.Origin = tileLayer.Origin;
            }
        }
    }
}
