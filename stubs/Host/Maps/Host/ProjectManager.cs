// Stand-in for the host program: the projects that the caller lists and selects.
using System.Collections.Generic;
using Maps.Plugins.Interfaces;
using Maps.Plugins.Interfaces.Services;

namespace Maps.Host
{
    public class ProjectManager : IProjectManagerService
    {
        public IList<IProjectInfo> Projects { get; } = new List<IProjectInfo>();

        public IList<IProjectInfo> SelectedProjects { get; } = new List<IProjectInfo>();
    }
}
