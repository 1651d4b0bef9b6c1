using Rendario.Applications.SAL;

namespace Rendario.Applications.Perseus.Plugin.SEM.Manager
{
    public static class DetectorExtensions
    {
        /// <summary>The detector's name as the microscope gives it.</summary>
        public static string DisplayName(this Detector detector)
        {
            return detector.Name;
        }

        /// <summary>The VolumeScope view names a detector by the electrons it takes: SE or BSD.</summary>
        public static string VsName(this Detector detector)
        {
            switch (detector.DetType)
            {
                case DetectorType.ETD:
                case DetectorType.TLD:
                    return "SE (" + detector.Name + ")";
                case DetectorType.HDBSDZero:
                    return "BSD (" + detector.Name + ")";
                default:
                    return detector.Name;
            }
        }
    }
}
