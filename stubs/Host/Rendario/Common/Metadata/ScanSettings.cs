// Replacement for the maker's metadata library: the scan's part of an image's metadata.
using Rendario.Types;

namespace Rendario.Common.Metadata
{
    public class ScanSettings
    {
        public Angle ScanRotation { get; set; }
    }
}
