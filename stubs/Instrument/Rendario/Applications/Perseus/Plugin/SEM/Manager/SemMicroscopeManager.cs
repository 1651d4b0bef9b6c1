// Stand-in for the microscope: a simulated instrument in memory, with its beams, stage, displays and nav-cam.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Maps.Common.Extensions;
using Maps.Common.Services;
using Maps.Plugins.Interfaces;
using Maps.Plugins.Services.Layers.DataCache;
using Plugin.SEM.Interfaces;
using Plugin.SEM.Interfaces.Enums;
using Plugin.SEM.Interfaces.EventArgs;
using Plugin.SEM.Model.Project;
using Rendario.Applications.Perseus.Base.Types;
using Rendario.Applications.SAL;
using Rendario.Common.Metadata;

namespace Rendario.Applications.Perseus.Plugin.SEM.Manager
{
    /// <summary>
    /// Simulates a microscope entirely in memory, with one state object per beam for Electron and
    /// Ion. All beam getters and setters go through Beam, which rejects any other beam type. Limit
    /// setters and voltage changes raise their matching events. The tile-layer methods copy
    /// settings between a beam and the tile layer's cached acquisition parameters, and they require
    /// a connection. Creating an instance makes it the microscope that SDB reports on.
    /// </summary>
    public class SemMicroscopeManager : ISemMicroscopeManager, ISemAcquisition
    {
        /// <summary>
        /// These are the only beams. NavCam is absent, so any per-beam call for it throws.
        /// </summary>
        private readonly Dictionary<BeamType, BeamState> beams = new Dictionary<BeamType, BeamState>
        {
            { BeamType.Electron, new BeamState(100e-6, 0, 5000) },
            { BeamType.Ion, new BeamState(200e-6, 0, 30000) },
        };

        private bool isConnected;
        private BeamType currentBeamType = BeamType.Electron;

        public SemMicroscopeManager()
        {
            Stage = new SemStage();
            Imaging = new SemImaging(this);
            Slicer = new SemSlicer(this);
            OptionalDevices = new OptionalDevices(this);
            IsConnected = false;
            // The newest instance replaces any earlier one as the microscope that
            // SDB.IsMicroscopeAvailable checks.
            SDB.Microscope = this;
        }

        /// <summary>Whether the last microscope created is connected.</summary>
        public static bool Online { get; private set; }

        public bool IsConnected
        {
            get => isConnected;
            set
            {
                // Online is static, so it follows whichever instance last set IsConnected. The
                // event fires even when the value does not change.
                isConnected = Online = value;
                IsConnectedChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public event EventHandler IsConnectedChanged;

        public bool IsVolumeScope { get; set; }

        public string MicroscopeModel { get; set; } = "Simulated SEM";

        public event EventHandler AvailableAxesChanged;

        public event EventHandler<LimitsChangeEventArgs<Rendario.Common.Quantities.Length>> HfwLimitsChanged;

        public event EventHandler<LimitsChangeEventArgs<Rendario.Common.Quantities.Length>> WorkingDistanceLimitsChanged;

        public event EventHandler<LimitsChangeEventArgs<Rendario.Common.Quantities.Time>> DwellTimeLimitsChanged;

        public event EventHandler<LimitsChangeEventArgs<int>> LineIntegrationLimitsChanged;

        public event EventHandler<LimitsChangeEventArgs<int>> ScanInterlacingLimitsChanged;

        public event EventHandler AvailableElectronBeamModesChanged;

        /// <summary>The electron beam modes that the column offers now.</summary>
        public IList<BeamMode> AvailableElectronBeamModes { get; } = new List<BeamMode> { BeamMode.Standard, BeamMode.Acceleration };

        public BeamMode CurrentElectronBeamMode { get; set; } = BeamMode.Standard;

        public void SetAvailableElectronBeamModes(params BeamMode[] modes)
        {
            AvailableElectronBeamModes.Clear();
            foreach (var mode in modes)
            {
                AvailableElectronBeamModes.Add(mode);
            }
            AvailableElectronBeamModesChanged?.Invoke(this, EventArgs.Empty);
        }

        public IBeamModeDescription GetCurrentElectronBeamMode()
        {
            return new BeamModeDescription(CurrentElectronBeamMode.ToString(), CurrentElectronBeamMode);
        }

        public IBeamModes GetAvailableElectronBeamModes()
        {
            var modes = new BeamModes();
            modes.AddRange(AvailableElectronBeamModes.Select(mode => new BeamModeDescription(mode.ToString(), mode)));
            return modes;
        }

        public bool IsElectronBeamModeAvailable(BeamMode beamMode)
        {
            return AvailableElectronBeamModes.Contains(beamMode);
        }

        public Rendario.Types.Length GetWorkingDistance(BeamType beamType)
        {
            return new Rendario.Types.Length(Beam(beamType).WorkingDistance, Rendario.Types.LinearUnit.Meters);
        }

        public void SetWorkingDistance(BeamType beamType, double meters)
        {
            Beam(beamType).WorkingDistance = meters;
        }

        public IList<double> GetCurrentlyAvailableVoltages(BeamType beamType)
        {
            return Beam(beamType).Voltages;
        }

        public double GetBeamCurrent(BeamType beamType)
        {
            return Beam(beamType).Current;
        }

        public void SetBeam(BeamType beamType, double volts, double amperes)
        {
            // Only a voltage change raises HighVoltageChanges. A change of current alone raises no
            // event.
            var changed = Beam(beamType).HighVoltage != volts;
            Beam(beamType).HighVoltage = volts;
            Beam(beamType).Current = amperes;
            if (changed)
            {
                HighVoltageChanges?.Invoke(this, new BeamPropertyChangedEventArgs<Rendario.Common.Quantities.Voltage>(beamType, new Rendario.Common.Quantities.Voltage(volts)));
            }
        }

        public event EventHandler<BeamPropertyChangedEventArgs<Rendario.Common.Quantities.Voltage>> HighVoltageChanges;

        /// <summary>Sets what the optics give: contrast, brightness and working distance.</summary>
        public void SetOptics(BeamType beamType, global::Plugin.SEM.Interfaces.DataStructures.AbsoluteOpticalSettings optics)
        {
            var beam = Beam(beamType);
            beam.Contrast = optics.Contrast ?? beam.Contrast;
            beam.Brightness = optics.Brightness ?? beam.Brightness;
            beam.WorkingDistance = optics.WorkingDistance ?? beam.WorkingDistance;
        }

        public void SetScan(BeamType beamType, Rendario.Types.Dwell dwell, ScanResolution resolution, int frames)
        {
            var beam = Beam(beamType);
            beam.Dwell = dwell ?? beam.Dwell;
            beam.ScanResolution = resolution;
            beam.Frames = frames;
        }

        public Rendario.Types.Dwell GetDwell(BeamType beamType)
        {
            return Beam(beamType).Dwell;
        }

        public Rendario.Common.Quantities.Time GetDwellTime(BeamType beamType)
        {
            return new Rendario.Common.Quantities.Time(Beam(beamType).Dwell.RawValue);
        }

        public int GetNumberOfFrames(BeamType beamType)
        {
            return Beam(beamType).Frames;
        }

        public int GetLineIntegration(BeamType beamType)
        {
            return Beam(beamType).LineIntegration;
        }

        public int GetScanInterlacing(BeamType beamType)
        {
            return Beam(beamType).ScanInterlacing;
        }

        public VacuumMode VacuumMode { get; set; }

        public VacuumMode GetVacuumMode()
        {
            return VacuumMode;
        }

        public void SetElectronOpticalUsecase(BeamMode beamMode)
        {
            CurrentElectronBeamMode = beamMode;
        }

        public void SetHfw(BeamType beamType, Rendario.Common.Quantities.Length hfw, bool applyCorrection)
        {
            // With correction, 100 µm and a multiplier of 1.05 store 105 µm. Without it, the value
            // is stored as given.
            SetHfw(beamType, hfw.Value * (applyCorrection ? GetHfwCorrectionMultiplier(beamType) : 1));
        }

        /// <summary>The focus refers to the beam's working distance.</summary>
        public Rendario.Common.Quantities.Length GetWorkingDistanceReference(BeamType beamType)
        {
            return new Rendario.Common.Quantities.Length(Beam(beamType).WorkingDistance);
        }

        public IDetectorNameTranslator DetectorNameTranslator { get; } = new DetectorNameTranslator();

        /// <summary>The beam's current steps, which scale with the voltage.</summary>
        public IList<double> GetAvailableCurrents(BeamType beamType, Rendario.Common.Quantities.Voltage voltage)
        {
            var beam = Beam(beamType);
            // Steps are scaled by the requested voltage over the highest, 30 kV. At 5 kV, the 100
            // pA step becomes about 16.7 pA.
            return beam.CurrentSteps.Select(current => current * voltage.Value / beam.Voltages.Max()).ToList();
        }

        public IList<double> GetCurrentlyAvailableCurrents(BeamType beamType)
        {
            return GetAvailableCurrents(beamType, new Rendario.Common.Quantities.Voltage(Beam(beamType).HighVoltage));
        }

        public bool NavCamAvailable => true;

        public BeamType CurrentBeamType
        {
            get => currentBeamType;
            set
            {
                // The check is made before the field changes, so an unknown beam leaves the
                // current beam and listeners untouched.
                if (!beams.ContainsKey(value))
                {
                    throw new ArgumentException("The microscope has no " + value + " beam.");
                }
                currentBeamType = value;
                CurrentBeamTypeChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public event EventHandler CurrentBeamTypeChanged;

        public ReadOnlyCollection<BeamType> AvailableBeams => new List<BeamType>(beams.Keys).AsReadOnly();

        public Position CurrentStagePosition => Stage.MechanicalToStage(Stage.CurrentMechanicalPosition);

        public Length Hfw => GetHfw(CurrentBeamType);

        public Angle ScanRotationAngle => new Angle(Beam(CurrentBeamType).ScanRotationDegrees);

        public SemStage Stage { get; }

        public SemImaging Imaging { get; }

        public ISemAcquisition Acquisition => this;

        public SemSlicer Slicer { get; }

        /// <summary>The devices that the microscope may have: its microtome.</summary>
        public OptionalDevices OptionalDevices { get; }

        ISemSlicer ISemMicroscopeManager.Slicer => Slicer;

        ISemStage ISemMicroscopeManager.Stage => Stage;

        ISemImaging ISemMicroscopeManager.Imaging => Imaging;

        public Length GetHfw(BeamType beamType)
        {
            return new Length(Beam(beamType).Hfw);
        }

        public void SetHfw(BeamType beamType, double meters)
        {
            Beam(beamType).Hfw = meters;
        }

        public void SetScanRotationDeg(BeamType beamType, double degrees)
        {
            Beam(beamType).ScanRotationDegrees = degrees;
        }

        /// <summary>The working distance at which the simulated sample is in focus, in meters.</summary>
        public double SampleWorkingDistance { get; set; } = 4e-3;

        /// <summary>How long each autofunction takes.</summary>
        public TimeSpan AutofunctionDuration { get; set; } = TimeSpan.FromMilliseconds(50);

        /// <summary>The autofunctions run, in their order.</summary>
        public List<(AutoFunctionLibrarySem.Interfaces.Types.AutoFunctionType Type, BeamType Beam)> AutofunctionRuns { get; } = new List<(AutoFunctionLibrarySem.Interfaces.Types.AutoFunctionType, BeamType)>();

        /// <summary>The beam's detector contrast and brightness, in percent.</summary>
        public (double Contrast, double Brightness) GetContrastBrightness(BeamType beamType)
        {
            return (Beam(beamType).Contrast, Beam(beamType).Brightness);
        }

        /// <summary>Focus finds the sample's working distance; contrast and brightness fill the detector's range.</summary>
        public void RunAutofunction(AutoFunctionLibrarySem.Interfaces.Types.AutoFunctionType type, BeamType beamType, System.Threading.CancellationToken cancellation)
        {
            if (!IsConnected)
            {
                throw new InvalidOperationException("The microscope is not connected.");
            }
            var beam = Beam(beamType);
            // WaitOne returns true if cancellation comes during the wait. The beam is then left
            // unchanged and the run is not recorded.
            if (cancellation.WaitHandle.WaitOne(AutofunctionDuration))
            {
                throw new OperationCanceledException(cancellation);
            }
            switch (type)
            {
                case AutoFunctionLibrarySem.Interfaces.Types.AutoFunctionType.WorkingDistance:
                    beam.WorkingDistance = SampleWorkingDistance;
                    break;
                case AutoFunctionLibrarySem.Interfaces.Types.AutoFunctionType.ContrastBrightness:
                    beam.Contrast = 50;
                    beam.Brightness = 50;
                    break;
            }
            // The lock keeps concurrent runs from corrupting the shared list.
            lock (AutofunctionRuns)
            {
                AutofunctionRuns.Add((type, beamType));
            }
        }

        public IEnumerable<ScanResolution> GetCurrentlyAvailableResolutions(BeamType beamType)
        {
            return GetAvailableResolutions(beamType);
        }

        public double GetScanRotationDeg(BeamType beamType)
        {
            return Beam(beamType).ScanRotationDegrees;
        }

        public Limits<Rendario.Common.Quantities.Length> GetHfwLimits(BeamType beamType)
        {
            return Beam(beamType).HfwLimits;
        }

        /// <summary>A new field-width range for the beam, as after a change of its working distance.</summary>
        public void SetHfwLimits(BeamType beamType, double minMeters, double maxMeters)
        {
            // The chained assignment stores the new limits and passes the same object to the
            // event.
            var limits = Beam(beamType).HfwLimits = new Limits<Rendario.Common.Quantities.Length>(new Rendario.Common.Quantities.Length(minMeters), new Rendario.Common.Quantities.Length(maxMeters));
            HfwLimitsChanged?.Invoke(this, new LimitsChangeEventArgs<Rendario.Common.Quantities.Length>(beamType, limits));
        }

        public Limits<Rendario.Common.Quantities.Length> GetWorkingDistanceLimits(BeamType beamType)
        {
            // This call only rejects unknown beams. Every beam gets the same 1 mm to 50 mm range.
            Beam(beamType);
            return new Limits<Rendario.Common.Quantities.Length>(new Rendario.Common.Quantities.Length(1e-3), new Rendario.Common.Quantities.Length(50e-3));
        }

        public Limits<Rendario.Common.Quantities.Time> GetDwellTimeLimits(BeamType beamType)
        {
            return Beam(beamType).DwellLimits;
        }

        public void SetDwellTimeLimits(BeamType beamType, double minSeconds, double maxSeconds)
        {
            var limits = Beam(beamType).DwellLimits = new Limits<Rendario.Common.Quantities.Time>(new Rendario.Common.Quantities.Time(minSeconds), new Rendario.Common.Quantities.Time(maxSeconds));
            DwellTimeLimitsChanged?.Invoke(this, new LimitsChangeEventArgs<Rendario.Common.Quantities.Time>(beamType, limits));
        }

        /// <summary>The scan generator's dwell steps within the beam's limits: 100 ns, 300 ns, 1 µs, 3 µs and so on.</summary>
        public IEnumerable<Rendario.Common.Quantities.Time> GetDwellTimeList(BeamType beamType)
        {
            var limits = Beam(beamType).DwellLimits;
            // Decades start at 100 ns, so a minimum below that adds no shorter step. With 25 ns to
            // 1 ms limits, the list begins 100 ns, 300 ns, 1 µs, 3 µs.
            for (var decade = 1e-7; decade <= limits.Max.Seconds; decade *= 10)
            {
                foreach (var step in new[] { decade, 3 * decade })
                {
                    if (step >= limits.Min.Seconds && step <= limits.Max.Seconds)
                    {
                        yield return new Rendario.Common.Quantities.Time(step);
                    }
                }
            }
        }

        public bool IsLineIntegrationSupported(BeamType beamType)
        {
            return true;
        }

        public Limits<int> GetLineIntegrationLimits(BeamType beamType)
        {
            return new Limits<int>(1, 255);
        }

        public bool IsScanInterlacingSupported(BeamType beamType)
        {
            return beamType == BeamType.Electron;
        }

        public Limits<int> GetScanInterlacingLimits(BeamType beamType)
        {
            return new Limits<int>(1, 8);
        }

        /// <summary>Takes the tile set's beam, field width, dwell and resolution.</summary>
        public void ApplyTileSetDefinition(object sender, ITileLayer tileLayer)
        {
            var parameters = Parameters(tileLayer);
            // The setter validates the beam and raises CurrentBeamTypeChanged before the beam's
            // field width, dwell and resolution are copied.
            CurrentBeamType = parameters.BeamType;
            var beam = Beam(parameters.BeamType);
            beam.Hfw = tileLayer.TileHfw.Meters;
            // A null dwell in the parameters keeps the beam's existing dwell.
            beam.Dwell = parameters.DwellTime ?? beam.Dwell;
            beam.ScanResolution = new ScanResolution(tileLayer.TilePixelWidth, tileLayer.TilePixelHeight);
        }

        /// <summary>Gives the tile set the current beam with its field width, dwell and resolution.</summary>
        public void ApplyMicroscopeSettings(ITileLayer tileLayer)
        {
            var parameters = Parameters(tileLayer);
            var beam = Beam(CurrentBeamType);
            parameters.BeamType = CurrentBeamType;
            parameters.DwellTime = beam.Dwell;
            parameters.ScanResolution = beam.ScanResolution;
            tileLayer.TileHfw = new Length(beam.Hfw);
            tileLayer.SetScanResolution(beam.ScanResolution.Width, beam.ScanResolution.Height);
        }

        /// <summary>
        /// This throws when disconnected or when the layer has no cached SemAcquisitionParameters.
        /// Both tile-layer methods therefore fail before changing anything.
        /// </summary>
        private SemAcquisitionParameters Parameters(ITileLayer tileLayer)
        {
            if (!IsConnected)
            {
                throw new InvalidOperationException("The microscope is not connected.");
            }
            return MapsServices.GetService<ILayerDataCache<SemAcquisitionParameters>>().GetParameters(tileLayer)
                ?? throw new ArgumentException("The tile layer has no parameters of this plug-in.");
        }

        public double GetBeamHighVoltage(BeamType beamType)
        {
            return Beam(beamType).HighVoltage;
        }

        public ScanResolution GetScanResolution(BeamType beamType)
        {
            return Beam(beamType).ScanResolution;
        }

        /// <summary>The scan resolutions of the beam's scan generator; it makes no difference for multi-energy.</summary>
        public ReadOnlyCollection<ScanResolution> GetAvailableResolutions(BeamType beamType, bool multiEnergy = false)
        {
            // This call only rejects unknown beams. The resolution list is the same for every beam
            // and multi-energy setting.
            Beam(beamType);
            return Array.AsReadOnly(new[] { new ScanResolution(768, 512), new ScanResolution(1536, 1024), new ScanResolution(3072, 2048), new ScanResolution(4096, 4096), new ScanResolution(6144, 4096) });
        }

        public double GetHfwCorrectionMultiplier(BeamType beamType)
        {
            return Beam(beamType).HfwCorrectionMultiplier;
        }

        public void SetHfwCorrectionMultiplier(BeamType beamType, double multiplier)
        {
            Beam(beamType).HfwCorrectionMultiplier = multiplier;
        }

        public void ClearHfwCorrectionMultiplier(BeamType beamType)
        {
            Beam(beamType).HfwCorrectionMultiplier = 1;
        }

        public Rendario.Types.Angle GetScanRotationCalibrationOffset(BeamType beamType)
        {
            return Beam(beamType).ScanRotationCalibrationOffset;
        }

        public void SetScanRotationCalibrationOffset(BeamType beamType, Rendario.Types.Angle offset)
        {
            Beam(beamType).ScanRotationCalibrationOffset = offset;
        }

        public void SetScanRotationCalibrationOffset(BeamType beamType, Rendario.Common.Quantities.Angle offset)
        {
            SetScanRotationCalibrationOffset(beamType, new Rendario.Types.Angle(offset.Value, Rendario.Types.AngleUnit.Degrees));
        }

        public bool ScanRotationCalibrationAvailable { get; set; } = true;

        public bool GetScanRotationCalibrationAvailable(BeamType beamType)
        {
            // The beam is only checked. The answer is the shared flag, the same for both beams.
            Beam(beamType);
            return ScanRotationCalibrationAvailable;
        }

        public bool SnapshotHereWithHfwSupported { get; set; } = true;

        /// <summary>The simulated stage always rotates, so this is never raised.</summary>
#pragma warning disable CS0067
        public event EventHandler<EventArgs<bool>> CanRotateStageChanged;
#pragma warning restore CS0067

        public void ClearScanRotationCalibrationOffset(BeamType beamType)
        {
            // Clearing sets null rather than a zero angle.
            Beam(beamType).ScanRotationCalibrationOffset = null;
        }

        /// <summary>
        /// Every per-beam accessor relies on this to throw ArgumentException for beams outside the
        /// dictionary.
        /// </summary>
        private BeamState Beam(BeamType beamType)
        {
            if (!beams.TryGetValue(beamType, out var beam))
            {
                throw new ArgumentException("The microscope has no " + beamType + " beam.");
            }
            return beam;
        }

        private class BeamState
        {
            public BeamState(double hfw, double scanRotationDegrees, double highVoltage)
            {
                Hfw = hfw;
                ScanRotationDegrees = scanRotationDegrees;
                HighVoltage = highVoltage;
            }

            public double Hfw { get; set; }

            public double ScanRotationDegrees { get; set; }

            public double HighVoltage { get; set; }

            /// <summary>
            /// Every beam starts at 100 pA, 5 mm working distance, contrast 30 and brightness 40, a
            /// 1 µs dwell and 768 × 512 resolution.
            /// </summary>
            public double Current { get; set; } = 100e-12;

            public double WorkingDistance { get; set; } = 5e-3;

            public double Contrast { get; set; } = 30;

            public double Brightness { get; set; } = 40;

            /// <summary>The lowest lands below the shallowest slice that the material allows (about 540 V in resin).</summary>
            public List<double> Voltages { get; } = new List<double> { 500, 1000, 2000, 5000, 10000, 30000 };

            public List<double> CurrentSteps { get; } = new List<double> { 25e-12, 100e-12, 400e-12, 1.6e-9, 6.4e-9 };

            public ScanResolution ScanResolution { get; set; } = new ScanResolution(768, 512);

            public int Frames { get; set; } = 1;

            public int LineIntegration { get; set; } = 1;

            public int ScanInterlacing { get; set; } = 1;

            public Rendario.Types.Dwell Dwell { get; set; } = new Rendario.Types.Dwell(1, Rendario.Types.TimeUnit.MicroSeconds);

            public Limits<Rendario.Common.Quantities.Length> HfwLimits { get; set; } = new Limits<Rendario.Common.Quantities.Length>(new Rendario.Common.Quantities.Length(10e-9), new Rendario.Common.Quantities.Length(2e-3));

            public Limits<Rendario.Common.Quantities.Time> DwellLimits { get; set; } = new Limits<Rendario.Common.Quantities.Time>(new Rendario.Common.Quantities.Time(25e-9), new Rendario.Common.Quantities.Time(1e-3));

            public double HfwCorrectionMultiplier { get; set; } = 1;

            public Rendario.Types.Angle ScanRotationCalibrationOffset { get; set; }
        }
    }
}
