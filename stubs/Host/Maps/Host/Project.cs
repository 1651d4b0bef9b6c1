// Stand-in for the host program: a project with its folder on disk.
using System;
using Maps.Plugins.Interfaces;

namespace Maps.Host
{
    public class Project : IProjectInfo
    {
        public Project(string displayName, string folderPath)
        {
            DisplayName = displayName;
            FolderPath = folderPath;
        }

        public Guid Guid { get; } = Guid.NewGuid();

        public string DisplayName { get; }

        public string FolderPath { get; }
    }
}
