// Stand-in for the host's plug-in SDK: the host application and its open project.
using System;

namespace Maps.Plugins.Interfaces.Services
{
    public interface IApplicationService
    {
        IProjectInfo CurrentProject { get; }

        event EventHandler CurrentProjectChanging;

        event EventHandler CurrentProjectChanged;

        /// <summary>The free bytes on the drive of the open project.</summary>
        long GetAvailableDiskSpace();
    }
}
