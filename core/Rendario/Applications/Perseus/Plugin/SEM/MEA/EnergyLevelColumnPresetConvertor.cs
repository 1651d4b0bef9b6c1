using System;
using Plugin.SEM.Interfaces;
using Rendario.Applications.Perseus.Plugin.SEM.XTUIInteroperability;
using Rendario.Types;

namespace Rendario.Applications.Perseus.Plugin.SEM.MEA
{
    /// <summary>
    /// Turns an energy level into a column preset and back. A preset keeps the focus relative to the reference
    /// working distance, and the current as a spot size: each step doubles it, from 1 pA at spot size 0.
    /// </summary>
    public static class EnergyLevelColumnPresetConvertor
    {
        private const double SpotSizeZeroCurrent = 1e-12;

        public static double ConvertBeamCurrentToSpotSize(this double beamCurrent)
        {
            return Math.Log(beamCurrent / SpotSizeZeroCurrent, 2);
        }

        public static void FillColumnPresetByEnergyLevel(ColumnPreset preset, ISemMeaEnergyLevel level, double workingDistance)
        {
            var optics = level.SemMeaEnergyLevelOptics;
            preset.HighVoltage = level.BeamHighVoltage.RawValue;
            preset.WorkingDistanceOffset = (optics.WorkingDistance ?? workingDistance) - workingDistance;
            preset.Contrast = optics.Gain;
            preset.Brightness = optics.Offset;
        }

        public static void FillEnergyLevelByColumnPreset(ISemMeaEnergyLevel level, ColumnPreset preset, double workingDistance)
        {
            level.BeamCurrent = new Ampere(SpotSizeZeroCurrent * Math.Pow(2, preset.Spotsize), AmpereUnit.Ampere);
            level.SemMeaEnergyLevelOptics.WorkingDistance = workingDistance + preset.WorkingDistanceOffset;
            level.SemMeaEnergyLevelOptics.Gain = preset.Contrast;
            level.SemMeaEnergyLevelOptics.Offset = preset.Brightness;
        }
    }
}
