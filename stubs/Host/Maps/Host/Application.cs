// Stand-in for the host program: the application and its open project.
using System;
using Maps.Plugins.Interfaces;
using Maps.Plugins.Interfaces.Services;

namespace Maps.Host
{
    public class Application : IApplicationService
    {
        private IProjectInfo currentProject;

        public IProjectInfo CurrentProject
        {
            get => currentProject;
            set
            {
                CurrentProjectChanging?.Invoke(this, EventArgs.Empty);
                currentProject = value;
                CurrentProjectChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public event EventHandler CurrentProjectChanging;

        public event EventHandler CurrentProjectChanged;

        public long GetAvailableDiskSpace()
        {
            return new System.IO.DriveInfo(System.IO.Path.GetFullPath(CurrentProject?.FolderPath ?? System.IO.Path.GetTempPath())).AvailableFreeSpace;
        }
    }
}
