// Stand-in for the microscope: a simulated instrument in memory, with its beams, stage, displays and nav-cam.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Plugin.SEM.Interfaces;
using Rendario.Applications.Perseus.Base.Types;
using Rendario.Applications.SAL;
using Rendario.Common.Metadata;

namespace Rendario.Applications.Perseus.Plugin.SEM.Manager
{
    public class SemMicroscopeManager : ISemMicroscopeManager, ISemAcquisition
    {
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
            IsConnected = false;
            SDB.Microscope = this;
        }

        /// <summary>Whether the last microscope created is connected.</summary>
        public static bool Online { get; private set; }

        public bool IsConnected
        {
            get => isConnected;
            set
            {
                isConnected = Online = value;
                IsConnectedChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public event EventHandler IsConnectedChanged;

        public bool IsVolumeScope { get; set; }

        public bool NavCamAvailable => true;

        public BeamType CurrentBeamType
        {
            get => currentBeamType;
            set
            {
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

        public void SetScanRotation(BeamType beamType, double degrees)
        {
            Beam(beamType).ScanRotationDegrees = degrees;
        }

        public double GetHighVoltage(BeamType beamType)
        {
            return Beam(beamType).HighVoltage;
        }

        public ScanResolution GetScanResolution(BeamType beamType)
        {
            return Beam(beamType).ScanResolution;
        }

        /// <summary>The scan resolutions of the beam's scan generator; it makes no difference for multi-energy.</summary>
        public IEnumerable<ScanResolution> GetAvailableResolutions(BeamType beamType, bool multiEnergy = false)
        {
            Beam(beamType);
            return new[] { new ScanResolution(768, 512), new ScanResolution(1536, 1024), new ScanResolution(3072, 2048), new ScanResolution(4096, 4096), new ScanResolution(6144, 4096) };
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

        public void ClearScanRotationCalibrationOffset(BeamType beamType)
        {
            Beam(beamType).ScanRotationCalibrationOffset = null;
        }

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

            public double HighVoltage { get; }

            public ScanResolution ScanResolution { get; } = new ScanResolution(768, 512);

            public double HfwCorrectionMultiplier { get; set; } = 1;

            public Rendario.Types.Angle ScanRotationCalibrationOffset { get; set; }
        }
    }
}
