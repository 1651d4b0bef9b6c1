// Stand-in for the host program: the lock the host takes while an operation runs.
using System;
using Maps.Plugins.Interfaces.Services;

namespace Maps.Host
{
    public class SystemLock : ISystemLockService
    {
        private bool isLocked;

        public bool IsLocked
        {
            get => isLocked;
            set
            {
                isLocked = value;
                IsLockedChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public event EventHandler IsLockedChanged;
    }
}
