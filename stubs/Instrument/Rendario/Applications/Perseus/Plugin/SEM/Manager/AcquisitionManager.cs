// Stand-in for the plug-in's acquisition manager, which sets the microscope up for an acquisition and reads it back:
// here it sets and reads the simulated microscope.
using Maps.Plugins.Interfaces;
using Plugin.SEM.Interfaces;
using Plugin.SEM.Interfaces.DataStructures;
using Plugin.SEM.Model.Project;
using Rendario.Common.Metadata;
using Rendario.Types;

namespace Rendario.Applications.Perseus.Plugin.SEM.Manager
{
    public class AcquisitionManager : IAcquisitionManager
    {
        private readonly SemMicroscopeManager microscope;

        public AcquisitionManager(SemMicroscopeManager microscope)
        {
            this.microscope = microscope;
        }

        public void SetBasicEnergySettings(BeamType beamType, ISemMeaEnergyLevel energyLevel, AbsoluteOpticalSettings opticalSettings = null)
        {
            microscope.SetBeam(beamType, energyLevel.BeamHighVoltage.RawValue, energyLevel.BeamCurrent?.RawValue ?? microscope.GetBeamCurrent(beamType));
            if (opticalSettings != null)
            {
                microscope.SetOptics(beamType, opticalSettings);
            }
        }

        public void SetSemBeamSettings(SemAcquisitionParameters parameters)
        {
            if (parameters.VsAcquisitionParameters.UseBeamMode && parameters.VsAcquisitionParameters.BeamMode != null)
            {
                microscope.CurrentElectronBeamMode = parameters.VsAcquisitionParameters.BeamMode.Value;
            }
            var reference = parameters.MeaSettings.ReferenceEnergyLevel;
            if (reference?.BeamCurrent != null)
            {
                microscope.SetBeam(parameters.BeamType, microscope.GetBeamHighVoltage(parameters.BeamType), reference.BeamCurrent.RawValue);
            }
        }

        public void SetSemImageAcquisitionSettings(ISemAcquisitionParameters parameters, ITileLayer tileLayer, ISemMeaEnergyLevel energyLevel)
        {
            microscope.SetHfw(parameters.BeamType, tileLayer?.TileHfw.Meters ?? parameters.Hfw.GetValue(LinearUnit.Meters));
            microscope.SetScan(parameters.BeamType, parameters.DwellTime, parameters.ScanResolution, energyLevel?.NumberOfFrames ?? 1);
        }

        public void SetSemEnergyLevelOpticalSettings(AbsoluteOpticalSettings opticalSettings, BeamType beamType, int quadIndex)
        {
            microscope.SetOptics(beamType, opticalSettings);
        }

        public ISemAcquisitionParameters GetSemImageAcquisitionSettings(BeamType beamType, ITileLayer tileLayer)
        {
            var parameters = new SemAcquisitionParameters(beamType)
            {
                DwellTime = microscope.GetDwell(beamType),
                ScanResolution = microscope.GetScanResolution(beamType),
            };
            parameters.VsAcquisitionParameters.BeamMode = microscope.CurrentElectronBeamMode;
            parameters.VsAcquisitionParameters.ReferenceQuad.Detector = microscope.Imaging.GetDetectorSettings(beamType, parameters.VsAcquisitionParameters.ReferenceQuad.QuadIndex);
            return parameters;
        }

        /// <summary>The level as the microscope stands at the position: its voltage, current, frames and optics.</summary>
        public ISemMeaEnergyLevel GetSemEnergyLevelSettings(BeamType beamType, int quadIndex, AcquisitionPosition position)
        {
            var (contrast, brightness) = microscope.GetContrastBrightness(beamType);
            var level = new SemMeaEnergyLevel
            {
                BeamHighVoltage = new Volt(microscope.GetBeamHighVoltage(beamType), VoltUnit.Volts),
                BeamCurrent = new Ampere(microscope.GetBeamCurrent(beamType), AmpereUnit.Ampere),
                NumberOfFrames = microscope.GetNumberOfFrames(beamType),
            };
            level.SemMeaEnergyLevelOptics.Gain = contrast;
            level.SemMeaEnergyLevelOptics.Offset = brightness;
            level.SemMeaEnergyLevelOptics.WorkingDistance = microscope.GetWorkingDistance(beamType).GetValue(LinearUnit.Meters);
            return level;
        }
    }
}
