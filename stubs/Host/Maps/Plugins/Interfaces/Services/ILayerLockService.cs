// Stand-in for the host's plug-in SDK: the locks that keep two writers off one layer.
using System;

namespace Maps.Plugins.Interfaces.Services
{
    public interface ILayerLockService
    {
        ILayerLock this[Guid layerGuid] { get; }
    }
}
