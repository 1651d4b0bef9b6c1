using AutoFunctionLibrarySem.Interfaces.Structures;
using Maps.Plugins.Interfaces;
using Maps.Plugins.Interfaces.Services;
using Maps.Plugins.Services.Layers.DataCache;
using Plugin.SEM.Interfaces;
using Plugin.SEM.Model.Project;
using Rendario.Applications.Perseus.Base.Types;

namespace Rendario.Applications.Perseus.Plugin.SEM.Manager
{
    /// <summary>
    /// The reduced areas' manager, which the tile-set pages are handed. When the host adds a tile layer of this
    /// plug-in, it makes the layer's parameters and, in a group of the layer, a hidden reduced area for the tile set
    /// and one for each autofunction, linked by the parameters' guids: each centred on the grid, turned with it and
    /// as large as its Location's share of a tile's frame. The areas then move and turn with the grid.
    /// </summary>
    public class ReducedAreaManager
    {
        private readonly ILayersManagerService layersManager;

        public ReducedAreaManager(ILayersManagerService layersManager, ILayerDataCache<SemAcquisitionParameters> tileLayerDataCache,
            ILayerToReducedAreaLink layerToReducedAreaLink)
        {
            this.layersManager = layersManager;
            layersManager.LayerAdded += (sender, e) =>
            {
                if (e.Layer is ITileLayer tileLayer && tileLayer.PluginGuid == PluginGuidHolder.Guid)
                {
                    var parameters = tileLayerDataCache.GetOrCreateParameters(tileLayer);
                    CreateReducedAreas(tileLayer, parameters);
                    layerToReducedAreaLink.MoveAllReducedAreas(tileLayer, parameters);
                    tileLayer.PropertyChanged += (layer, change) =>
                    {
                        if (change.PropertyName == nameof(ITileLayer.Origin) || change.PropertyName == nameof(ITileLayer.ScanRotation))
                        {
                            layerToReducedAreaLink.MoveAllReducedAreas(tileLayer, parameters);
                        }
                    };
                }
            };
        }

        private void CreateReducedAreas(ITileLayer tileLayer, SemAcquisitionParameters parameters)
        {
            var group = layersManager.CreateLayerGroup(tileLayer, "Reduced areas");
            parameters.ReducedAreaParameters.ReducedAreaGuid = CreateReducedArea(group, tileLayer, tileLayer.DisplayName, parameters.ReducedAreaParameters.Location);
            foreach (AutofunctionDefinition definition in parameters.AutofunctionsDefinitions)
            {
                definition.ReducedAreaGuid = CreateReducedArea(group, tileLayer, definition.Name, ((IReducedAreaSettings)definition.Settings).Location);
            }
        }

        private System.Guid CreateReducedArea(ILayerGroup group, ITileLayer tileLayer, string name, IReducedAreaLocation location)
        {
            var tileWidth = tileLayer.TileHfw.Meters;
            var origin = tileLayer.Origin;
            var area = layersManager.CreateAnnotationLayer(group, name, new Position(origin?.X, origin?.Y, origin?.Z, tileLayer.ScanRotation, origin?.AT, origin?.BT),
                location.Width * tileWidth, location.Height * tileWidth * tileLayer.TilePixelHeight / tileLayer.TilePixelWidth, 0);
            area.Visible = false;
            return area.Guid;
        }
    }
}
