/*
 * Helpers that turn plug-in layer data into MEA job objects: one builds a Tileset from a tile
 * layer and its parameters, the other fills snapshot job parameters.
 */
using Maps.Plugins.Interfaces;
using Plugin.SEM.Interfaces;
using Plugin.SEM.Model.Project;
using Rendario.Applications.Perseus.Plugin.SEM.MEA;
using Rendario.Applications.Perseus.Base.Types;
using Rendario.Applications.Perseus.Plugin.SEM.MEA.Jobs;

namespace Rendario.Applications.Perseus.Plugin.SEM.Manager
{
    public static class Translator
    {
        public static Tileset PrepareInternalTilesetObjectForAligningEnergies(this ITileLayer tileLayer, SemAcquisitionParameters parameters, bool isCurrentPositionRequired)
        {
            var tileset = new Tileset();
            tileset.FromTileLayer(tileLayer, parameters, isCurrentPositionRequired);
            return tileset;
        }

        public static SnapshotJobParameters CreateSnapshotJobParameters(ISemAcquisitionParameters settings, Position position, Rendario.Types.Length height)
        {
            // The snapshot's width is the parameters' horizontal field width, while its height
            // comes from the caller.
            return new SnapshotJobParameters { BeamType = settings.BeamType, Width = settings.Hfw, Height = height, Position = position };
        }
    }
}
