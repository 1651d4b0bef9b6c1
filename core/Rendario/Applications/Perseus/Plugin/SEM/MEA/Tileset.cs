using Maps.Plugins.Interfaces;
using Plugin.SEM.Model.Project;

namespace Rendario.Applications.Perseus.Plugin.SEM.MEA
{
    /// <summary>
    /// A tile set as a job works on it: the layer, its parameters and the corrections of its energy levels.
    /// </summary>
    public class Tileset
    {
        public Tileset(ITileLayer tileLayer, SemAcquisitionParameters parameters, bool isCurrentPositionRequired)
        {
            TileLayer = tileLayer;
            Parameters = parameters;
            IsCurrentPositionRequired = isCurrentPositionRequired;
        }

        public ITileLayer TileLayer { get; }

        public SemAcquisitionParameters Parameters { get; }

        public bool HasAcquiredTiles => TileLayer.HasAcquiredTiles;

        /// <summary>Whether the job works at the stage's position rather than the tile set's.</summary>
        public bool IsCurrentPositionRequired { get; }

        public TilesetEnergySettings EnergySettings { get; } = new TilesetEnergySettings();
    }
}
