using System;
using System.Collections.Generic;
using System.Linq;
using Maps.Plugins.Interfaces;
using Plugin.SEM.Interfaces;
using Plugin.SEM.Model.Project;
using Rendario.Applications.Perseus.Base.Types;

namespace Rendario.Applications.Perseus.Plugin.SEM.Manager
{
    /// <summary>
    /// Finds a tile layer's reduced areas among the groups of layers that belong to it, and keeps them in their place
    /// on the grid: when the grid's centre moves or it turns, each area moves and turns with it.
    /// </summary>
    public class LayerToReducedAreaLink : ILayerToReducedAreaLink
    {
        /// <summary>The grid's centre, in meters, and its turn, in degrees, that each tile layer's areas were last placed on.</summary>
        private readonly Dictionary<Guid, (double X, double Y, double Degrees)> placedOn = new Dictionary<Guid, (double X, double Y, double Degrees)>();

        public IAnnotationLayer GetReducedArea(ITileLayer tileLayer, Guid? reducedAreaGuid)
        {
            return tileLayer == null ? null : GroupedLayers(tileLayer).FirstOrDefault(layer => layer.Guid == reducedAreaGuid) as IAnnotationLayer;
        }

        /// <summary>The layers in the tile layer's groups, where its reduced areas lie.</summary>
        private static IEnumerable<ILayer> GroupedLayers(ITileLayer tileLayer)
        {
            return tileLayer.Layers.OfType<ILayerGroup>().SelectMany(group => group.Layers);
        }

        /// <summary>The first call for a tile layer takes its areas to be in their place on the grid as it is.</summary>
        public void MoveAllReducedAreas(ITileLayer tileLayer, SemAcquisitionParameters parameters)
        {
            if (tileLayer == null)
            {
                return;
            }
            var grid = (X: tileLayer.Origin?.X?.Meters ?? 0, Y: tileLayer.Origin?.Y?.Meters ?? 0, Degrees: tileLayer.ScanRotation.Degrees);
            lock (placedOn)
            {
                if (placedOn.TryGetValue(tileLayer.Guid, out var old))
                {
                    var turn = grid.Degrees - old.Degrees;
                    foreach (var area in GroupedLayers(tileLayer).OfType<IAnnotationLayer>())
                    {
                        var at = area.Origin;
                        Rendario.Applications.Common.MathEx.Rotate2DPoint(turn, (at?.X?.Meters ?? 0) - old.X, (at?.Y?.Meters ?? 0) - old.Y, out var dx, out var dy);
                        area.Origin = new Position(new Length(grid.X + dx), new Length(grid.Y + dy), at?.Z, new Angle((at?.R?.Degrees ?? 0) + turn), at?.AT, at?.BT);
                    }
                }
                placedOn[tileLayer.Guid] = grid;
            }
        }
    }
}
