// Stand-in for the host's common library: the job the director now runs.
using System;

namespace Maps.Common.PerseusBase
{
    public class CurrentJobChangedEventArgs : EventArgs
    {
        public CurrentJobChangedEventArgs(object job)
        {
            Job = job;
        }

        public object Job { get; }
    }
}
