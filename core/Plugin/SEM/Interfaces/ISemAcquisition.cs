using System.Collections.Generic;
using Rendario.Applications.SAL;
using Rendario.Common.Metadata;

namespace Plugin.SEM.Interfaces
{
    public interface ISemAcquisition
    {
        ScanResolution GetScanResolution(BeamType beamType);

        IEnumerable<ScanResolution> GetAvailableResolutions(BeamType beamType, bool multiEnergy = false);
    }
}
