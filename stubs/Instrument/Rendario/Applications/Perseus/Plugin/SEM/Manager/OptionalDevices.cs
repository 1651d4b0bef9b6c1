// Stand-in for the microscope's optional devices: its microtome.
using Rendario.Applications.SAL.OptionalDevices;

namespace Rendario.Applications.Perseus.Plugin.SEM.Manager
{
    /// <summary>
    /// Exposes a microtome created for the microscope.
    /// </summary>
    public class OptionalDevices : IOptionalDevices
    {
        public OptionalDevices(SemMicroscopeManager microscope)
        {
            Slicer = new Microtome(microscope);
        }

        public Microtome Slicer { get; }

        ISlicer IOptionalDevices.Slicer => Slicer;
    }
}
