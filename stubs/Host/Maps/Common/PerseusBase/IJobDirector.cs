// Stand-in for the host's common library: the host's job director as a plug-in watches it.
using System;
using Plugin.SEM.Interfaces;

namespace Maps.Common.PerseusBase
{
    public interface IJobDirector
    {
        event EventHandler<CurrentJobChangedEventArgs> CurrentJobChanged;

        event EventHandler StateChanged;

        JobState State { get; }

        object CurrentJob { get; }
    }
}
