// Stand-in for the host's plug-in SDK: a layer of the project.
using System;

namespace Maps.Plugins.Interfaces
{
    public interface ILayer
    {
        Guid Guid { get; }
    }
}
