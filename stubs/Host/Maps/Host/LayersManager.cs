// Stand-in for the host program: the layers of the open project; each one added or removed raises its event.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Maps.Common.PerseusBase;
using Maps.Plugins.Interfaces;
using Maps.Plugins.Interfaces.Services;
using Rendario.Applications.Perseus.Base.Types;

namespace Maps.Host
{
    public class LayersManager : ILayersManagerService
    {
        private readonly List<ILayerGroup> groups = new List<ILayerGroup>();
        private readonly ConcurrentDictionary<Guid, object> layerData;

        public LayersManager(ConcurrentDictionary<Guid, object> layerData)
        {
            this.layerData = layerData;
        }

        public List<ILayer> Layers { get; } = new List<ILayer>();

        IEnumerable<ILayer> ILayersManagerService.Layers => Layers;

        public event EventHandler<LayerEventArgs> LayerAdded;

        public event EventHandler<LayerEventArgs> LayerRemoved;

        public void Add(ILayer layer)
        {
            Layers.Add(layer);
            LayerAdded?.Invoke(this, new LayerEventArgs(layer));
        }

        public ILayer ImportImage(string imagePath, string name, FovRectangle fov)
        {
            var layer = new ImageLayer(imagePath, name, fov);
            Add(layer);
            return layer;
        }

        public ILayer GetLayer(Guid layerGuid)
        {
            return Layers.FirstOrDefault(layer => layer.Guid == layerGuid);
        }

        public void DeleteLayer(ILayer layer)
        {
            if (Layers.Remove(layer))
            {
                LayerRemoved?.Invoke(this, new LayerEventArgs(layer));
            }
        }

        public ITileLayer CreateTileLayer(ITileLayer source, string name, Guid pluginGuid, object pluginParameters, ILayerGroup parent)
        {
            var layer = new TileLayer
            {
                DisplayName = name,
                PluginGuid = pluginGuid,
                TileHfw = source.TileHfw,
                HorizontalOverlap = source.HorizontalOverlap,
                VerticalOverlap = source.VerticalOverlap,
                Origin = source.Origin,
                ScanRotation = source.ScanRotation,
            };
            layer.ResizeWithMask(source.Columns, source.Rows);
            layer.SetScanResolution(source.TilePixelWidth, source.TilePixelHeight);
            layerData[layer.Guid] = pluginParameters;
            (parent as LayerGroup)?.Layers.Add(layer);
            Add(layer);
            return layer;
        }

        // The stand-in neither resets, resizes nor re-planes a tile layer, so it never raises these.
#pragma warning disable CS0067
        public event EventHandler<LayerEventArgs> TileLayerReset;

        public event EventHandler<LayerEventArgs> TileLayerResized;

        public event EventHandler<LayerEventArgs> TileLayerPlaneReset;
#pragma warning restore CS0067

        public ILayerGroup FindParent(Guid layerGuid)
        {
            return groups.FirstOrDefault(group => group.Layers.Any(layer => layer.Guid == layerGuid));
        }

        /// <summary>
        /// The sub-tiles share the tile's field: each is a count-th of its width, with no overlap, in a grid centred on
        /// the tile (a layer's origin is its grid's centre) and turned with the layer's grid.
        /// </summary>
        public ITileLayer CreateSubTiles(ITileLayer tileLayer, ITile tile, uint count, ILayerGroup parent, ITileLayerManager tileLayerManager)
        {
            var tileWidth = tileLayer.TileHfw.Meters;
            var tileHeight = tileWidth * tileLayer.TilePixelHeight / tileLayer.TilePixelWidth;
            var origin = tileLayer.Origin;
            Rendario.Applications.Common.MathEx.Rotate2DPoint(tileLayer.ScanRotation.Degrees,
                (tile.Column - (tileLayer.Columns - 1) / 2.0) * tileWidth * (1 - tileLayer.HorizontalOverlap),
                -(tile.Row - (tileLayer.Rows - 1) / 2.0) * tileHeight * (1 - tileLayer.VerticalOverlap), out var dx, out var dy);
            var layer = new TileLayer
            {
                DisplayName = tileLayer.DisplayName + " sub-tiles",
                PluginGuid = tileLayer.PluginGuid,
                TileHfw = new Length(tileWidth / count),
                HorizontalOverlap = 0,
                VerticalOverlap = 0,
                ScanRotation = tileLayer.ScanRotation,
                Origin = new Position(new Length((origin?.X?.Meters ?? 0) + dx), new Length((origin?.Y?.Meters ?? 0) + dy), origin?.Z, origin?.R, origin?.AT, origin?.BT),
            };
            layer.ResizeWithMask(count, count);
            layer.SetScanResolution(tileLayer.TilePixelWidth, tileLayer.TilePixelHeight);
            (parent as LayerGroup)?.Layers.Add(layer);
            Add(layer);
            return layer;
        }

        public ILayerGroup GetOrCreateLayerGroup(string name)
        {
            var group = groups.FirstOrDefault(g => g.Name == name);
            if (group == null)
            {
                group = new LayerGroup(name);
                groups.Add(group);
            }
            return group;
        }

        public ILayerGroup CreateLayerGroup(ITileLayer tileLayer, string name)
        {
            var group = new LayerGroup(name);
            ((TileLayer)tileLayer).Layers.Add(group);
            return group;
        }

        public IAnnotationLayer CreateAnnotationLayer(ILayerGroup group, string name, Position center, double width, double height, double angle)
        {
            var layer = new AnnotationLayer { Group = group, Name = name, Origin = center, Width = width, Height = height, Angle = angle };
            (group as LayerGroup)?.Layers.Add(layer);
            Add(layer);
            return layer;
        }
    }
}
