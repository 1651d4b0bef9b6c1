// Stand-in for the host's plug-in SDK: whether the host is locked for a running operation.
using System;

namespace Maps.Plugins.Interfaces.Services
{
    public interface ISystemLockService
    {
        bool IsLocked { get; }

        event EventHandler IsLockedChanged;
    }
}
