// Stand-in for the host's plug-in SDK: the layers of the open project.
using System;
using System.Collections.Generic;
using Maps.Common.PerseusBase;
using Rendario.Applications.Perseus.Base.Types;

namespace Maps.Plugins.Interfaces.Services
{
    public interface ILayersManagerService
    {
        IEnumerable<ILayer> Layers { get; }

        event EventHandler<LayerEventArgs> LayerAdded;

        event EventHandler<LayerEventArgs> LayerRemoved;

        ILayer ImportImage(string imagePath, string name, FovRectangle fov);

        /// <summary>The layer of the project with that guid, or null.</summary>
        ILayer GetLayer(Guid layerGuid);

        void DeleteLayer(ILayer layer);

        ILayerGroup GetOrCreateLayerGroup(string name);

        /// <summary>A new tile layer with the source's grid, keeping the plug-in's data; in the group when one is given.</summary>
        ITileLayer CreateTileLayer(ITileLayer source, string name, Guid pluginGuid, object pluginParameters, ILayerGroup parent);

        /// <summary>A rectangle in the group, centred on the position and turned by the angle, in degrees.</summary>
        IAnnotationLayer CreateAnnotationLayer(ILayerGroup group, string name, Position center, double width, double height, double angle);
    }
}
