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

        /// <summary>A new group of layers that belongs to the tile layer.</summary>
        ILayerGroup CreateLayerGroup(ITileLayer tileLayer, string name);

        /// <summary>The group that holds the layer, or null.</summary>
        ILayerGroup FindParent(Guid layerGuid);

        /// <summary>A new tile layer in the group that covers the tile with count by count tiles; the manager serves it.</summary>
        ITileLayer CreateSubTiles(ITileLayer tileLayer, ITile tile, uint count, ILayerGroup parent, ITileLayerManager tileLayerManager);

        /// <summary>Raised when a tile layer's tiles are reset, when its grid is resized, and when its planes are reset.</summary>
        event EventHandler<LayerEventArgs> TileLayerReset;

        event EventHandler<LayerEventArgs> TileLayerResized;

        event EventHandler<LayerEventArgs> TileLayerPlaneReset;

        /// <summary>A new tile layer with the source's grid, keeping the plug-in's data; in the group when one is given.</summary>
        ITileLayer CreateTileLayer(ITileLayer source, string name, Guid pluginGuid, object pluginParameters, ILayerGroup parent);

        /// <summary>A rectangle in the group, centred on the position and turned by the angle, in degrees.</summary>
        IAnnotationLayer CreateAnnotationLayer(ILayerGroup group, string name, Position center, double width, double height, double angle);
    }
}
