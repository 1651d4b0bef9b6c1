using System;
using System.Linq;
using Maps.Plugins.Interfaces;
using Plugin.SEM.Interfaces;
using Plugin.SEM.Model.Project;

namespace Rendario.Applications.Perseus.Plugin.SEM.Manager
{
    /// <summary>
    /// Finds a tile layer's reduced areas among the groups of layers that belong to it, and keeps them on the
    /// tile layer's origin.
    /// </summary>
    public class LayerToReducedAreaLink : ILayerToReducedAreaLink
    {
        public IAnnotationLayer GetReducedArea(ITileLayer tileLayer, Guid? reducedAreaGuid)
        {
            return tileLayer?.Layers.OfType<ILayerGroup>().SelectMany(group => group.Layers)
                .FirstOrDefault(layer => layer.Guid == reducedAreaGuid) as IAnnotationLayer;
        }

        public void MoveAllReducedAreas(ITileLayer tileLayer, SemAcquisitionParameters parameters)
        {
            var reducedArea = GetReducedArea(tileLayer, parameters?.ReducedAreaParameters.ReducedAreaGuid);
            if (reducedArea != null)
            {
                reducedArea.Origin = tileLayer.Origin;
            }
        }
    }
}
