using System;
using System.Collections.ObjectModel;
using Rendario.Applications.Perseus.Base.Types;
using Rendario.Common.Metadata;

namespace Plugin.SEM.Interfaces
{
    /// <summary>
    /// The microscope as the plug-in drives it: connection, beams, the current beam's field and the parts below.
    /// </summary>
    public interface ISemMicroscopeManager
    {
        bool IsConnected { get; }

        event EventHandler IsConnectedChanged;

        bool IsVolumeScope { get; }

        BeamType CurrentBeamType { get; set; }

        event EventHandler CurrentBeamTypeChanged;

        ReadOnlyCollection<BeamType> AvailableBeams { get; }

        Position CurrentStagePosition { get; }

        Length Hfw { get; }

        Angle ScanRotationAngle { get; }

        Length GetHfw(BeamType beamType);

        /// <summary>The factor by which the beam's field width is corrected after a calibration; 1 for none.</summary>
        double GetHfwCorrectionMultiplier(BeamType beamType);

        void ClearHfwCorrectionMultiplier(BeamType beamType);

        /// <summary>The beam's scan rotation offset found by an alignment, or null.</summary>
        Rendario.Types.Angle GetScanRotationCalibrationOffset(BeamType beamType);

        void ClearScanRotationCalibrationOffset(BeamType beamType);

        bool NavCamAvailable { get; }

        ISemStage Stage { get; }

        ISemImaging Imaging { get; }

        ISemAcquisition Acquisition { get; }

        ISemSlicer Slicer { get; }
    }
}
