using System;
using Maps.Plugins.Interfaces;
using Plugin.SEM.Model.Project;

namespace Plugin.SEM.Interfaces
{
    /// <summary>
    /// The reduced areas of the tile layers: annotation layers that keep to their tile layer.
    /// </summary>
    public interface ILayerToReducedAreaLink
    {
        IAnnotationLayer GetReducedArea(ITileLayer tileLayer, Guid? reducedAreaGuid);

        void MoveAllReducedAreas(ITileLayer tileLayer, SemAcquisitionParameters parameters);
    }
}
