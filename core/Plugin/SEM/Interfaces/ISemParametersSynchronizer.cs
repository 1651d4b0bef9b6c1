using Maps.Common.PerseusBase;
using Maps.Plugins.Interfaces;
using Plugin.SEM.Model.Project;
using Rendario.Applications.Perseus.Base.Types;
using Rendario.Common.Metadata;

namespace Plugin.SEM.Interfaces
{
    public interface ISemParametersSynchronizer
    {
        /// <summary>
        /// Puts the image file into the open project at the given stage position, field width and rotation, and
        /// returns the field of view it covers there.
        /// </summary>
        /// <summary>Gives the tile layer one channel for each quad that the tile set acquires.</summary>
        void RefreshChannels(ITileLayer tileLayer, SemAcquisitionParameters parameters);

        FovRectangle SendSnapshotToMaps(string imagePath, BeamType beamType, Position position, Length hfw, Angle? rotation, double? highVoltage);
    }
}
