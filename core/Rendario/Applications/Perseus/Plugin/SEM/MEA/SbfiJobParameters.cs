using System;
using Plugin.SEM.Interfaces;

namespace Rendario.Applications.Perseus.Plugin.SEM.MEA
{
    /// <summary>
    /// The project's serial block-face job, as the host's job director queues it.
    /// </summary>
    public class SbfiJobParameters : ISbfiJobParamaters, ISemJobParameters
    {
        public Guid Guid { get; } = Guid.NewGuid();

        public string DisplayName => "SBFI Job";

        public event EventHandler DisplayNameChanged;
    }
}
