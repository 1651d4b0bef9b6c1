using Maps.Plugins.DataTypes;

namespace Rendario.Applications.Perseus.Plugin.SEM.Manager
{
    /// <summary>
    /// A tile layer's limits with what the microscope's beam adds: the dwell range, the frames per tile and the voltages.
    /// </summary>
    public class SemTileLayerLimits : TileLayerLimits
    {
        public double DwellTimeMinSeconds { get; set; }

        public double DwellTimeMaxSeconds { get; set; }

        public uint NumberOfFramesMin { get; set; }

        public uint NumberOfFramesMax { get; set; }

        public bool LineIntegrationSupported { get; set; }

        public uint LineIntegrationMin { get; set; }

        public uint LineIntegrationMax { get; set; }

        public bool ScanInterlacingSupported { get; set; }

        public uint ScanInterlacingMin { get; set; }

        public uint ScanInterlacingMax { get; set; }

        /// <summary>The beam's voltages, in volts.</summary>
        public double HighVoltageMin { get; set; }

        public double HighVoltageMax { get; set; }
    }
}
