using System;
using Maps.Common.PerseusBase.Jobs;
using Plugin.SEM.Infrastructure.Shared;
using Plugin.SEM.Interfaces;

namespace Rendario.Applications.Perseus.Plugin.SEM.MEA
{
    /// <summary>
    /// The project's serial block-face job, as the host's job director queues it.
    /// </summary>
    public class SbfiJobParameters : BindableBase, ISbfiJobParamaters, ISemJobParameters, IJob
    {
        public Guid Guid { get; } = Guid.NewGuid();

        public string DisplayName => "SBFI Job";

        public event EventHandler DisplayNameChanged;

        public JobState JobState { get => Get<JobState>(); set => Set(value); }
    }
}
