using Rendario.Common.Metadata;

namespace Plugin.SEM.Interfaces
{
    public interface ISemAcquisitionParameters
    {
        BeamType BeamType { get; }

        Rendario.Types.Length Hfw { get; set; }
    }
}
