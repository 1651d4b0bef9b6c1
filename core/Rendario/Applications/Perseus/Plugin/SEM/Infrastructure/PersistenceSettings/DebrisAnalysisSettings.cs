namespace Rendario.Applications.Perseus.Plugin.SEM.Infrastructure.PersistenceSettings
{
    /// <summary>
    /// How the surface-analysis area is imaged to find debris after a cut.
    /// </summary>
    public class DebrisAnalysisSettings
    {
        /// <summary>Whether the area is laid along the current scan rotation rather than turned to the smallest area.</summary>
        public bool CreateDebrisAreaOnCurrentScanrotation { get; set; }

        public int BitDepth { get; set; } = 8;

        public int FrameCount { get; set; } = 1;

        public uint LineIntegration { get; set; } = 1;

        public uint ScanInterlacing { get; set; } = 1;

        public bool DriftCorrected { get; set; }

        /// <summary>In seconds.</summary>
        public double DwellTime { get; set; } = 1e-6;

        public double PixelSize_NMPX { get; set; } = 100;
    }
}
