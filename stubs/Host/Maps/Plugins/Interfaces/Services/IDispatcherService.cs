// Stand-in for the host's plug-in SDK: runs actions on the host's UI thread.
using System;

namespace Maps.Plugins.Interfaces.Services
{
    public interface IDispatcherService
    {
        void BeginInvoke(Action action);

        void Invoke(Action action);
    }
}
