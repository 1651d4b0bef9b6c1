// Stand-in for the host's plug-in SDK: the projects that the host knows, and those the user selected.
using System.Collections.Generic;

namespace Maps.Plugins.Interfaces.Services
{
    public interface IProjectManagerService
    {
        IList<IProjectInfo> Projects { get; }

        IList<IProjectInfo> SelectedProjects { get; }
    }
}
