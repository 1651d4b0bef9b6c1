// Stand-in for the host's common library: an engine that runs a plug-in's jobs; its jobs report their state.
using System;

namespace Maps.Common.PerseusBase
{
    public interface IJobEngine
    {
        /// <summary>Raised by the job whose state changed.</summary>
        event EventHandler StateChanged;
    }
}
