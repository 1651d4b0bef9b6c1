using System;
using System.ComponentModel;

namespace Plugin.SEM.Interfaces
{
    /// <summary>
    /// How the surface-analysis (debris) area is imaged: its annotation layer and its scan settings.
    /// </summary>
    public interface ISurfaceAnalysisAreaParameters : INotifyPropertyChanged
    {
        Guid AreaGuid { get; }

        /// <summary>In seconds.</summary>
        double DwellTime { get; set; }

        int FrameCount { get; set; }

        /// <summary>In volts; null when not known.</summary>
        double? HighVoltage { get; }
    }
}
