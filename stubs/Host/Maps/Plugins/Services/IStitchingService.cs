// Stand-in for the host's plug-in SDK: what stitching a tile layer's images found of the microscope's field width and
// scan rotation.
using Maps.Plugins.Interfaces;
using Rendario.Applications.Perseus.Base.Types;

namespace Maps.Plugins.Services
{
    public interface IStitchingService
    {
        bool CanGetHfwCorrection(ITileLayer tileLayer);

        bool CanGetScanRotationOffset(ITileLayer tileLayer);

        /// <summary>The factor by which the tiles were wider than the field width said.</summary>
        double GetHfwCorrection(ITileLayer tileLayer);

        Angle GetScanRotationOffset(ITileLayer tileLayer);
    }
}
