using Plugin.SEM.Interfaces;

namespace Rendario.Applications.Perseus.Plugin.SEM.MEA
{
    /// <summary>
    /// The plug-in's help with its jobs: the microscope they run on and the factory that makes them.
    /// </summary>
    public class JobTools
    {
        public JobTools(ISemMicroscopeManager microscopeManager)
        {
            MicroscopeManager = microscopeManager;
        }

        public ISemMicroscopeManager MicroscopeManager { get; }

        public JobsFactory JobsFactory { get; } = new JobsFactory();
    }
}
