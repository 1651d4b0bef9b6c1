/*
 * Parameters for imaging the surface-analysis area. Only FrameCount and DwellTime are kept through
 * the BindableBase storage. The rest are plain auto-properties.
 */
using System;
using Plugin.SEM.Infrastructure.Shared;
using Plugin.SEM.Interfaces;

namespace Plugin.SEM.Model.Project
{
    public class SurfaceAnalysisAreaParameters : BindableBase, ISurfaceAnalysisAreaParameters
    {
        public Guid AreaGuid { get; set; }

        public int BitDepth { get; set; }

        public int FrameCount { get => Get<int>(); set => Set(value); }

        public uint LineIntegration { get; set; }

        public uint ScanInterlacing { get; set; }

        public bool DriftCorrected { get; set; }

        /// <summary>
        /// VsJobSettings creates its instance with a dwell time of 1e-6.
        /// </summary>
        public double DwellTime { get => Get<double>(); set => Set(value); }

        public double PixelSize_NM { get; set; }

        public double? HighVoltage { get; set; }

        /// <summary>In amperes; null for the beam's current as it is.</summary>
        public double? BeamCurrent { get; set; }

        public DoublePair LongTermDriftCorrection { get; set; }

        /// <summary>
        /// When not set, this holds null.
        /// </summary>
        public SemMeaEnergyLevelSettingParameters EnergySettings { get; set; }
    }
}
