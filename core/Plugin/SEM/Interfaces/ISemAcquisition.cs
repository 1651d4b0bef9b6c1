using Rendario.Applications.SAL;
using Rendario.Common.Metadata;

namespace Plugin.SEM.Interfaces
{
    public interface ISemAcquisition
    {
        ScanResolution GetScanResolution(BeamType beamType);
    }
}
