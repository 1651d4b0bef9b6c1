/*
 * Reads the scan settings that the microscope holds for a given beam, along with the values and
 * limits it allows. Resolution, dwell, frames, line integration and interlacing can be offered and
 * checked per beam.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Rendario.Applications.SAL;
using Rendario.Common.Metadata;

namespace Plugin.SEM.Interfaces
{
    public interface ISemAcquisition
    {
        ScanResolution GetScanResolution(BeamType beamType);

        Rendario.Common.Quantities.Time GetDwellTime(BeamType beamType);

        int GetNumberOfFrames(BeamType beamType);

        int GetLineIntegration(BeamType beamType);

        int GetScanInterlacing(BeamType beamType);

        /// <summary>
        /// With multiEnergy set, asks for the resolutions offered to multi-energy acquisitions; it
        /// defaults to false.
        /// </summary>
        ReadOnlyCollection<ScanResolution> GetAvailableResolutions(BeamType beamType, bool multiEnergy = false);

        Limits<Rendario.Common.Quantities.Time> GetDwellTimeLimits(BeamType beamType);

        /// <summary>The dwell times that the beam's scan generator offers.</summary>
        IEnumerable<Rendario.Common.Quantities.Time> GetDwellTimeList(BeamType beamType);

        bool IsLineIntegrationSupported(BeamType beamType);

        Limits<int> GetLineIntegrationLimits(BeamType beamType);

        bool IsScanInterlacingSupported(BeamType beamType);

        Limits<int> GetScanInterlacingLimits(BeamType beamType);
    }
}
