using Maps.Common.PerseusBase;
using Maps.Common.PerseusBase.Jobs;
using Plugin.SEM.Infrastructure.Shared;
using Plugin.SEM.Interfaces;
using Rendario.Applications.Perseus.Base.Types;
using Rendario.Common.Metadata;

namespace Rendario.Applications.Perseus.Plugin.SEM.MEA.Jobs
{
    /// <summary>
    /// A single image of the given size with the beam, in the quad; at the given position, or where the stage is.
    /// The job gives the field of view that it imaged.
    /// </summary>
    public class SnapshotJobParameters : BindableBase, IJob
    {
        public JobState JobState { get => Get<JobState>(); set => Set(value); }

        public BeamType BeamType { get; set; }

        public Rendario.Types.Length Width { get; set; }

        public Rendario.Types.Length Height { get; set; }

        public Position Position { get; set; }

        public Quad Quad { get; set; } = new Quad(1);

        public FovRectangle Fov { get; set; }
    }
}
