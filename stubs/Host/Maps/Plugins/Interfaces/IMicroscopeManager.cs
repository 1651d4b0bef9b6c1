// Stand-in for the host's plug-in SDK: the microscope as the host sees it.
using Rendario.Applications.Perseus.Base.Types;

namespace Maps.Plugins.Interfaces
{
    public interface IMicroscopeManager
    {
        /// <summary>Where the stage is, in stage coordinates.</summary>
        Position CurrentStagePosition { get; }
    }
}
