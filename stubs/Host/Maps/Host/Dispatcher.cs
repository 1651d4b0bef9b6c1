// Stand-in for the host program: runs each action at once on the calling thread.
using System;
using Maps.Plugins.Interfaces.Services;

namespace Maps.Host
{
    public class Dispatcher : IDispatcherService
    {
        public void BeginInvoke(Action action)
        {
            action();
        }

        public void Invoke(Action action)
        {
            action();
        }
    }
}
