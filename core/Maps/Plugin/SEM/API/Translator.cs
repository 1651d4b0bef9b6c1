using Plugin.SEM.Interfaces;
using Rendario.Applications.Perseus.Base.Types;
using Rendario.Applications.Perseus.Plugin.SEM.MEA.Jobs;

namespace Maps.Plugin.SEM.API
{
    public static class Translator
    {
        public static SnapshotJobParameters CreateSnapshotJobParameters(ISemAcquisitionParameters settings, Position position, Rendario.Types.Length height)
        {
            return new SnapshotJobParameters { BeamType = settings.BeamType, Width = settings.Hfw, Height = height, Position = position };
        }
    }
}
