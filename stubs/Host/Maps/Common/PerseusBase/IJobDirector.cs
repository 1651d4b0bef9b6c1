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

        /// <summary>Runs the queued jobs, one after another.</summary>
        void Start();

        /// <summary>Stops running jobs: the current one is left to its engine to end.</summary>
        void Stop();
    }
}
