using Rendario.Applications.Perseus.Base.Types;
using Rendario.Common.Metadata;

namespace Rendario.Applications.Perseus.Plugin.SEM.MEA.Jobs
{
    /// <summary>
    /// A single image of the given size with the beam; at the given position, or where the stage is.
    /// </summary>
    public class SnapshotJobParameters
    {
        public BeamType BeamType { get; set; }

        public Rendario.Types.Length Width { get; set; }

        public Rendario.Types.Length Height { get; set; }

        public Position Position { get; set; }
    }
}
