// Replacement for the maker's metadata library: the optics' part of an image's metadata.
using Rendario.Types;

namespace Rendario.Common.Metadata
{
    public class OpticsSettings
    {
        public double? AccelerationVoltage { get; set; }

        public PointLength? FullScanFieldOfView { get; set; }
    }
}
