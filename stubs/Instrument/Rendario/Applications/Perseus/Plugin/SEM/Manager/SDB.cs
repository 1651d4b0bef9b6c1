// Stand-in for the microscope's device access: whether a microscope is there to talk to.
namespace Rendario.Applications.Perseus.Plugin.SEM.Manager
{
    public static class SDB
    {
        public static SemMicroscopeManager Microscope { get; set; }

        public static bool IsMicroscopeAvailable()
        {
            return Microscope != null && Microscope.IsConnected;
        }
    }
}
