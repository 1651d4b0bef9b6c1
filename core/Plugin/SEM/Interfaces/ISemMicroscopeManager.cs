using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Maps.Plugins.Interfaces;
using Plugin.SEM.Interfaces.EventArgs;
using Rendario.Applications.Perseus.Base.Types;
using Rendario.Applications.SAL;
using Rendario.Common.Metadata;

namespace Plugin.SEM.Interfaces
{
    /// <summary>
    /// The microscope as the plug-in drives it: connection, beams, the current beam's field and the parts below.
    /// </summary>
    public interface ISemMicroscopeManager : IMicroscopeManager
    {
        bool IsConnected { get; }

        event EventHandler IsConnectedChanged;

        bool IsVolumeScope { get; }

        /// <summary>The microscope's model name, as it reports it.</summary>
        string MicroscopeModel { get; }

        /// <summary>Raised when the stage's axes come or go.</summary>
        event EventHandler AvailableAxesChanged;

        event EventHandler<LimitsChangeEventArgs<Rendario.Common.Quantities.Length>> HfwLimitsChanged;

        event EventHandler<LimitsChangeEventArgs<Rendario.Common.Quantities.Length>> WorkingDistanceLimitsChanged;

        event EventHandler<LimitsChangeEventArgs<Rendario.Common.Quantities.Time>> DwellTimeLimitsChanged;

        event EventHandler<LimitsChangeEventArgs<int>> LineIntegrationLimitsChanged;

        event EventHandler<LimitsChangeEventArgs<int>> ScanInterlacingLimitsChanged;

        Limits<Rendario.Common.Quantities.Length> GetHfwLimits(BeamType beamType);

        Rendario.Types.Length GetWorkingDistance(BeamType beamType);

        /// <summary>The beam's scan rotation, in degrees.</summary>
        double GetScanRotationDeg(BeamType beamType);

        void SetScanRotationDeg(BeamType beamType, double degrees);

        Enums.VacuumMode GetVacuumMode();

        /// <summary>Puts the electron column in the beam mode.</summary>
        void SetElectronOpticalUsecase(BeamMode beamMode);

        /// <summary>Sets the beam's field width; with applyCorrection, corrected by the beam's HFW correction.</summary>
        void SetHfw(BeamType beamType, Rendario.Common.Quantities.Length hfw, bool applyCorrection);

        /// <summary>Runs the autofunction of that type with the beam; throws InvalidOperationException when it cannot.</summary>
        void RunAutofunction(AutoFunctionLibrarySem.Interfaces.Types.AutoFunctionType type, BeamType beamType, System.Threading.CancellationToken cancellation);

        /// <summary>The scan resolutions that the beam offers now.</summary>
        IEnumerable<ScanResolution> GetCurrentlyAvailableResolutions(BeamType beamType);

        /// <summary>The beam's acceleration voltage, in volts.</summary>
        double GetBeamHighVoltage(BeamType beamType);

        /// <summary>Raised with the beam's new voltage.</summary>
        event EventHandler<BeamPropertyChangedEventArgs<Rendario.Common.Quantities.Voltage>> HighVoltageChanges;

        /// <summary>The working distance that the beam's focus refers to.</summary>
        Rendario.Common.Quantities.Length GetWorkingDistanceReference(BeamType beamType);

        /// <summary>Turns detector names between the microscope's user interface and the plug-in.</summary>
        IDetectorNameTranslator DetectorNameTranslator { get; }

        /// <summary>The voltages, in volts, that the beam may be set to now.</summary>
        IList<double> GetCurrentlyAvailableVoltages(BeamType beamType);

        /// <summary>The beam's current, in amperes.</summary>
        double GetBeamCurrent(BeamType beamType);

        /// <summary>The currents, in amperes, that the beam offers at that voltage.</summary>
        IList<double> GetAvailableCurrents(BeamType beamType, Rendario.Common.Quantities.Voltage voltage);

        /// <summary>The currents, in amperes, that the beam offers at its voltage now.</summary>
        IList<double> GetCurrentlyAvailableCurrents(BeamType beamType);

        IBeamModeDescription GetCurrentElectronBeamMode();

        IBeamModes GetAvailableElectronBeamModes();

        bool IsElectronBeamModeAvailable(BeamMode beamMode);

        event EventHandler AvailableElectronBeamModesChanged;

        Limits<Rendario.Common.Quantities.Length> GetWorkingDistanceLimits(BeamType beamType);

        /// <summary>Sets the microscope up as the tile set acquires: its beam, field width, dwell and resolution.</summary>
        void ApplyTileSetDefinition(object sender, ITileLayer tileLayer);

        /// <summary>Copies the microscope's beam, field width, dwell and resolution into the tile set.</summary>
        void ApplyMicroscopeSettings(ITileLayer tileLayer);

        BeamType CurrentBeamType { get; set; }

        event EventHandler CurrentBeamTypeChanged;

        ReadOnlyCollection<BeamType> AvailableBeams { get; }

        Length Hfw { get; }

        Angle ScanRotationAngle { get; }

        Length GetHfw(BeamType beamType);

        /// <summary>The factor by which the beam's field width is corrected after a calibration; 1 for none.</summary>
        double GetHfwCorrectionMultiplier(BeamType beamType);

        void ClearHfwCorrectionMultiplier(BeamType beamType);

        /// <summary>The beam's scan rotation offset found by an alignment, or null.</summary>
        Rendario.Types.Angle GetScanRotationCalibrationOffset(BeamType beamType);

        void ClearScanRotationCalibrationOffset(BeamType beamType);

        /// <summary>Whether the beam's scan rotation may be calibrated.</summary>
        bool GetScanRotationCalibrationAvailable(BeamType beamType);

        /// <summary>Whether a snapshot may be taken at a field width of its own.</summary>
        bool SnapshotHereWithHfwSupported { get; }

        /// <summary>Raised with whether the stage can rotate now.</summary>
        event EventHandler<EventArgs<bool>> CanRotateStageChanged;

        bool NavCamAvailable { get; }

        ISemStage Stage { get; }

        ISemImaging Imaging { get; }

        ISemAcquisition Acquisition { get; }

        ISemSlicer Slicer { get; }
    }
}
