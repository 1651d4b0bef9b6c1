// Stand-in for the host's plug-in SDK: the lock of one layer; disposing what WaitForExclusiveLock returns frees it.
using System;

namespace Maps.Plugins.Interfaces.Services
{
    public interface ILayerLock
    {
        bool IsLocked { get; }

        IDisposable WaitForExclusiveLock(TimeSpan timeout);
    }
}
