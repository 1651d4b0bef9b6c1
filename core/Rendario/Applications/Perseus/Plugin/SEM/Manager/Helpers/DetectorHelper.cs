using System.Linq;
using Plugin.SEM.Interfaces;
using Plugin.SEM.Interfaces.Enums;
using Rendario.Applications.SAL;
using Rendario.Common.Metadata;

namespace Rendario.Applications.Perseus.Plugin.SEM.Manager.Helpers
{
    public static class DetectorHelper
    {
        /// <summary>
        /// Whether the microscope offers the detector with the beam on any quad: a detector of its kind, and with
        /// matchName also of its name.
        /// </summary>
        public static bool CheckDetectorAvailability(ISemMicroscopeManager microscopeManager, BeamType beamType, Detector detector, bool matchType, bool matchName)
        {
            return Enumerable.Range(1, 4)
                .SelectMany(quadIndex => microscopeManager.Imaging.GetAvailableDetectors(beamType, JobType.Standard, quadIndex))
                .Any(available => (!matchType || available.DetType == detector.DetType) && (!matchName || available.Name == detector.Name));
        }
    }
}
