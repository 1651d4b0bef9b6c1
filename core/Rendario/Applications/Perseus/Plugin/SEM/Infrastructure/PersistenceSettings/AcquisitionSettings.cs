using System;

namespace Rendario.Applications.Perseus.Plugin.SEM.Infrastructure.PersistenceSettings
{
    public class AcquisitionSettings
    {
        /// <summary>
        /// A tile that takes longer is critical; zero or less means never.
        /// </summary>
        public TimeSpan CriticalTileAcquisitionTime { get; set; }

        public bool DisplayCriticalAcquisitionTimeWarning { get; set; }

        public bool FocusUseDegauss { get; set; }

        /// <summary>
        /// The wait after the optics are set, before an image is taken.
        /// </summary>
        public int SettlingTime_ms { get; set; }
    }
}
