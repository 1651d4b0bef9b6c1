using System.Collections.Generic;
using Maps.Plugins.Interfaces;
using Plugin.SEM.Interfaces;
using Plugin.SEM.Model.Project;

namespace Rendario.Applications.Perseus.Plugin.SEM.MEA
{
    /// <summary>
    /// A tile set as a job works on it: the layer, its parameters, its tiles with their centres on the stage, and
    /// the corrections of its energy levels.
    /// </summary>
    public class Tileset
    {
        public ITileLayer TileLayer { get; private set; }

        public SemAcquisitionParameters Parameters { get; private set; }

        public bool HasAcquiredTiles => TileLayer.HasAcquiredTiles;

        /// <summary>Whether the job works at the stage's position rather than the tile set's.</summary>
        public bool IsCurrentPositionRequired { get; private set; }

        public List<Tile> Tiles { get; } = new List<Tile>();

        public EnergySettings EnergySettings { get; } = new EnergySettings();

        /// <summary>Takes the layer's grid, row by row, each tile a step of the tile's width less the overlap from the first.</summary>
        public void FromTileLayer(ITileLayer tileLayer, SemAcquisitionParameters parameters, bool isCurrentPositionRequired)
        {
            (TileLayer, Parameters, IsCurrentPositionRequired) = (tileLayer, parameters, isCurrentPositionRequired);
            var first = Tile00Center(tileLayer);
            var tileWidth = tileLayer.TileHfw.Meters;
            var stepX = tileWidth * (1 - tileLayer.HorizontalOverlap);
            var stepY = tileWidth * tileLayer.TilePixelHeight / tileLayer.TilePixelWidth * (1 - tileLayer.VerticalOverlap);
            Tiles.Clear();
            for (var row = 0; row < tileLayer.Rows; row++)
            {
                for (var column = 0; column < tileLayer.Columns; column++)
                {
                    Rendario.Applications.Common.MathEx.Rotate2DPoint(tileLayer.ScanRotation.Degrees, column * stepX, -row * stepY, out var dx, out var dy);
                    Tiles.Add(new Tile(new Pair<int>(column, row), first.X + dx, first.Y + dy));
                }
            }
        }

        /// <summary>The first tile lies at the grid's top left, turned with the grid about its origin.</summary>
        public static DoublePair Tile00Center(ITileLayer tileLayer)
        {
            var tileWidth = tileLayer.TileHfw.Meters;
            var tileHeight = tileWidth * tileLayer.TilePixelHeight / tileLayer.TilePixelWidth;
            Rendario.Applications.Common.MathEx.Rotate2DPoint(tileLayer.ScanRotation.Degrees,
                (tileWidth - tileLayer.TotalHfw.Meters) / 2, (tileLayer.TotalVfw.Meters - tileHeight) / 2, out var dx, out var dy);
            return new DoublePair { X = (tileLayer.Origin?.X?.Meters ?? 0) + dx, Y = (tileLayer.Origin?.Y?.Meters ?? 0) + dy };
        }
    }
}
