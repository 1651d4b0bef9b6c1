// Stand-in for the host's plug-in SDK: a project of the host.
using System;

namespace Maps.Plugins.Interfaces
{
    public interface IProjectInfo
    {
        Guid Guid { get; }

        string DisplayName { get; }

        string FolderPath { get; }
    }
}
